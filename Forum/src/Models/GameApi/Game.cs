using System.Collections.Generic;
using Forum.Models.Guide;

namespace Forum.Models.GameApi
{
    /// <summary>
    /// A game of the venue as one client plays it: IsActive while started, Result in percent and
    /// the count of tasks solved out of GameTasksMaxCount.
    /// </summary>
    public class Game
    {
        public int Id { get; set; }
        public int? VenueId { get; set; }
        public string ShortTitle { get; set; }
        public string LongTitle { get; set; }
        public string Description { get; set; }
        public Resource Symbol { get; set; }

        public bool IsActive { get; set; }
        public int Result { get; set; }
        public bool ResultIsTheBest { get; set; }
        public int SolvedTasksCount { get; set; }
        public int GameTasksMaxCount { get; set; }

        public IList<GameTask> GameTasks { get; set; } = new List<GameTask>();
    }
}
