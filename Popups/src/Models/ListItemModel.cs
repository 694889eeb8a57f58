/*
 * Holds the data for one list row: an id, a title, selection state, and an optional subtitle and
 * image whose visibility flags turn on when they are set.
 */
using Xamarin.Forms;

namespace Popups.Models
{
    public class ListItemModel
    {
        public int Id { get; set; }

        public bool IsSelected { get; set; }

        public string Title { get; set; }

        protected bool showSubtitle = false;
        public bool ShowSubtitle
        {
            get { return showSubtitle; }
            set { showSubtitle = value; }
        }

        string subtitle;
        public string Subtitle
        {
            get { return subtitle; }
            set {
                subtitle = value;

                // Any assignment turns the subtitle on, even a null or empty one. ShowSubtitle can
                // turn it off afterwards.
                showSubtitle = true;
            }
        }

        protected bool showImage = false;
        public bool ShowImage
        {
            get { return showImage; }
            set { showImage = value; }
        }

        public bool Selectable { get; set; } = true;

        ImageSource image=null;

        public ImageSource Image
        {
            get { return image; }
            set {
                // A null image is ignored, so the earlier image and its flag stay unchanged.
                if (value != null)
                {

                    image = value;
                    showImage = true;
                }
            }
        }




    }
}
