// Stand-in for the popup animations of Rg.Plugins.Popup: the animation contract, its base with
// durations and easings, the background fade and the slide from a screen edge.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
        void Preparing(View content, PopupPage page);

        void Disposing(View content, PopupPage page);

        Task Appearing(View content, PopupPage page);

        Task Disappearing(View content, PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom,
    }
}

namespace Rg.Plugins.Popup.Animations.Base
{
    public abstract class BaseAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 200;

        public uint DurationOut { get; set; } = 200;

        public Easing EasingIn { get; set; } = Easing.Linear;

        public Easing EasingOut { get; set; } = Easing.Linear;

        public abstract void Preparing(View content, PopupPage page);

        public abstract void Disposing(View content, PopupPage page);

        public abstract Task Appearing(View content, PopupPage page);

        public abstract Task Disappearing(View content, PopupPage page);

        /// <summary>How far down the content must move to leave the page (from its centre).</summary>
        protected virtual int GetTopOffset(View content, Page page) => (int)(content.Height + page.Height) / 2;

        /// <summary>How far sideways the content must move to leave the page (from its centre).</summary>
        protected virtual int GetLeftOffset(View content, Page page) => (int)(content.Width + page.Width) / 2;
    }

    /// <summary>Fades the page's background colour in and out.</summary>
    public abstract class FadeBackgroundAnimation : BaseAnimation
    {
        Color background;

        public bool HasBackgroundAnimation { get; set; } = true;

        public override void Preparing(View content, PopupPage page)
        {
            background = page.BackgroundColor;
            if (HasBackgroundAnimation && !background.IsDefault)
            {
                page.BackgroundColor = background.MultiplyAlpha(0);
            }
        }

        public override void Disposing(View content, PopupPage page)
        {
            page.BackgroundColor = background;
        }

        public override Task Appearing(View content, PopupPage page) =>
            HasBackgroundAnimation ? Fade(page, 0, 1, DurationIn, EasingIn) : Task.CompletedTask;

        public override Task Disappearing(View content, PopupPage page)
        {
            background = page.BackgroundColor;
            return HasBackgroundAnimation ? Fade(page, 1, 0, DurationOut, EasingOut) : Task.CompletedTask;
        }

        Task Fade(PopupPage page, double from, double to, uint length, Easing easing)
        {
            var color = background;
            if (color.IsDefault)
            {
                return Task.CompletedTask;
            }
            var done = new TaskCompletionSource<bool>();
            page.Animate(nameof(FadeBackgroundAnimation), v => page.BackgroundColor = color.MultiplyAlpha(v), from, to,
                length: length, easing: easing, finished: (v, cancelled) => done.TrySetResult(cancelled));
            return done.Task;
        }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>Slides the content in from one side and out to another while the background fades.</summary>
    public class MoveAnimation : Base.FadeBackgroundAnimation
    {
        double translationX;
        double translationY;

        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Bottom;

        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Bottom;

        public override void Preparing(View content, PopupPage page)
        {
            base.Preparing(content, page);
            if (content != null)
            {
                translationX = content.TranslationX;
                translationY = content.TranslationY;
            }
        }

        public override void Disposing(View content, PopupPage page)
        {
            base.Disposing(content, page);
            if (content != null)
            {
                content.TranslationX = translationX;
                content.TranslationY = translationY;
            }
        }

        public override Task Appearing(View content, PopupPage page)
        {
            if (content == null)
            {
                return base.Appearing(content, page);
            }
            var start = Offset(content, page, PositionIn);
            content.TranslationX = translationX + start.X;
            content.TranslationY = translationY + start.Y;
            return Task.WhenAll(base.Appearing(content, page), content.TranslateTo(translationX, translationY, DurationIn, EasingIn));
        }

        public override Task Disappearing(View content, PopupPage page)
        {
            if (content == null)
            {
                return base.Disappearing(content, page);
            }
            translationX = content.TranslationX;
            translationY = content.TranslationY;
            var end = Offset(content, page, PositionOut);
            return Task.WhenAll(base.Disappearing(content, page), content.TranslateTo(translationX + end.X, translationY + end.Y, DurationOut, EasingOut));
        }

        Point Offset(View content, Page page, MoveAnimationOptions position)
        {
            switch (position)
            {
                case MoveAnimationOptions.Top: return new Point(0, -GetTopOffset(content, page));
                case MoveAnimationOptions.Bottom: return new Point(0, GetTopOffset(content, page));
                case MoveAnimationOptions.Left: return new Point(-GetLeftOffset(content, page), 0);
                case MoveAnimationOptions.Right: return new Point(GetLeftOffset(content, page), 0);
                default: return Point.Zero;
            }
        }
    }
}
