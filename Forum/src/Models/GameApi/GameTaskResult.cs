namespace Forum.Models.GameApi
{
    /// <summary>
    /// The server's answer to a solved or tried task: the task's outcome and the game's new
    /// totals.
    /// </summary>
    public class GameTaskResult
    {
        public int GameId { get; set; }
        public int GameResult { get; set; }
        public bool GameResultIsTheBest { get; set; }
        public int GameSolvedTasksCount { get; set; }
        public int GameTasksCount { get; set; }

        public int TaskId { get; set; }
        public int TaskResult { get; set; }
        public bool TaskSolved { get; set; }
        public bool TaskHintUsed { get; set; }
    }
}
