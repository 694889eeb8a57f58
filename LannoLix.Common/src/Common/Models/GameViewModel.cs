/*
 * Card model for one game: the main constructor stores a callback, wires GameCommand and the view
 * height, then fills all display values through UpdateGameModel, which can be called again with
 * fresh game data. It shows the game's result as a percentage, its solved-over-total progress and
 * a play or pause button chosen by whether the game is active. Tapping the button sends the
 * command parameter and the game id to the callback. Spacing and padding are picked once at
 * construction from the device idiom, platform and screen size.
 */
using System.Collections.Generic;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Forum.Models.GameApi;
using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Common.Models
{
    public class GameViewModel : ImageContentModel
    {

        // PROPERTIES: Callback and Data *********************
        public Game Game { get; internal set; }

        /// <summary>
        /// Receives the command string from the tapped button and the id of the game the card
        /// shows.
        /// </summary>
        public delegate void GameModelCallBack(string cmd, int gameId);
        public GameModelCallBack CallBackDelegate { get; set; } = null;

        // PROPERTIES: Content ***********************
        public string ActiveGameLabel { get; internal set; } = string.Empty;
        /// <summary>
        /// A tablet on iOS gives 4 and a tablet elsewhere 0; a phone whose screen is not reported
        /// small gives 2 on iOS and 0 elsewhere; a small screen gives 0.
        /// </summary>
        public int ActiveGameTitleSpace =
            Device.Idiom == TargetIdiom.Tablet ? (Device.RuntimePlatform == Device.iOS ? 4 : 0)
        : !LannoLixImpl.IsDeviceScreenSmall ? (Device.RuntimePlatform == Device.iOS ? 2 : 0) : 0;

        string gameResultValue;
        public string GameResultValue
        {
            get
            {
                return gameResultValue;
            }
            set
            {
                SetProperty(ref gameResultValue, value);
            }
        }

        public string GameResultLabel { get; internal set; }

        string gameProgressValue;
        public string GameProgressValue
        {
            get
            {
                return gameProgressValue;
            }
            set
            {
                SetProperty(ref gameProgressValue, value);
            }
        }

        public string GameProgressLabel { get; internal set; }
        /// <summary>
        /// Starts from an empty string through ImageSource's implicit conversion from string.
        /// </summary>
        public ImageSource gameButtonIcon = string.Empty;
        public ImageSource GameButtonIcon
        {
            get
            {
                return gameButtonIcon;
            }
            set
            {
                SetProperty(ref gameButtonIcon, value);
            }
        }

        public int gameButtonSize = AppConfigResources.IconSize - 4;
        public int GameButtonSize
        {
            get
            {
                return gameButtonSize;
            }
            set
            {
                SetProperty(ref gameButtonSize, value);
                // Keeps the radius at half the size using integer division, so 45 gives 22;
                // writing the public field directly skips this update.
                GameButtonRadius = gameButtonSize / 2;
            }
        }

        /// <summary>
        /// Starts at half the initial button size, matching gameButtonSize.
        /// </summary>
        public int gameButtonRadius = (AppConfigResources.IconSize - 4) / 2;
        public int GameButtonRadius
        {
            get
            {
                return gameButtonRadius;
            }
            set
            {
                SetProperty(ref gameButtonRadius, value);
            }
        }

        public string gameButtonLabel = string.Empty;
        public string GameButtonLabel
        {
            get
            {
                return gameButtonLabel;
            }
            set
            {
                SetProperty(ref gameButtonLabel, value);
            }
        }

        public bool isVisible = true;
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                SetProperty(ref isVisible, value);
            }
        }

        // PROPERTIES: ViewHeight
        public int ViewHeight { get; internal set; }

        public Color gameButtonColor = Color.Transparent;
        public Color GameButtonColor
        {
            get
            {
                return gameButtonColor;
            }
            set
            {
                SetProperty(ref gameButtonColor, value);
            }
        }

        public Color gameInfoColor = Color.Transparent;
        public Color GameInfoColor
        {
            get
            {
                return gameInfoColor;
            }
            set
            {
                SetProperty(ref gameInfoColor, value);
            }
        }

        public Color GameButtonIconColor { get; internal set; }
        public Color GameInfoTextColorValue { get; internal set; }
        public Color GameInfoTextColorLabel { get; internal set; }

        /// <summary>
        /// Tablets get the widest padding, other screens not reported small a medium one, and small
        /// screens the tightest vertical padding.
        /// </summary>
        public Thickness gameInfoPadding =
        Device.Idiom == TargetIdiom.Tablet ? new Thickness(24.0, 12.0, 24.0, 16.0)
        : !LannoLixImpl.IsDeviceScreenSmall ? new Thickness(16.0, 8.0, 16.0, 12.0) : new Thickness(16.0, 4.0, 16.0, 8.0);
        public Thickness GameInfoPadding
        {
            get
            {
                return gameInfoPadding;
            }
            set
            {
                SetProperty(ref gameInfoPadding, value);
            }
        }

        public System.Windows.Input.ICommand GameCommand { get; private set; }

        /// <summary>
        /// Placeholder form: hidden, with no game, callback or command.
        /// </summary>
        public GameViewModel()
        {
            IsVisible = false;
        }
        
        /// <summary>
        /// The base receives the smallest screen dimension and the symbol URL, which is null when
        /// the game has no symbol.
        /// </summary>
        public GameViewModel(Game game, GameModelCallBack callBackDelegate, DeviceScreenInfo deviceScreenInfo, int viewHeight) : base(deviceScreenInfo.SmallestScreenSize(), game.Symbol?.Url)
        {
            CallBackDelegate = callBackDelegate;
            // The command is created only here; UpdateGameModel does not touch it, so refreshing
            // the game keeps the same command and callback.
            GameCommand = new Command(GameButtonTapped);
            ViewHeight = viewHeight;
            UpdateGameModel(game);
        }

        public void UpdateGameModel(Game game)
        {
            // Makes a placeholder created by the parameterless constructor visible once it gets
            // data.
            IsVisible = true;
            Game = game;
            Title = game.ShortTitle;
            Description = game.Description;
            GameResultLabel = TextRes.Label_Game_Result;
            GameProgressLabel = TextRes.Label_Game_Progress;
            ActiveGameLabel = TextRes.Label_active_game;
            // For Result 75 with 3 of 10 tasks solved, this yields "75%" and "3/10".
            GameResultValue = $"{ game.Result}%";
            GameProgressValue = $"{ game.SolvedTasksCount}/{ game.GameTasksMaxCount}";
            GameInfoColor = AppConfigResources.ColorPrimaryDark.MultiplyAlpha(0.8);
            LoadingColor = AppConfigResources.ColorAccent;
            // Both text colors are checked for contrast against the info background set just
            // above, so GameInfoColor must be assigned first.
            GameInfoTextColorValue = ColorHelper.ValidateBackgroundColorContrast(Color.White, GameInfoColor);
            GameInfoTextColorLabel = ColorHelper.ValidateBackgroundColorContrast(Color.LightGray, GameInfoColor);

            GameButtonIcon = game.IsActive
                ? EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PAUSE)
                : EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PLAY);

            GameButtonLabel = game.IsActive ? TextRes.Label_Action_Item_Pause : TextRes.Label_Action_Item_Play;

            GameButtonColor = AppConfigResources.ColorAccent;

            if (ImageHelper.IsEmbeddedIconSource(GameButtonIcon))
            {
                try
                {
                    // The icon tint is white checked against the accent button color; tinting is
                    // built only for embedded icons, and any failure while building it is
                    // swallowed, leaving IconTransformations as it was.
                    GameButtonIconColor = ColorHelper.ValidateBackgroundColorContrast(Color.White, GameButtonColor);
                    IconTransformations = new List<ITransformation>
                    {
                        new TintTransformation
                        {
                            HexColor = ColorHelper.GetHexColorString(GameButtonIconColor),
                            EnableSolidColor = true
                        }
                    };

                }
                catch
                {
                    // ignored
                }
            }
        }

        public void GameButtonTapped(object cmd)
        {
            // Non-string parameters are ignored, and so is the tap when no callback is set.
            if (cmd is string command)
                CallBackDelegate?.Invoke(command, Game.Id);
        }

    }
}
