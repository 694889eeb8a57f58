namespace Forum.Models.GameApi
{
    /// <summary>
    /// The hint text the server sends when a task's hint is used.
    /// </summary>
    public class GameTaskHint
    {
        public string HintText { get; set; }
    }
}
