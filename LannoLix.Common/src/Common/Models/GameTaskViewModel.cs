/*
 * List-row model for one game task: UpdateTask derives the title, a localized result line, the
 * sort order and a done or undone icon from the task, tinted green or grey. Two nearby setters
 * each track the closest reading seen, one in meters and one as a beacon proximity, and both write
 * the same DistanceLabel, so whichever call changes its tracker last decides the label.
 */
using System.Collections.Generic;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Forum.Models.GameApi;
using Forum.Positioning;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using Plugin.Beacon;
using Xamarin.Forms;

namespace LannoLix.Common.Models
{
    public class GameTaskViewModel : BaseModel
    {

        // PROPERTIES: Data Model
        public GameTask GameTask { get; internal set; }

        // PROPERTIES: Appearance
        public int TaskIconSize { get; set; } = AppConfigResources.SmallIconSize;



        public GameTaskViewModel(GameTask gameTask)
        {
            UpdateTask(gameTask);
        }

        public void UpdateTask(GameTask gameTask)
        {
            GameTask = gameTask;
            Title = GameTask.ExhbitionItemTitle;
            string labelResult = TextRes.Label_Game_Result;
            // For a task with Result 3 and MaxResult 5 this gives the resource label followed by
            // ": 3/5".
            Description = $"{labelResult}: {gameTask.Result}/{gameTask.MaxResult}";
            Order = GameTask.Id;

            // Task Icon
            TaskIcon = GameTask.IsSolved
                ? EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_TASK_DONE)
                : EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_TASK_UNDONE);

            if (ImageHelper.IsEmbeddedIconSource(TaskIcon))
            {
                // If building the tint throws, the exception is swallowed and IconTransformations
                // keeps its previous value.
                try
                {
                    IconColor = GameTask.IsSolved ? Color.ForestGreen : Color.DarkGray.MultiplyAlpha(0.5);
                    IconTransformations = new List<ITransformation>
                    {
                        new TintTransformation
                        {
                            HexColor = ColorHelper.GetHexColorString(IconColor),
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

        public List<ITransformation> IconTransformations { get; set; }

        public Color IconColor { get; set; }

        public int Order { get; set; }
        public ImageSource TaskIcon { get; set; }


        // PROPERTIES: Task can update dtstance its self
        string distanceLabel = string.Empty;
        public string DistanceLabel
        {
            get
            {
                return distanceLabel;
            }
            set
            {
                distanceLabel = value;
                OnPropertyChanged(nameof(DistanceLabel));
            }
        }

        double Distance { get; set; } = 0.0;
        internal void SetNearbyLabelFromDistanceInMeters(double distanceInMeters)
        {
            // Zero means no reading yet; after that, only a strictly smaller positive distance is
            // taken. Example: 80 sets the label to "-", 30 then sets it to yes, and a later 60 is
            // ignored.
            if (distanceInMeters > 0.0 && (Distance == 0.0 || distanceInMeters < Distance))
            {
                Distance = distanceInMeters;
                string labelNearby = "-";

                if (Distance <= 50)
                    labelNearby = TextRes.Label_Yes;

                DistanceLabel = labelNearby;
            }
        }

        Proximity Proximity { get; set; } = default;
        internal void SetNearbyLabelFromProximity(Proximity proximity)
        {
            // Works like the distance version but on enum order: values at or below Unknown are
            // ignored, and after the first reading only a value that compares lower than the
            // stored one replaces it.
            if (proximity > Proximity.Unknown && (Proximity == Proximity.Unknown || proximity < Proximity))
            {
                Proximity = proximity;
                string labelNearby = "-";

                // Immediate, Near and Far read as yes; any other value above Unknown leaves "-".
                switch (proximity)
                {
                    case Proximity.Immediate:
                    case Proximity.Near:
                    case Proximity.Far:
                            labelNearby = TextRes.Label_Yes;
                        break;
                }

                DistanceLabel = labelNearby;
            }
        }
    }
}
