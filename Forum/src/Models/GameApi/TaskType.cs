/*
 * Game task kinds start at 1, so a default 0 matches neither kind.
 */
using Newtonsoft.Json;

namespace Forum.Models.GameApi {
    public enum TaskType {
        MultiChoiceTask = 1,
        MatchPictureToWord = 2
    }
}
