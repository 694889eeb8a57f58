/*
 * Names the image files the app embeds and turns a file name into an ImageSource loaded from
 * embedded resources. GetEmbeddedImage asks GetEmbeddedImagePath for a dotted manifest resource
 * name built from assembly, resource folder, image folder and file name, then passes that name to
 * ImageSource.FromResource. The file name constants below can be passed straight to
 * GetEmbeddedImage. All fields are static readonly and are set once when the class is first
 * initialized, including the back navigation icon, whose value depends on the runtime platform.
 */
using Xamarin.Forms;

namespace LannoLix.Portable
{
	public static class EmbeddedResources
	{
		/// <summary>
		/// These three segments become the dotted prefix of every resource name, in this order:
		/// assembly, then resource folder, then image folder.
		/// </summary>
		public static readonly string RESOURCE_ASSEMBLY = "LannoLix.Common";
		public static readonly string RESOURCE_FOLDER = "Resources";
		public static readonly string IMAGES_FOLDER = "Images";

		/// <summary>
		/// Plain file names only; GetEmbeddedImagePath adds the assembly and folder prefix, so each
		/// name here must match the embedded file's name exactly.
		/// </summary>
		public static readonly string SHARED_ICON_INFO = "info.png";
		public static readonly string SHARED_ICON_INFO_ROUND = "info_round.png";
		public static readonly string SHARED_ICON_EXHIBITIONS = "exhibitions.png";
		public static readonly string SHARED_ICON_LANGUAGE = "language.png";
		public static readonly string SHARED_ICON_AUDIENCE = "audience.png";
		public static readonly string SHARED_ICON_MAP = "map.png";
		public static readonly string SHARED_ICON_EXPLORING = "exploring.png";
		public static readonly string SHARED_ICON_REFRESH = "refresh.png";
		public static readonly string SHARED_ICON_NEARBY = "nearby_guide_content.png";
		public static readonly string SHARED_ICON_OPTIONS = "options.png";
		public static readonly string SHARED_ICON_HTML = "html_content.png";
		public static readonly string SHARED_ICON_AUDIO = "audio_content.png";
		public static readonly string SHARED_ICON_VIDEO = "video_content.png";
		public static readonly string SHARED_ICON_VIDEO_360 = "video_360_content.png";
		public static readonly string SHARED_ICON_VENUES = "venues.png";
		public static readonly string SHARED_ICON_SETTINGS = "settings.png";
		public static readonly string SHARED_ICON_CAROUSEL = "carousel.png";
		public static readonly string SHARED_ICON_NEARBY_POINT = "nearby_points.png";
		public static readonly string SHARED_ICON_MAP_FOLLOW_USER_ON = "map_follow_user_on.png";
		public static readonly string SHARED_ICON_MAP_FOLLOW_USER_OFF = "map_follow_user_off.png";
		public static readonly string SHARED_ICON_FEED_RSS = "feed_rss.png";
		public static readonly string SHARED_ICON_FEED_PODCAST = "feed_podcast.png";
		public static readonly string SHARED_ICON_FEED_TWEETS = "feed_tweets.png";
		public static readonly string SHARED_ICON_SOCIAL_FACEBOOK = "social_facebook.png";
		public static readonly string SHARED_ICON_SOCIAL_FLICKR = "social_flickr.png";
		public static readonly string SHARED_ICON_SOCIAL_INSTAGRAM = "social_instagram.png";
		public static readonly string SHARED_ICON_SOCIAL_LINKEDIN = "social_linkedin.png";
		public static readonly string SHARED_ICON_SOCIAL_PINTEREST = "social_pinterest.png";
		public static readonly string SHARED_ICON_SOCIAL_TWITTER = "social_twitter.png";
		public static readonly string SHARED_ICON_SOCIAL_YOUTUBE = "social_youtube.png";
		public static readonly string SHARED_ICON_PLAY = "play.png";
		public static readonly string SHARED_ICON_PAUSE = "pause.png";
		public static readonly string SHARED_ICON_TASK_DONE = "done.png";
		public static readonly string SHARED_ICON_TASK_UNDONE = "undone.png";
		public static readonly string SHARED_ICON_MORE = "more.png";
		public static readonly string SHARED_ICON_GAME_TASK_DONE = "game_task_done.png";
		public static readonly string SHARED_ICON_GAME_TASK = "game_task.png";
		public static readonly string SHARED_ICON_GAME_PLAY = "game_play.png";
		public static readonly string SHARED_ICON_GAME_DETAILS = "game_details.png";
		public static readonly string SHARED_ICON_GAMES = "games.png";
		public static readonly string SHARED_ICON_HINT = "hint.png";
		public static readonly string SHARED_ICON_NEXT = "next_page.png";
		public static readonly string SHARED_ICON_BACK = "previous_page.png";
		public static readonly string SHARED_ICON_CLOSE = "close.png";
		/// <summary>
		/// Static field initializers run in textual order, so these aliases read SHARED_ICON_NEXT
		/// and SHARED_ICON_BACK after those fields are set; moving them above those fields would
		/// leave them null.
		/// </summary>
		public static readonly string SHARED_ICON_NEXT_PAGE = SHARED_ICON_NEXT;
		public static readonly string SHARED_ICON_PREVIOUS_PAGE = SHARED_ICON_BACK;
		/// <summary>
		/// Chosen once during static initialization: on iOS this is "nav_back_ios.png", and on
		/// every other runtime platform it is "nav_back_android.png".
		/// </summary>
		public static readonly string SHARED_ICON_NAV_BACK = Device.RuntimePlatform.Equals(Device.iOS) ? "nav_back_ios.png" : "nav_back_android.png";

