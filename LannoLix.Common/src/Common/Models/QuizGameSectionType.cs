/*
 * Two kinds, Header and Section; Header is 0 and so the default.
 */
namespace LannoLix.Common.Models
{
    public enum QuizGameSectionType
    {
        Header,
        Section,
    }
}
