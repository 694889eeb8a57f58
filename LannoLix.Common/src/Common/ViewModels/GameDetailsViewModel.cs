using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Forum.Models.AppConfig;
using Forum.Models.GameApi;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Common.ViewModels
{
    /// <summary>
    /// One game's overview: the game card (SelectedGameModel) with its play/stop button, and its
    /// tasks as a list with a header showing the solved count. Game button taps are passed on to
    /// the callback after the game has been toggled.
    /// </summary>
    public class GameDetailsViewModel : ContentListPageViewModel
    {
        public delegate void GameDetailsPageCallBack(object action);

        readonly GameDetailsPageCallBack callBack;

        public GameDetailsViewModel(PageConfig pageInfo, ICommand pageCallback, Game game, GameDetailsPageCallBack callBack = null, bool canSolveTasks = true) : base(pageInfo, pageCallback)
        {
            Game = game;
            this.callBack = callBack;
            CanSolveTasks = canSolveTasks;
            if (ErrorMessage == null) ErrorMessage = TextRes.Page_Error_Games;

            ListHeaderColor = AppConfigResources.ColorPrimaryDark;
            ListHeaderLabelColor = ColorHelper.ValidateBackgroundColorContrast(Color.White, ListHeaderColor);
            ListHeaderIcon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_GAMES);
            ListHeaderIconTransformation = new List<ITransformation>
            {
                new TintTransformation { HexColor = ColorHelper.GetHexColorString(ListHeaderLabelColor), EnableSolidColor = true }
            };
            ListHeaderLabel1 = TextRes.Label_Tasks;
            UpdateGameModel(game);
            var positionManager = DependencyService.Get<Services.IPositionManager>();
            if (positionManager != null) positionManager.DistancesChanged += OnDistancesChanged;
            Plugin.Beacon.CrossBeaconManager.Instance.Ranged += OnRanged;
        }

        /// <summary>
        /// The guide's distances in metres to the GPS displays: each task shows "nearby" when one
        /// of its displays is close.
        /// </summary>
        void OnDistancesChanged(object sender, Services.DisplayDistancesChangedEventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var task in Items.SelectMany(s => s))
                    foreach (var distance in args.Distances ?? Enumerable.Empty<LannoLix.Models.DisplayDistance>())
                        if (distance.Display?.Type == LannoLix.Models.DisplayType.gps && task.GameTask.Displays?.Any(d => d.Id == distance.Display.Id) == true)
                            task.SetNearbyLabelFromDistanceInMeters(distance.Distance.Average);
            });
        }

        /// <summary>
        /// The guide's ranged beacons: each task placed at a beacon shows "nearby" from the
        /// beacon's proximity.
        /// </summary>
        void OnRanged(object sender, IEnumerable<Plugin.Beacon.IBeacon> beacons)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var task in Items.SelectMany(s => s))
                    foreach (var display in task.GameTask.Displays ?? new List<GameTaskDisplay>())
                        task.SetNearbyLabelFromProximity(GuideContentHelper.GetUserProximityToIBeaconDisplay(beacons, display.Id));
            });
        }

        public Game Game { get; private set; }
        public bool CanSolveTasks { get; private set; }

        GameViewModel selectedGameModel;
        public GameViewModel SelectedGameModel
        {
            get { return selectedGameModel; }
            set { SetProperty(ref selectedGameModel, value); }
        }

        public new ObservableCollection<GameListSection> Items { get; } = new ObservableCollection<GameListSection>();

        public Color ListHeaderColor { get; set; }
        public Color ListHeaderLabelColor { get; set; }
        public ImageSource ListHeaderIcon { get; set; }
        public int ListHeaderIconSize { get; set; } = AppConfigResources.SectionIconSize;
        public List<ITransformation> ListHeaderIconTransformation { get; set; }
        public string ListHeaderLabel1 { get; set; }

        string listHeaderLabel2;
        /// <summary>
        /// Solved of all tasks, e.g. "3/8".
        /// </summary>
        public string ListHeaderLabel2
        {
            get { return listHeaderLabel2; }
            set { SetProperty(ref listHeaderLabel2, value); }
        }

        void UpdateGameModel(Game game)
        {
            Game = game;
            SelectedGameModel = new GameViewModel(game, GameButtonTapped, ScreenInfo, AppConfigResources.ContentImageListRowHeight);
            ListHeaderLabel2 = $"{game.SolvedTasksCount}/{game.GameTasksMaxCount}";
        }

        /// <summary>
        /// Reloads the game from the server (a task result may have changed it), then rebuilds the
        /// card and the task list.
        /// </summary>
        public void UpdateGameTasks()
        {
            LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// Takes the game again from the app's games and rebuilds the card and the task list.
        /// </summary>
        void ShowGameTasks()
        {
            var game = LannoLixImpl.GamesList?.FirstOrDefault(g => g.Id == Game.Id) ?? Game;
            if (LannoLixImpl.ActiveGame?.Id == Game.Id) game = LannoLixImpl.ActiveGame;
            UpdateGameModel(game);
            Items.Clear();
            var section = new GameListSection { LongName = game.ShortTitle };
            foreach (var task in game.GameTasks ?? new List<GameTask>())
                section.Add(new GameTaskViewModel(task));
            if (section.Any()) Items.Add(section);
        }

        public async void GameButtonTapped(string cmd, int gameId)
        {
            if (cmd == "TapActionGameTogglePlay" && !IsBusy)
            {
                IsBusy = true;
                var toggleGameResult = await GuideContentHelper.ToogleGamePlay(Game);
                if (toggleGameResult is Game game)
                    Game = game;
                ShowGameTasks();
                IsBusy = false;
            }
            callBack?.Invoke(cmd);
        }

        Command loadItemsCommand;
        public override Command LoadItemsCommand => loadItemsCommand ?? (loadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand()));

        /// <summary>
        /// Reloads the game with its tasks in the content language and audience; without a
        /// language, or when loading fails, the game as given is shown.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            PageCallback?.Execute(new EmptyModel(EmptyType.LOADING) { Description = LoadingMessage });
            try
            {
                if (LannoLixImpl.ContentLanguage != null &&
                    await GameHelper.GetGame(Game.Id, LannoLixImpl.ContentLanguage.Id, LannoLixImpl.ContentAudience?.Id) is Game game)
                    Game = game;
            }
            catch (Exception e)
            {
                LannoLixImpl.ShowDebugMessage(e.Message, Constants.DEBUG_FLAGS.API);
            }
            ShowGameTasks();
            if (!Items.Any())
                PageCallback?.Execute(new EmptyModel(EmptyType.ERROR) { Title = ErrorTitle, Description = ErrorMessage, ButtonText = TextRes.Label_TryAgain, ButtonCommand = LoadItemsCommand });
            IsBusy = false;
        }
    }
}
