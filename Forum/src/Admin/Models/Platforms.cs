/*
 * Target platform; None is 0, so an unset Platforms field reads as None.
 */
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    public enum Platforms
    {
        None,
        Android,
        iOS
    }
}
