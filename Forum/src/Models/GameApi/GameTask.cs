using System.Collections.Generic;

namespace Forum.Models.GameApi
{
    /// <summary>
    /// One task of a game, placed on a content and found at its displays. Html is the task's web
    /// page; using the hint costs HintPenaltyPoint. ExhbitionItemTitle is spelled as the server
    /// sends it.
    /// </summary>
    public class GameTask
    {
        public int Id { get; set; }
        public int GameId { get; set; }
        public int? ContentId { get; set; }
        public IList<GameTaskDisplay> Displays { get; set; } = new List<GameTaskDisplay>();

        public string ExhbitionItemTitle { get; set; }
        public string ExhibitionShortTitle { get; set; }
        public string Html { get; set; }

        public string HintText { get; set; }
        public bool HintIsUsed { get; set; }
        public int HintPenaltyPoint { get; set; }

        public bool IsSolved { get; set; }
        public int Result { get; set; }
        public int MaxResult { get; set; }
    }

    /// <summary>
    /// A display where a game task's content is found.
    /// </summary>
    public class GameTaskDisplay
    {
        public int Id { get; set; }
    }
}
