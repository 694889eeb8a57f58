/*
 * Slides popup content in from, and back out to, an offset returned by GetTopOffset, while the
 * fade-background base animation runs alongside it. Both directions take 300 ms. Preparing hides
 * the page and records the content's resting TranslationY. Appearing moves the content to the
 * offset, shows the page and animates back to that recorded value. Disappearing animates out to
 * the offset, and Disposing restores the recorded value and makes the page visible again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Popups.Helpers;

namespace Popups.Animations
{
    class UserAnimation : FadeBackgroundAnimation
    {
        private double _defaultTranslationY;
        public UserAnimation()
        {
            DurationIn = DurationOut = 300;

            EasingIn = Easing.CubicOut;
            EasingOut = Easing.CubicIn;
        }


        public override void Preparing(View content, PopupPage page)
        {
            base.Preparing(content, page);

            // The page stays hidden until Appearing has moved the content to its start offset, so
            // the content is not drawn at its resting place first.
            page.IsVisible = false;

            if (content == null) return;
            _defaultTranslationY = content.TranslationY;
        }

        public override void Disposing(View content, PopupPage page)
        {
            base.Disposing(content, page);

            page.IsVisible = true;

            if (content == null) return;
            content.TranslationY = _defaultTranslationY;
        }

        public override async Task Appearing(View content, PopupPage page)
        {

            var taskList = new List<Task>();

            taskList.Add(base.Appearing(content, page));

            if (content != null)
            {
                var topOffset = GetTopOffset(content, page);

                content.TranslationY = topOffset;
                taskList.Add(content.TranslateTo(content.TranslationX, _defaultTranslationY, DurationIn, EasingIn));
            }

            page.IsVisible = true;

            await Task.WhenAll(taskList);

        }

        public override async Task Disappearing(View content, PopupPage page)
        {
            var taskList = new List<Task>();


            taskList.Add(base.Disappearing(content, page));

            if (content != null)
            {
                // The position is recorded again here so that Disposing restores where the content
                // was just before closing.
                _defaultTranslationY = content.TranslationY;

                var topOffset = GetTopOffset(content, page);
                taskList.Add(content.TranslateTo(content.TranslationX, topOffset, DurationOut, EasingOut));
            }

            await Task.WhenAll(taskList);

        }
    }
}
