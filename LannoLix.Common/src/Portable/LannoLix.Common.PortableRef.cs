/*
 * Three Xamarin.Forms view models build page content from a PageConfig. RssFeedViewModel downloads
 * an RSS document, parses its item elements on a background task and fills FeedItems.
 * TwitterViewModel authorizes app-only with configured consumer credentials, queries one user's
 * timeline and fills Tweets. Both follow the same loading protocol: an IsBusy guard, a LOADING
 * EmptyModel sent through the page callback, and on failure an ERROR EmptyModel whose button
 * reruns the same load command. ContentListPageViewModel derives header texts, images, colors and
 * visibility flags from a PageConfig, and each content setter also updates its matching IsVisible
 * flag, so the order of assignments in SetPageInfo matters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using Forum.Models.AppConfig;
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.Resources;
using LinqToTwitter;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    /// <summary>
    /// Loads an RSS feed from the page's ContentUrl and exposes its items for a list; loading and
    /// error states are reported through PageCallback rather than through properties.
    /// </summary>
    public class RssFeedViewModel : BaseViewModel
    {
        /// <summary>
        /// Set once in the constructor; when it is null or whitespace, a load reports an error
        /// without making any request.
        /// </summary>
        private readonly string Feed_Url;
        private BaseFeedModel selectedFeedItem;
        private Command loadItemsCommand;

        /// <summary>
        /// Each load clears and refills this same instance, so bindings to FeedItems keep working
        /// without a property change.
        /// </summary>
        ObservableCollection<BaseFeedModel> feedItems = new ObservableCollection<BaseFeedModel>();

        public RssFeedViewModel(PageConfig pageItem, ICommand callback)
        {
            PageCallback = callback;

            Title = pageItem.PageTitle;
            Icon = pageItem.PageIcon;
            Feed_Url = pageItem.ContentUrl;

            BackgroundColor = Util.Helpers.ColorHelper.ColorValidateHexColorAndAlpha(pageItem?.PageBackgroundColor, Color.White, 0.7);

            LoadingMessage = pageItem?.PageLoadingMessage;
            ErrorTitle = pageItem?.PageErrorTitle;
            ErrorMessage = pageItem?.PageErrorMessage;
        }

        public ObservableCollection<BaseFeedModel> FeedItems
        {
            get { return feedItems; }
            set
            {
                feedItems = value;
                OnPropertyChanged("FeedItems");
            }
        }

        public BaseFeedModel SelectedFeedItem
        {
            get => selectedFeedItem;
            set
            {
                selectedFeedItem = value;
                OnPropertyChanged("SelectedFeedItem");
            }
        }

        public Command LoadItemsCommand
        {
            // Created lazily and cached, so the instance passed as the retry ButtonCommand in the
            // error model is the same one the page binds to.
            get => loadItemsCommand
                   ?? (loadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand()));
        }

        public ICommand PageCallback { get; private set; }
        /// <summary>
        /// Validates the URL, announces loading, downloads the feed text, parses it off the UI
        /// thread and appends the items. Any failure is collected into error and errorMessage and
        /// reported once at the end through the callback. A successful load sends no further
        /// callback.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            // Drops a second call while one is running, for example a retry tap during a load;
            // IsBusy is cleared only at the end of the method.
            if (IsBusy) return;
            IsBusy = true;

            bool error = false;
            string errorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(Feed_Url))
            {
                error = true;
                errorMessage = ErrorMessage;
            }
            else
            {
                // Cleared before the loading message is sent, so a retry replaces the old items
                // instead of appending duplicates.
                FeedItems.Clear();
                PageCallback?.Execute(new EmptyModel(EmptyType.LOADING)
                {
                    Description = LoadingMessage,
                });

                try
                {
                    var responseString = string.Empty;
                    using (var httpClient = new System.Net.Http.HttpClient(new Plugin.WebApiService.TimeoutHandler() { InnerHandler = new System.Net.Http.HttpClientHandler(), DefaultTimeout = TimeSpan.FromSeconds(100) }))
                    {
                        // Disables HttpClient's own timeout, so any time limit comes from the
                        // handler chain built on the line above.
                        httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                        responseString = await httpClient.GetStringAsync(Feed_Url);
                    }

                    // An empty or whitespace body counts as a connection failure: the configured
                    // message and the no-connection text are joined with a blank line between
                    // them.
                    if (!string.IsNullOrWhiteSpace(responseString))
                    {
                        var items = await ParseFeed(responseString);
                        foreach (var item in items)
                        {
                            FeedItems.Add(item);
                        }
                    }
                    else
                    {
                        errorMessage = $"{ErrorMessage}\n\n{LannoLix.Common.Resources.TextRes.Dialog_Alert_No_Connection_MESSAGE}";
                        error = true;
                    }
                }
                catch (Exception ex)
                {
                    // Keeps a message already chosen in the try block and otherwise uses the same
                    // combined no-connection text.
                    if (string.IsNullOrWhiteSpace(errorMessage)) errorMessage = $"{ErrorMessage}\n\n{LannoLix.Common.Resources.TextRes.Dialog_Alert_No_Connection_MESSAGE}";

                    // Raw exception text is shown only in test mode, shortened by ShortenText with
                    // the arguments 400 and 0.
                    if (!string.IsNullOrWhiteSpace(ex.Message) && LannoLixImpl.IsAppInTestMode) { await DialogUtils.DisplayAlert(ErrorTitle, LannoLix.Util.Helpers.TextHelper.ShortenText(ex.Message, 400, 0), LannoLix.Common.Resources.TextRes.Label_OK, ""); }
                    error = true;
                }
            }

            // Nothing is reported when the message is blank. For instance, an empty Feed_Url
            // together with an empty configured ErrorMessage sets error but sends no ERROR model.
            if (error && !string.IsNullOrWhiteSpace(errorMessage))
            {
                PageCallback?.Execute(new EmptyModel(EmptyType.ERROR)
                {
                    Title = ErrorTitle,
                    Description = errorMessage,
                    ButtonText = LannoLix.Common.Resources.TextRes.Label_TryAgain,
                    ButtonCommand = LoadItemsCommand
                });
            }

            IsBusy = false;
        }

        /// <summary>
        /// Parses on a worker thread with DTD processing ignored. Every item element at any depth
        /// becomes a model with sequential Ids in document order, so three items get Ids 0, 1 and
        /// 2. A missing child element yields null through the explicit string conversion. The
        /// counter runs only once, because ToList enumerates the Select a single time.
        /// </summary>
        private async Task<List<BaseFeedModel>> ParseFeed(string rss)
        {
            return await Task.Run(() =>
            {
                XDocument document;
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
                using (var reader = XmlReader.Create(new StringReader(rss), settings))
                {
                    document = XDocument.Load(reader);
                }

                var items = document.Descendants("item");
                var i = 0;

                return items.Select(item => new BaseFeedModel
                {
                    Id = i++,
                    Title = (string)item.Element("title"),
                    Description = (string)item.Element("description"),
                    Link = (string)item.Element("link"),
                    PublishDate = (string)item.Element("pubDate"),
                    Category = (string)item.Element("category")
                }).ToList();
            });
        }

        /// <summary>
        /// Returns null when no item has the id. Ids restart at 0 on each load, so an id is only
        /// meaningful for the items currently loaded.
        /// </summary>
        public BaseFeedModel GetFeedItem(int id)
        {
            return FeedItems.FirstOrDefault(i => i.Id == id);
        }
    }
    /// <summary>
    /// Shows recent tweets of the screen name set in a TwitterFeedConfig, using the same loading
    /// and error callback protocol as the RSS view model.
    /// </summary>
    public class TwitterViewModel : BaseViewModel
    {
        public TwitterFeedConfig TwitterApi;

        public ObservableCollection<Tweet> Tweets { get; set; }

        public TwitterViewModel(PageConfig pageItem, ICommand callback)
        {
            PageCallback = callback;

            // The as cast gives null when ContentConfig is another type. The load then throws
            // inside its try block and ends in the error path.
            TwitterApi = pageItem.ContentConfig as TwitterFeedConfig;
            Title = pageItem?.PageTitle;
            Icon = pageItem?.PageIcon;
            Tweets = new ObservableCollection<Tweet>();

            BackgroundColor = Util.Helpers.ColorHelper.ColorValidateHexColorAndAlpha(pageItem?.PageBackgroundColor, Color.White, 0.7);

            LoadingMessage = pageItem?.PageLoadingMessage;
            ErrorTitle = pageItem?.PageErrorTitle;
            ErrorMessage = pageItem?.PageErrorMessage;
        }

        public ICommand PageCallback { get; private set; }

        
        Command loadTweetsCommand;
        /// <summary>
        /// CanExecute is tied to !IsBusy; the ChangeCanExecute calls at the start and end of the
        /// load refresh it, so bound controls are disabled while loading.
        /// </summary>
        public Command LoadTweetsCommand => loadTweetsCommand
                ?? (loadTweetsCommand = new Command(async () => { await ExecuteLoadTweetsCommand(); },
                                                    () => { return !IsBusy; }));


        /// <summary>
        /// Clears the list, announces loading, authorizes, queries the timeline, maps each status
        /// to a Tweet and appends it. An empty result or any exception becomes an ERROR model whose
        /// retry button is LoadTweetsCommand.
        /// </summary>
        public async Task ExecuteLoadTweetsCommand()
        {
            if (IsBusy) return;

            IsBusy = true;
            LoadTweetsCommand.ChangeCanExecute();

            bool error = false;
            string errorMessage = string.Empty;

            try
            {
                Tweets.Clear();

                PageCallback?.Execute(new EmptyModel(EmptyType.LOADING)
                {
                    Description = LoadingMessage,
                });

                // App-only authorization uses only the consumer key and secret from the config,
                // held in memory for this call.
                var auth = new ApplicationOnlyAuthorizer()
                {
                    CredentialStore = new InMemoryCredentialStore
                    {
                        ConsumerKey = TwitterApi.TwitterApiConsumerKey,
                        ConsumerSecret = TwitterApi.TwitterApiConsumerSecret
                    }
                };
                await auth.AuthorizeAsync();

                var twitterContext = new TwitterContext(auth);
                // Requests up to 100 statuses from the user timeline of the configured screen
                // name, with retweets included and replies excluded.
                var queryResponse = await (from tweet in twitterContext.Status
                                           where tweet.Type == StatusType.User &&
                                                 tweet.ScreenName == TwitterApi.TwitterApiScreenName &&
                                                 tweet.Count == 100 &&
                                                 tweet.IncludeRetweets == true &&
                                                 tweet.ExcludeReplies == true
                                           select tweet).ToListAsync();

                var tweets = (from tweet in queryResponse
                              select new Tweet
                              {
                                  StatusID = tweet.StatusID,
                                  ScreenName = tweet.User.ScreenNameResponse,
                                  Text = tweet.Text,
                                  CurrentUserRetweet = tweet.CurrentUserRetweet,
                                  CreatedAt = tweet.CreatedAt,
                                  Image = (tweet.RetweetedStatus != null && tweet.RetweetedStatus.User != null) ? tweet.RetweetedStatus.User.ProfileImageUrl.Replace("http://", "https://") : tweet.User.ProfileImageUrl.Replace("http://", "https://")
                              }).ToList();

                // A timeline with no statuses is treated like a connection failure and gets the
                // same combined message.
                if (tweets != null && tweets.Any())
                {
                    foreach (var tweet in tweets)
                    {
                        Tweets.Add(tweet);
                    }
                }
                else
                {
                    errorMessage = $"{ErrorMessage}\n\n{LannoLix.Common.Resources.TextRes.Dialog_Alert_No_Connection_MESSAGE}";
                    error = true;
                }
            }
            catch (Exception ex)
            {
                // Same message fallback and test-mode alert as in the RSS loader.
                if (string.IsNullOrWhiteSpace(errorMessage)) errorMessage = $"{ErrorMessage}\n\n{LannoLix.Common.Resources.TextRes.Dialog_Alert_No_Connection_MESSAGE}";

                if (!string.IsNullOrWhiteSpace(ex.Message) && LannoLixImpl.IsAppInTestMode) { await DialogUtils.DisplayAlert(ErrorTitle, LannoLix.Util.Helpers.TextHelper.ShortenText(ex.Message, 400, 0), LannoLix.Common.Resources.TextRes.Label_OK, ""); }

                error = true;
            }

            if (error && !string.IsNullOrWhiteSpace(errorMessage))
            {
                PageCallback?.Execute(new EmptyModel(EmptyType.ERROR)
                {
                    Title = ErrorTitle,
                    Description = errorMessage,
                    ButtonText = LannoLix.Common.Resources.TextRes.Label_TryAgain,
                    ButtonCommand = LoadTweetsCommand
                });
            }

            // Clears busy first and then refreshes CanExecute, so the retry button becomes enabled
            // again.
            IsBusy = false;
            LoadTweetsCommand.ChangeCanExecute();
        }
    }
    /// <summary>
    /// Holds the header of a content list page (hero image, logo or icon, title, subtitle,
    /// description and colors) derived from a PageConfig, plus the list items shown beneath it.
    /// </summary>
    public class ContentListPageViewModel : BaseViewModel
    {
        public PageConfig PageInfo { get; set; }

        public double ListHeaderHeight { get { return listHeaderHeight; } set { SetProperty(ref listHeaderHeight, value, "ListHeaderHeight"); } }
        public ObservableCollection<ImageContentModel> Items { get { return items; } set { SetProperty(ref items, value, "Items"); } }

        /// <summary>
        /// Resolved through DependencyService when the object is constructed; SetPageInfo reads it
        /// to size the hero image.
        /// </summary>
        public DeviceScreenInfo ScreenInfo { get; internal set; } = DependencyService.Get<IAppDependencyService>().ScreenInfo;
        /// <summary>
        /// Public backing field of ListHeaderHeight; writing it directly raises no property change.
        /// </summary>
        public double listHeaderHeight = 0;

        ObservableCollection<ImageContentModel> items = new ObservableCollection<ImageContentModel>();
        string contentTitle = string.Empty;
        string contentSubtitle = string.Empty;
        string contentDescription = string.Empty;
        public Thickness InfoStackPadding { get; set; } = AppConfigResources.InfoStackPadding;
        Thickness infoFramePadding = new Thickness(0);
        public int InfoTypeImageSize { get; set; } = AppConfigResources.InfoIconSize;
        ImageSource contentIcon = null;
        string contentLogo = null;
        string contentHeroImage = string.Empty;
        Color contentTextColor = Util.Helpers.ColorHelper.DefaultPlatformColor();
        Color contentOverlayColor = Color.Transparent;

        /// <summary>
        /// Leaves every header value at its default; derived types can call the protected
        /// SetPageInfo later.
        /// </summary>
        public ContentListPageViewModel()
        {
        }

        public ContentListPageViewModel(PageConfig pageInfo, System.Windows.Input.ICommand pageCallback = null)
        {
            SetPageInfo(pageInfo);

            PageCallback = pageCallback;
        }

        /// <summary>
        /// Assignment order matters here: ContentHeroImage and ContentLogo must be set before their
        /// visibility flags are read further down, and ContentOverlayColor must be final before
        /// ContentTextColor is computed from it.
        /// </summary>
        protected void SetPageInfo(PageConfig pageInfo)
        {
            PageInfo = pageInfo;
            Title = pageInfo?.PageTitle ?? string.Empty;
            Icon = pageInfo?.PageIcon ?? string.Empty;

            // The hero image URL gets size parameters for the smallest screen dimension in shrink
            // mode before it is stored.
            ContentHeroImage = Common.BeaconGuide.Helpers.GuideContentHelper.SetImageUrlSizeParameters(pageInfo.PageInfoHeroImage, ScreenInfo.SmallestScreenSize(false), null, "shrink");
            ContentLogo = pageInfo.PageInfoLogo;
            ContentTitle = pageInfo?.PageInfoTitle;
            ContentSubtitle = pageInfo?.PageInfoSubtitle;
            ContentDescription = pageInfo?.PageInfoDescription;

            // A description longer than MaxTextLengthInfoDescription lowers all three font sizes
            // by one each time this method runs.
            if (ContentDescription?.Length > AppConfigResources.MaxTextLengthInfoDescription)
            {
                LargeFontSize -= 1;
                MediumFontSize -= 1;
                SmallFontSize -= 1;
            }

            BackgroundColor = Util.Helpers.ColorHelper.ColorValidateHexColorAndAlpha(pageInfo?.PageBackgroundColor, Color.Transparent, 0);
            // Uses PageInfoColor parsed as hex when it is present, and otherwise the primary
            // color.
            ContentOverlayColor = (!string.IsNullOrWhiteSpace(pageInfo?.PageInfoColor)) ? Color.FromHex(pageInfo?.PageInfoColor) : AppConfigResources.ColorPrimary;

            // Over a hero image, the overlay is rebuilt through the color helper and its alpha is
            // multiplied by 0.7 on iOS and 0.8 elsewhere, so a fully opaque color ends at alpha
            // 0.7 on iOS.
            if (ContentHeroImageIsVisible)
            {
                var alpha = Device.RuntimePlatform == "iOS" ? 0.7 : 0.8;
                ContentOverlayColor = Util.Helpers.ColorHelper.ColorValidateHexColorAndAlpha(pageInfo?.PageInfoColor, AppConfigResources.ColorPrimary, 0.7).MultiplyAlpha(alpha);
            }

            // The text color is checked for contrast against the final overlay color with the
            // threshold 0.69.
            ContentTextColor = Util.Helpers.ColorHelper.ValidateBackgroundColorContrast(Util.Helpers.ColorHelper.ColorValidateHexColorAndAlpha(pageInfo?.PageInfoTextColor, Color.White, 0.7), ContentOverlayColor, 0.69);

            // A logo takes precedence: when one is visible, the icon is cleared by passing null.
            // The icon is tinted with the final text color.
            SetContentIcon(ContentLogoIsVisible ? null : pageInfo.PageInfoIcon, ContentTextColor);

            LoadingMessage = pageInfo?.PageLoadingMessage;
            ErrorTitle = pageInfo?.PageErrorTitle;
            ErrorMessage = pageInfo?.PageErrorMessage;
        }

        /// <summary>
        /// The setter updates the visibility flag before the value, and both raise change
        /// notifications; the same pattern applies to the other content setters below.
        /// </summary>
        public string ContentTitle { get { return contentTitle; } set { ContentTitleIsVisible = !string.IsNullOrWhiteSpace(value); SetProperty(ref contentTitle, value, "ContentTitle"); } }
        bool contentTitleIsVisible;
        public bool ContentTitleIsVisible { get { return contentTitleIsVisible; } set { SetProperty(ref contentTitleIsVisible, value, "ContentTitleIsVisible"); } }

        public string ContentSubtitle { get { return contentSubtitle; } set { ContentSubtitleIsVisible = !string.IsNullOrWhiteSpace(value); SetProperty(ref contentSubtitle, value, "ContentSubtitle"); } }
        bool contentSubtitleIsVisible;
        public bool ContentSubtitleIsVisible { get { return contentSubtitleIsVisible; } set { SetProperty(ref contentSubtitleIsVisible, value, "ContentSubtitleIsVisible"); } }

        public string ContentDescription { get { return contentDescription; } set { ContentDescriptionIsVisible = !string.IsNullOrWhiteSpace(value); SetProperty(ref contentDescription, value, "ContentDescription"); } }
        bool contentDescriptionIsVisible;
        public bool ContentDescriptionIsVisible { get { return contentDescriptionIsVisible; } set { SetProperty(ref contentDescriptionIsVisible, value, "ContentDescriptionIsVisible"); } }

        public Thickness InfoFramePadding { get { return infoFramePadding; } set { SetProperty(ref infoFramePadding, value, "InfoFramePadding"); } }

        /// <summary>
        /// Blank input only hides the icon and leaves the previous ContentIcon and transformations
        /// in place. Strings starting with the resource assembly prefix load as embedded resources,
        /// and other strings convert implicitly to an ImageSource. Embedded icon sources also get a
        /// solid tint in the given color, and any exception while building that tint is swallowed.
        /// </summary>
        public void SetContentIcon(string icon, Color color)
        {
            ContentIconIsVisible = !string.IsNullOrWhiteSpace(icon);
            if (ContentIconIsVisible)
            {
                if (icon.StartsWith(EmbeddedResources.RESOURCE_ASSEMBLY)) ContentIcon = ImageSource.FromResource(icon);
                else ContentIcon = icon;

                if (Util.Helpers.ImageHelper.IsEmbeddedIconSource(icon))
                {
                    try
                    {
                        ContentIconTransformations = new List<FFImageLoading.Work.ITransformation>()
                        {
                            new FFImageLoading.Transformations.TintTransformation() { HexColor = Util.Helpers.ColorHelper.GetHexColorString(color), EnableSolidColor = true }
                        };
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// A plain auto-property with no change notification, so it has to be set before the view
        /// reads it.
        /// </summary>
        public List<FFImageLoading.Work.ITransformation> ContentIconTransformations { get; set; }

        public ImageSource ContentIcon { get { return contentIcon; } internal set { SetProperty(ref contentIcon, value, "ContentIcon"); } }
        bool contentIconIsVisible;
        public bool ContentIconIsVisible { get { return contentIconIsVisible; } set { SetProperty(ref contentIconIsVisible, value, "ContentIconIsVisible"); } }

        public string ContentLogo { get { return contentLogo; } set { ContentLogoIsVisible = !string.IsNullOrWhiteSpace(value); SetProperty(ref contentLogo, value, "ContentLogo"); } }
        bool contentLogoIsVisible;
        public bool ContentLogoIsVisible { get { return contentLogoIsVisible; } set { SetProperty(ref contentLogoIsVisible, value, "ContentLogoIsVisible"); } }

        public string ContentHeroImage { get { return contentHeroImage; } set { ContentHeroImageIsVisible = !string.IsNullOrWhiteSpace(value); SetProperty(ref contentHeroImage, value, "ContentHeroImage"); } }
        bool contentHeroImageIsVisible;
        public bool ContentHeroImageIsVisible { get { return contentHeroImageIsVisible; } set { SetProperty(ref contentHeroImageIsVisible, value, "ContentHeroImageIsVisible"); } }

        public Color ContentTextColor { get { return contentTextColor; } set { SetProperty(ref contentTextColor, value, "ContentTextColor"); } }
        public Color ContentOverlayColor { get { return contentOverlayColor; } set { SetProperty(ref contentOverlayColor, value, "ContentOverlayColor"); } }

        /// <summary>
        /// Getter-only and virtual: it is null in this class unless a derived type overrides it.
        /// </summary>
        public virtual Command LoadItemsCommand { get; }

        public System.Windows.Input.ICommand PageCallback { get; private set; }
    }
}
