/*
 * Same member names as QuizGameSectionType, yet a distinct type, so converting between them needs
 * an explicit cast.
 */
namespace LannoLix.Portable
{
    public enum MenuSectionType
    {
        Header,
        Section,
    }
}
