using System;
using System.Net.Http;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Xamarin.Forms;

using LannoLix.Common;
using LannoLix.Common.Models;
using LannoLix.Common.Resources;
using LannoLix.Util.Helpers;

using Forum.Models.AppConfig;
using Plugin.WebApiService;
using LannoLix.Common.Helpers;

namespace LannoLix.Portable.ViewModels
{
    public class PodcastViewModel : BaseViewModel
    {
        #region Constant Fields
        /// <summary>
        /// Set only in the constructor and null when the page config is null; a null or blank value
        /// makes a load report the configured error without sending any request.
        /// </summary>
        private readonly string Feed_Url;
        #endregion

        #region Fields
        /// <summary>
        /// Each load clears and refills this same collection instead of replacing it, so anything
        /// bound to it receives Clear and Add notifications.
        /// </summary>
        private ObservableCollection<BaseFeedModel> feedItems = new ObservableCollection<BaseFeedModel>();
        private BaseFeedModel selectedFeedItem;

        private Command loadItemsCommand;
        #endregion

        #region Constructors
        /// <summary>
        /// Every value is read through the null-conditional operator, so a null pageItem leaves the
        /// title, URL and messages null. The callback receives EmptyModel instances describing the
        /// loading and error states.
        /// </summary>
        public PodcastViewModel(PageConfig pageItem, ICommand callback)
        {
            PageCallback = callback;

            Title = pageItem?.PageTitle;
            Feed_Url = pageItem?.ContentUrl;
            BackgroundColor = ColorHelper.ColorValidateHexColorAndAlpha(pageItem?.PageBackgroundColor, Color.White, 0.7);

            LoadingMessage = pageItem?.PageLoadingMessage;
            ErrorTitle = pageItem?.PageErrorTitle;
            ErrorMessage = pageItem?.PageErrorMessage;
        }
        #endregion

        #region Properties
        public ICommand PageCallback { get; private set; }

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
            get { return selectedFeedItem; }
            set
            {
                selectedFeedItem = value;
                OnPropertyChanged("SelectedFeedItem");
            }
        }

        public Command LoadItemsCommand
        {
            // Created lazily once and reused as the retry button command in the error model, so
            // Try Again runs this same loading path.
            get { return loadItemsCommand ?? (loadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand())); }
        }
        #endregion

        #region Methods

        async System.Threading.Tasks.Task ExecuteLoadItemsCommand()
        {
            // Stops overlapping loads: a second execution while a request is being awaited returns
            // at once and does nothing.
            if (IsBusy) return;

            IsBusy = true;

            bool error = false;
            string errorMessage = string.Empty;

            if(string.IsNullOrWhiteSpace(Feed_Url))
            {
                error = true;
                errorMessage = ErrorMessage;
            }
            else
            {
                FeedItems.Clear();

                // The loading state is announced before the request, and this method sends no
                // further callback on success.
                PageCallback?.Execute(new EmptyModel(EmptyType.LOADING) { Description = LoadingMessage });

                try
                {
                    var responseString = string.Empty;

                    // The HttpClient's own timeout is disabled so that its default 100-second
                    // limit does not run alongside the handler's DefaultTimeout setting.
                    var timeoutHandler = new TimeoutHandler { InnerHandler = new HttpClientHandler(), DefaultTimeout = TimeSpan.FromSeconds(100) };

                    using (var httpClient = new HttpClient(timeoutHandler))
                    {
                        httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                        responseString = await httpClient.GetStringAsync(Feed_Url);
                    }

                    // An empty or whitespace body is treated like a lost connection and produces
                    // the same combined error text as an exception.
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
                        errorMessage = ErrorMessage + "\n\n" + TextRes.Dialog_Alert_No_Connection_MESSAGE;
                        error = true;
                    }
                }
                catch (Exception ex)
                {
                    // Builds the configured error message followed by the no-connection text,
                    // separated by a blank line.
                    if(string.IsNullOrWhiteSpace(errorMessage)) errorMessage = ErrorMessage + "\n\n" + TextRes.Dialog_Alert_No_Connection_MESSAGE;

                    // Only in test mode is the raw exception text shown, passed through
                    // ShortenText with 400.
                    if(!string.IsNullOrWhiteSpace(ex.Message) && LannoLixImpl.IsAppInTestMode)
                    {
                        await DialogUtils.DisplayAlert(ErrorTitle, ex.Message.ShortenText(400), TextRes.Label_OK, "");
                    }

                    error = true;
                }
            }

            // The error model offers a Try Again button bound to LoadItemsCommand.
            if(error && !string.IsNullOrWhiteSpace(errorMessage))
            {
                PageCallback?.Execute(new EmptyModel(EmptyType.ERROR) { Title = ErrorTitle, Description = errorMessage, ButtonText = TextRes.Label_TryAgain, ButtonCommand = LoadItemsCommand });
            }

            // Cleared only after the error callback has been sent, so a retry started from that
            // callback while this line has not yet run returns at the IsBusy check.
            IsBusy = false;
        }

        async System.Threading.Tasks.Task<System.Collections.Generic.List<BaseFeedModel>> ParseFeed(string rss)
        {
		    // Parsing runs on a thread-pool task so that the XML work is done off the calling
		    // thread, and a malformed document throws into the caller's catch block.
		    return await System.Threading.Tasks.Task.Run(() =>
		    {
                var doc = XDocument.Parse(rss);

                int id = 0;
                // Only item elements that have an enclosure become models. The Id counter advances
                // only for those, so for three items where the second lacks an enclosure, the Ids
                // are 0 and 1. Missing child elements or a missing url attribute convert to null
                // strings.
                return (from item in doc.Descendants("item")
                                let enclosure = item.Element("enclosure")
                                where enclosure != null
                                select new BaseFeedModel
                                {
                   Id = id++,
                   Title = (string)item.Element("title"),
                   Description = (string)item.Element("description"),
                   Link = (string)item.Element("link"),
                   PublishDate = (string)item.Element("pubDate"),
                   Category = (string)item.Element("category"),
                   MediaUrl = (string)enclosure.Attribute("url")
		        }).ToList();
            });
        }

        /// <summary>
        /// Returns null when no item matches. Ids restart at 0 on every load, so an Id is only
        /// meaningful for the current contents of FeedItems.
        /// </summary>
        public BaseFeedModel GetFeedItem(int id)
        {
            return FeedItems.FirstOrDefault(i => i.Id == id);
        }
        #endregion
    }
}
