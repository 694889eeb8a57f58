/*
 * Defines two configuration enums: menu item priorities valued 0 to 2, each reachable by three
 * names, and kinds of social site.
 */
using Newtonsoft.Json;

using Forum.Models.GameApi;

namespace Forum.Models.AppConfig {
    public enum MenuItemPriority {
        Primary = 0,
        Secondary,
        Other,

        // Other names the app uses for the same priorities.
        High = Primary,
        Medium = Secondary,
        Low = Other,
        Top = Primary,
        Middel = Secondary,
        Bottom = Other
    }

    public enum SocialSiteType {
        Twitter = 0,
        Facebook,
        Instagram,
        Flickr,
        YouTube,
        LinkedIn,
        Pinterest,
        Other
    }
}
