// Stand-in for the guide server: the games of a venue and each client's play of them (the active
// game, task results and hints used).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ForumServer
{
    public partial class GuideData
    {
        /// <summary>
        /// One client's play: its active game and, per task, the result and whether the hint was
        /// used.
        /// </summary>
        private class Play
        {
            public int? ActiveGameId;
            public Dictionary<int, (bool Solved, int Result, bool HintUsed)> Tasks = new Dictionary<int, (bool, int, bool)>();
        }

        private readonly Dictionary<string, Play> plays = new Dictionary<string, Play>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, int> bestResults = new Dictionary<int, int>();

        private Play PlayOf(string clientId)
        {
            if (!plays.TryGetValue(clientId ?? "", out var play))
                plays[clientId ?? ""] = play = new Play();
            return play;
        }

        /// <summary>
        /// The venue's games (or the one with this id) in the language, as this client plays them.
        /// </summary>
        public JArray Games(int? venueId, int? gameId, int? languageId, bool test, string clientId)
        {
            var venue = Venue(venueId);
            if (venue == null)
                return null;
            lock (sync)
                return new JArray(Shown(venue["Games"], test).Where(g => gameId == null || (int)g["Id"] == gameId)
                    .Select(g => Game(venue, g, languageId, clientId)));
        }

        /// <summary>
        /// Starts a game anew for the client (its earlier results dropped), or stops the active
        /// one; answers the venue's games as they now stand, or false.
        /// </summary>
        public JToken StartGame(JObject command, bool start)
        {
            var clientId = (string)command["ClientId"];
            var gameId = start ? (int?)command["GameId"] : PlayOf(clientId).ActiveGameId;
            var venue = Venues().FirstOrDefault(v => Shown(v["Games"], true).Any(g => (int)g["Id"] == gameId));
            if (clientId == null || venue == null)
                return false;
            var test = (bool?)command["Test"] == true;
            lock (sync)
            {
                var play = PlayOf(clientId);
                play.ActiveGameId = start ? gameId : null;
                if (start)
                    foreach (var task in venue["Games"].First(g => (int)g["Id"] == gameId)["GameTasks"])
                        play.Tasks.Remove((int)task["Id"]);
            }
            return Games((int)venue["Id"], null, (int?)command["LanguageId"], test, clientId);
        }

        /// <summary>
        /// Marks the hint of a task of the client's active game as used and answers the hint, or
        /// false.
        /// </summary>
        public JToken UseHint(JObject command)
        {
            var taskId = (int?)(command["GameTaskId"] ?? command["TaskId"] ?? command["Id"]);
            lock (sync)
            {
                var play = PlayOf((string)command["ClientId"]);
                var (game, task) = FindTask(taskId);
                var hint = task == null ? null : Localize(task, (int?)command["LanguageId"])["HintText"];
                if (hint == null || (int)game["Id"] != play.ActiveGameId)
                    return false;
                play.Tasks.TryGetValue(taskId.Value, out var state);
                play.Tasks[taskId.Value] = (state.Solved, state.Result, true);
                return new JObject { ["HintText"] = hint };
            }
        }

        /// <summary>
        /// Grades the client's answer to a task of its active game: a right answer scores the
        /// task's MaxResult less the hint penalty, a wrong one nothing. Answers the task and game
        /// result (GameTaskResult), or false. The task page posts it (see Task).
        /// </summary>
        public JToken SetTaskResult(JObject command)
        {
            var taskId = (int?)(command["TaskId"] ?? command["GameTaskId"]);
            lock (sync)
            {
                var play = PlayOf((string)command["ClientId"]);
                var (game, task) = FindTask(taskId);
                if (task == null || (int)game["Id"] != play.ActiveGameId)
                    return false;
                play.Tasks.TryGetValue(taskId.Value, out var state);
                // A solved task keeps its result; an unsolved one can be answered again.
                if (!state.Solved)
                {
                    var solved = string.Equals((string)command["Answer"], (string)task["Answer"], StringComparison.OrdinalIgnoreCase);
                    state = (solved, solved ? Math.Max(0, (int)task["MaxResult"] - (state.HintUsed ? (int?)task["HintPenaltyPoint"] ?? 0 : 0)) : 0, state.HintUsed);
                    play.Tasks[taskId.Value] = state;
                }
                var g = Game(null, game, null, (string)command["ClientId"]);
                return new JObject
                {
                    ["GameId"] = game["Id"], ["GameResult"] = g["Result"], ["GameResultIsTheBest"] = g["ResultIsTheBest"],
                    ["GameSolvedTasksCount"] = g["SolvedTasksCount"], ["GameTasksCount"] = g["GameTasksMaxCount"],
                    ["TaskId"] = taskId, ["TaskResult"] = state.Result, ["TaskSolved"] = state.Solved, ["TaskHintUsed"] = state.HintUsed
                };
            }
        }

        private (JObject Game, JObject Task) FindTask(int? taskId)
        {
            foreach (var venue in Venues())
                foreach (JObject game in Shown(venue["Games"], true))
                    foreach (JObject task in game["GameTasks"])
                        if ((int)task["Id"] == taskId)
                            return (game, task);
            return (null, null);
        }

        /// <summary>
        /// A game as the client plays it: active or not, its tasks with their state, the result so
        /// far (in percent of the tasks' points) and whether it is the best any client has.
        /// </summary>
        private JObject Game(JObject venue, JObject source, int? languageId, string clientId)
        {
            var game = Localize(source, languageId);
            var play = PlayOf(clientId);
            var gameId = (int)source["Id"];
            if (venue != null)
                game["GameTasks"] = new JArray(source["GameTasks"].Select(t => Task(venue, source, (JObject)t, languageId, clientId)));
            var states = source["GameTasks"].Select(t => play.Tasks.TryGetValue((int)t["Id"], out var s) ? s : default).ToList();
            var total = source["GameTasks"].Sum(t => (int?)t["MaxResult"] ?? 0);
            var result = total == 0 ? 0 : (int)Math.Round(100.0 * states.Sum(s => s.Result) / total);
            bestResults.TryGetValue(gameId, out var best);
            bestResults[gameId] = Math.Max(best, result);
            game["IsActive"] = play.ActiveGameId == gameId;
            game["Result"] = result;
            game["ResultIsTheBest"] = result > 0 && result >= best;
            game["SolvedTasksCount"] = states.Count(s => s.Solved);
            game["GameTasksMaxCount"] = states.Count;
            return game;
        }

        /// <summary>
        /// A task without its answer, with the client's state, the displays and titles of the item
        /// its content is in, and a script that lets its page send an answer (answer(value)).
        /// </summary>
        private JObject Task(JObject venue, JObject game, JObject source, int? languageId, string clientId)
        {
            var task = Localize(source, languageId);
            task.Remove("Answer");
            PlayOf(clientId).Tasks.TryGetValue((int)source["Id"], out var state);
            task["GameId"] = game["Id"];
            task["IsSolved"] = state.Solved;
            task["Result"] = state.Result;
            task["HintIsUsed"] = state.HintUsed;
            var item = venue["Items"].First(i => i["Contents"].Any(c => (int)c["Id"] == (int)source["ContentId"]));
            task["Displays"] = new JArray(Displays(venue).Where(d => (int)d["DisplayedItemId"] == (int)item["Id"]).Select(d => new JObject { ["Id"] = d["Id"] }));
            task["ExhbitionItemTitle"] = item["Contents"].FirstOrDefault(c => (int)c["LanguageId"] == languageId)?["Title"] ?? item["Contents"].First()["Title"];
            var exhibition = venue["Exhibitions"].FirstOrDefault(e => e["ItemIds"].Any(i => (int)i == (int)item["Id"]));
            task["ExhibitionShortTitle"] = exhibition == null ? null : Localize(exhibition, languageId)["ShortTitle"];
            var post = new JObject { ["ApiRequest"] = "SetGameTaskResult", ["ResultAction"] = 5001,
                ["PostData"] = new JObject { ["ClientId"] = clientId, ["TaskId"] = source["Id"] } };
            task["Html"] = "<script>function answer(a){var r=" + post.ToString(Newtonsoft.Json.Formatting.None)
                + ";r.PostData.Answer=a;doOnDevice(JSON.stringify({StatusCode:3002,Data:r}));}</script>" + (string)task["Html"];
            return task;
        }
    }
}
