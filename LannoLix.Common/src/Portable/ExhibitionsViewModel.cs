/*
 * Loads exhibitions for one page and exposes them as a bound list of display items. The
 * constructor seeds the list from optional preloaded data and takes the current language and
 * audience from LannoLixImpl. ExecuteLoadItemsCommand asks for a missing language or audience
 * through dialogs, then fetches exhibitions off the UI thread. It filters them to content
 * available in the chosen language and audience, and adds the results on the main thread. Loading,
 * error and empty states are reported to the page through PageCallback as EmptyModel values, whose
 * retry button reruns the same command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Forum.Models;
using Forum.Models.AppConfig;
using Forum.Models.Guide;
using LannoLix.Common;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.Data;
using LannoLix.Common.Data.Queries;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.Resources;
using LannoLix.Models;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    public class ExhibitionsViewModel : ContentListPageViewModel
    {
        private GuideDisplayContent selectedItem;
        private Command loadItemsCommand;

        public int? ExhibitionId { get; internal set; }
        public Language Language { get; internal set; }
        public Audience Audience { get; internal set; }

        /// <summary>
        /// Set true after a load that ends without error but with no items, so the next load
        /// reopens the selection dialogs even when a language and audience are already chosen. A
        /// load that yields items sets it back to false.
        /// </summary>
        private bool AskForUserInput { get; set; } = false;

        /// <summary>
        /// Preloaded data is shown at once, with image sizes fitted to the smallest screen side.
        /// Language and audience are copied here and are later reread only in the dialog branches
        /// of ExecuteLoadItemsCommand.
        /// </summary>
        public ExhibitionsViewModel(PageConfig pageInfo, ICommand callback, List<GuideDisplayContent> data = null, int? exhibitionId = null) : base(pageInfo, callback)
        {
            ExhibitionId = exhibitionId;

            Items = new ObservableCollection<GuideDisplayContent>();
            if (data != null) foreach (var d in data)
                {
                    d.SetDisplayImageSizeParams(ScreenInfo.SmallestScreenSize(), d.Symbol?.Url);
                    Items.Add(d);
                } 
            Language = LannoLixImpl.ContentLanguage;
            Audience = LannoLixImpl.ContentAudience;
        }

        /// <summary>
        /// Rereads ScreenInfo from the dependency service and refits the image size of every
        /// current item to the new smallest screen side.
        /// </summary>
        public void UpdateScreenSize()
        {
            ScreenInfo = DependencyService.Get<IAppDependencyService>().ScreenInfo;
            if (Items.Any()) foreach (var d in Items) d.SetDisplayImageSizeParams(ScreenInfo.SmallestScreenSize(), d.Symbol?.Url);
        }

        private ObservableCollection<GuideDisplayContent> items = new ObservableCollection<GuideDisplayContent>();
        public ObservableCollection<GuideDisplayContent> Items
        {
            get => items;
            set
            {
                items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public GuideDisplayContent SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Created once on first access. The same instance serves as the retry button's command in
        /// every error state this class reports.
        /// </summary>
        public override Command LoadItemsCommand => loadItemsCommand ?? (loadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand()));

        /// <summary>
        /// Returns true only when Items is non-empty at the end. A call made while IsBusy is set
        /// returns false at once and changes nothing.
        /// </summary>
        public async Task<bool> ExecuteLoadItemsCommand()
        {
            if (IsBusy) return false;
            IsBusy = true;

            var error = false;
            var errorTitle = ErrorTitle;
            var errorMessage = string.Empty;

            // The language comes from the dialog's result in LannoLixImpl, not from a return
            // value. If the dialog is dismissed with no choice, the load ends with an error.
            if (Language == null || AskForUserInput)
            {
                await GuideContentHelper.ShowAllContentLanguagesDialog();
                Language = LannoLixImpl.ContentLanguage;
                if(Language==null)
                {
                    error = true;
                    errorTitle = ErrorMessage;
                    errorMessage = TextRes.Label_Selected + " " + TextRes.Label_Action_Languages + ".";
                }
            }
            // The audience is asked for only when the app offers audience selection and the
            // language step did not fail.
            if (!error && LannoLixImpl.IsAudienceSelectionAvailable())
            {
                if (Audience == null || AskForUserInput)
                {
                    await GuideContentHelper.ShowAllContentAudienceDialog();
                    Audience = LannoLixImpl.ContentAudience;
                    if(Audience == null)
                    {
                        error = true;
                        errorTitle = ErrorMessage;
                        errorMessage = TextRes.Label_Selected + " " + TextRes.Label_Action_Audiences + ".";
                    }
                }
            }
            
            // Cleared before fetching and also on error, so a failed load leaves an empty list
            // behind the error view.
            Items.Clear();
            if (!error)
            {
                PageCallback?.Execute(new EmptyModel(EmptyType.LOADING) { Description = LoadingMessage });

                try
                {
                    // The fetch and parsing run on a worker thread, and additions to Items are
                    // marshalled to the main thread. The error and errorMessage locals are
                    // captured here and read again after the await. Any exception, such as a null
                    // result at the Success check, ends in the catch below.
                    await Task.Run(async () =>
                   {

                       ForumWebApiResponse result = null;
                       result = await LannoLixImpl.GetWebApiManager().GetExhibitions(new GetExhibitionQuery()
                       {
                           ClientId = new Guid(Settings.DeviceId),
                           Test = LannoLixImpl.IsAppInTestMode,
                           Id = ExhibitionId,
                           VenueId = LannoLixImpl.CurrentAppConfig?.Id,
                           LanguageId = Language?.Id,
                           AudienceId = Audience?.Id
                       });

                       // A successful response whose data is not an IList of Exhibition, or is an
                       // empty list, sets no error. The load then reaches the empty-result branch
                       // after the try.
                       if (result.Success && result.Data is IList<Exhibition> response)
                       {
                           if (response?.Any()??false)
                           {
                               // A single exhibition that has items is treated as the chosen one.
                               // For example, with ExhibitionId null and a response of one
                               // exhibition with id 7 and items, ExhibitionId becomes 7 and its
                               // items are listed instead of a one-entry list of exhibitions.
                               if (response.Count ==1 && response.First().Items.Any()) ExhibitionId = response.First().Id;
                               // With no id, each exhibition becomes one list entry.
                               if (! ExhibitionId.HasValue)
                               {
                                   var parsedItems = await ParseExhibitionsResponse(response);
                                   if (parsedItems.Any()) await Device.InvokeOnMainThreadAsync(() => { foreach (var d in parsedItems) Items.Add(d); });
                               }
                               else
                               {
                                   // An id absent from the response adds nothing, which leads to
                                   // the empty-result branch.
                                   var exhibition = response.FirstOrDefault(x => x.Id == this.ExhibitionId);
                                   if (exhibition != null)
                                   {
                                       // The page's title and settings are replaced by a config
                                       // built from this exhibition before its items are shown.
                                       await Device.InvokeOnMainThreadAsync(() => SetPageInfo(AppConfigHelper.CreateExhibitionPageConfig(exhibition, PageInfo, true)));
                                       var parsedItems = await ParseExhibitionItemsResponse(exhibition.Items);
                                       if (parsedItems.Any()) await Device.InvokeOnMainThreadAsync(() => { foreach (var d in parsedItems) Items.Add(d); });
                                   }
                               }

                           }
                       }
                       else
                       {
                           errorMessage = ErrorMessage + "\n\n" + TextRes.Dialog_Alert_No_Connection_MESSAGE;
                           error = true;
                       }
                   });
                }
                catch (Exception ex)
                {
                    // Keeps a message already set inside the task, such as the connection message.
                    if (string.IsNullOrWhiteSpace(errorMessage)) errorMessage = ErrorMessage;
                    error = true;
                }
            }

            // The next condition assigns AskForUserInput as well as testing it. An empty result
            // sets it true so that the retry reopens the dialogs, and a non-empty result clears
            // it.
            if (error) PageCallback?.Execute(new EmptyModel(EmptyType.ERROR) { Title = errorTitle, Description = errorMessage, ButtonText = TextRes.Label_TryAgain, ButtonCommand = LoadItemsCommand });
            else if (AskForUserInput = !Items.Any())
            {
                errorTitle = ErrorMessage;
                errorMessage = string.Empty;
                // The message suggests changing whichever selections the app offers. When it
                // offers neither, the description stays empty.
                var AskForLanguageInput = LannoLixImpl.IsLanguageSelectionAvailable();
                var AskForAudienceInput = LannoLixImpl.IsAudienceSelectionAvailable();
                if (AskForLanguageInput || AskForAudienceInput)
                {
                    if (AskForLanguageInput && AskForAudienceInput) errorMessage = TextRes.Label_TryAgain
                                                                       + ": " + TextRes.Label_Action_Item_Change
                                                                       + " " + TextRes.Label_Action_Languages
                                                                       + " / " + TextRes.Label_Action_Audiences + "? ";
                    else if (AskForLanguageInput) errorMessage = TextRes.Label_TryAgain
                                                                 + ": " + TextRes.Label_Action_Item_Change
                                                                 + " " + TextRes.Label_Action_Languages + ("?");
                    else if (AskForAudienceInput) errorMessage = TextRes.Label_TryAgain
                                                                  + ": " + TextRes.Label_Action_Item_Change
                                                                  + " " + TextRes.Label_Action_Audiences + ("?");
                }
                PageCallback?.Execute(new EmptyModel(EmptyType.ERROR) { Title = errorTitle, Description = errorMessage, ButtonText = TextRes.Label_TryAgain, ButtonCommand = LoadItemsCommand });
            }
            IsBusy = false;
            return Items.Any();
        }

        /// <summary>
        /// Returns only exhibitions that keep at least one item with display content for the
        /// current language and audience. For example, an exhibition with three items of which one
        /// has content in the chosen language is kept with just that item.
        /// </summary>
        private async Task<IEnumerable<GuideDisplayContent>> ParseExhibitionsResponse(IEnumerable<Exhibition> items)
        {
            return await Task.Run(() =>
           {
               var parsedItems = new List<GuideDisplayContent>();
               // With no language the id is 0 and the result is empty.
               int languageId = Language?.Id ?? 0;
               if (languageId > 0) foreach (var d in items)
                   {
                       var exhibitionItems = new List<ExhibitionItem>();
                       foreach (var i in d.Items)
                       {
                           if (GuideContentHelper.GetGuideDisplayContent(i, languageId, Audience?.Id) != null) exhibitionItems.Add(i);
                       }

                       // Rewrites the Items of the passed exhibition objects themselves; an
                       // exhibition left with none gets null and is skipped.
                       d.Items = exhibitionItems.Any() ? exhibitionItems : null;
                       if (d.Items != null)
                       {
                           var parsedItem = new GuideDisplayContent(d, Language, Audience);
                           if (parsedItem != null)
                           {
                               parsedItem.SetDisplayImageSizeParams(ScreenInfo.SmallestScreenSize(), parsedItem?.Symbol?.Url);
                               parsedItems.Add(parsedItem);
                           }
                       }
                   }
               return parsedItems;
           });
        }

        /// <summary>
        /// Builds one entry per item that has display content for the current language and
        /// audience. Items without it are dropped, and with no language the result is empty.
        /// </summary>
        private async Task<IEnumerable<GuideDisplayContent>> ParseExhibitionItemsResponse(IEnumerable<ExhibitionItem> items)
        {
            return await Task.Run(() =>
           {
               var parsedItems = new List<GuideDisplayContent>();
               int languageId = Language?.Id ?? 0;
               if (languageId > 0) foreach (var i in items)
                   {
                       if (GuideContentHelper.GetGuideDisplayContent(i, languageId, Audience?.Id) != null)
                       {
                           var parsedItem = new GuideDisplayContent(i, Language, Audience);
                           if (parsedItem != null)
                           {
                               parsedItem.SetDisplayImageSizeParams(ScreenInfo.SmallestScreenSize(), i.Symbol?.Url);
                               parsedItems.Add(parsedItem);
                           }
                       }
                   }
               return parsedItems;
           });
        }
    }
}
