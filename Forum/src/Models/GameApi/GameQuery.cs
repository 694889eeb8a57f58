namespace Forum.Models.GameApi
{
    /// <summary>
    /// Asks for the games of a venue, or acts on the game with GameId, in a language and audience.
    /// </summary>
    public class GameQuery : ApiRequestBase
    {
        public int? VenueId { get; set; }
        public int? LanguageId { get; set; }
        public int? AudienceId { get; set; }
        public int? GameId { get; set; }
    }
}
