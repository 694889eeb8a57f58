namespace Forum.Models.Misc
{
    /// <summary>
    /// Asks for a venue's exhibitions, or the one with Id, in a language and audience.
    /// </summary>
    public class ExhibitionQuery : ApiRequestBase
    {
        public int? Id { get; set; }
        public int? VenueId { get; set; }
        public int? LanguageId { get; set; }
        public int? AudienceId { get; set; }
    }
}