		public static readonly string SHARED_IMAGE_CONNECT_HEADPHONES = "connect_earphones.png";
		public static readonly string SHARED_IMAGE_BIG_PLAY_BUTTON = "large_play.png";


		/// <summary>
		/// The optional arguments are passed through unchanged, so blank values here fall back to
		/// the class constants inside GetEmbeddedImagePath. A blank filename makes that method
		/// return null, and the null is handed to FromResource.
		/// </summary>
		public static ImageSource GetEmbeddedImage(string filename, string assembly_name = null, string resorces_folder_name = "", string images_folder_name = "")
		{
			return ImageSource.FromResource(GetEmbeddedImagePath(filename, assembly_name, resorces_folder_name, images_folder_name));
		}

		/// <summary>
		/// Builds the dotted manifest resource name for an embedded image. Blank or null assembly
		/// and folder arguments fall back to the constants above. For example, "info.png" with all
		/// defaults gives "LannoLix.Common.Resources.Images.info.png".
		/// </summary>
		public static string GetEmbeddedImagePath(string filename, string assembly_name = null, string resorces_folder_name = "", string images_folder_name = "")
		{
			// A null or whitespace file name gives null instead of a name that ends in a trailing
			// dot.
			if (string.IsNullOrWhiteSpace(filename))
				return null;

			// Null, empty and whitespace-only assembly names are all treated as missing and
			// replaced with RESOURCE_ASSEMBLY.
			if (string.IsNullOrWhiteSpace(assembly_name))
				assembly_name = RESOURCE_ASSEMBLY;

			if (string.IsNullOrWhiteSpace(assembly_name))
				return null;

			// Any blank folder argument, including the default "", is replaced by the matching
			// constant, so passing "" selects the standard folder rather than omitting it.
			if (string.IsNullOrWhiteSpace(resorces_folder_name))
				resorces_folder_name = RESOURCE_FOLDER;
			if (string.IsNullOrWhiteSpace(images_folder_name))
				images_folder_name = IMAGES_FOLDER;


			// With both folders filled in, a call such as ("play.png", "App") gives
			// "App.Resources.Images.play.png".
			if (!string.IsNullOrWhiteSpace(resorces_folder_name) && !string.IsNullOrWhiteSpace(images_folder_name))
				return assembly_name + "." + resorces_folder_name + "." + images_folder_name + "." + filename;
			else if (!string.IsNullOrWhiteSpace(resorces_folder_name) && string.IsNullOrWhiteSpace(images_folder_name))
				return assembly_name + "." + images_folder_name + "." + filename;
			else if (string.IsNullOrWhiteSpace(resorces_folder_name) && !string.IsNullOrWhiteSpace(images_folder_name))
				return assembly_name + "." + resorces_folder_name + "." + filename;

			else
				return assembly_name + "." + filename;
		}
	}
}
