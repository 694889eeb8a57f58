/*
 * Wraps one GameTask together with the last action taken on it, its latest solved result and skip
 * and completion flags. Updates copy fields into the existing Task object rather than replacing
 * it, so anything holding that reference sees the new values.
 */
using Forum.Models.GameApi;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Common.Models
{
    
    public class GameData
    {
        
        public GameData(GameTask gameTask)
        {
            Task = gameTask;
        }

        /// <summary>
        /// Id, GameId and Html are left untouched; Html changes only through UpdateTaskHtml.
        /// </summary>
        public void UpdateTaskData(GameTask gameTask, GameActionType action)
        {
            Action = action;
            Task.Result = gameTask.Result;
            Task.IsSolved = gameTask.IsSolved;
            Task.HintIsUsed = gameTask.HintIsUsed;
            Task.MaxResult = gameTask.MaxResult;
            Task.Displays = gameTask.Displays;
            Task.ExhbitionItemTitle = gameTask.ExhbitionItemTitle;
            Task.ExhibitionShortTitle = gameTask.ExhibitionShortTitle;
            Task.HintText = gameTask.HintText;
        }

        public void UpdateTaskHtml(string html)
        {
            Task.Html = html;
        }

        // Task Action
        public GameActionType Action { get; set; }

        // Task Data
        public GameTask Task { get; set; }
        public GameTaskResult TaskResult { get; set; }

        // Task Status 
        public bool Skipped { get; set; }
        public bool CompletedByUser { get; set; }

        internal bool SetTaskResult(GameTaskResult taskSolvedResult)
        {
            // A result is applied only when it is non-null and both its TaskId and GameId match
            // the wrapped task; the return value tells the caller whether it was taken.
            if (taskSolvedResult != null && taskSolvedResult.TaskId == Task.Id && taskSolvedResult.GameId == Task.GameId)
            {
                Task.IsSolved = taskSolvedResult.TaskSolved;
                Task.Result = taskSolvedResult.TaskResult;
                Task.HintIsUsed = taskSolvedResult.TaskHintUsed;
                TaskResult = taskSolvedResult;
                return true;
            }
            return false;
        }
    }
}
