/*
 * Plays one of a fixed set of Xamarin.Forms view animations chosen by AnimationType and returns a
 * task for callers to await. The offsets give the view's resting translation, and each case moves,
 * scales or fades the view relative to it over time milliseconds, on the main thread. A null view
 * or a failure to schedule yields a plain delay of the same length, so awaiting callers keep their
 * timing.
 */
using System;
using System.Threading.Tasks;
using Forum.Models;
using Xamarin.Forms;

namespace LannoLix.Util.Helpers
{
    public static class AnimationHelper
    {
        /// <summary>
        /// time is in milliseconds; several cases split it with integer division, so values under 4
        /// give zero-length steps.
        /// </summary>
        public static Task AnimateView(View view, AnimationType type,
                                    double translateXOffset = 0, double translateYOffset = 0, uint time = 1000)
        {
            // Returns a delay rather than a completed task, so a caller sequencing on the result
            // still waits time milliseconds.
            if (view == null) return Task.Delay((int)time);

            try
            {
                // Running on the main thread, the returned task finishes only when the whole
                // animation sequence has finished.
                return Device.InvokeOnMainThreadAsync(async () =>
                {
                    switch (type)
                    {
                        case AnimationType.Jump:
                            // Hidden first so the drop-in below fades it up from 0 instead of
                            // starting visible.
                            if (view.Opacity > 0)
                                view.Opacity = 0;

                            // Zero-length moves take effect at once: the view jumps 200 units up
                            // and to 4x scale before anything is visible.
                            await Task.WhenAny(
                                view.TranslateTo(translateXOffset, -200, 0),
                                view.ScaleTo(4, 0)
                            );
                            // WhenAny resumes when the first task ends, the 250 ms fade, so with
                            // time 1000 the returned task finishes about 750 ms before the bounce
                            // lands while scale and translate keep running.
                            await Task.WhenAny(
                                view.FadeTo(1, 250),
                                view.ScaleTo(1, 750),
                                view.TranslateTo(translateXOffset, translateYOffset, time, Easing.BounceOut)
                            );
                            break;
                        case AnimationType.NodLeft:
                            // Two 2-unit nudges left and back, each step time / 4: time 1000 gives
                            // four 250 ms steps. NodRight runs the same pattern to the right.
                            await view.TranslateTo(translateXOffset - 2, translateYOffset, time / 4);
                            await view.TranslateTo(translateXOffset, translateYOffset, time / 4, Easing.SinInOut);
                            await view.TranslateTo(translateXOffset - 2, translateYOffset, time / 4, Easing.SinInOut);
                            await view.TranslateTo(translateXOffset, translateYOffset, time / 4, Easing.SinOut);
                            break;
                        case AnimationType.NodRight:
                            await view.TranslateTo(translateXOffset + 2, translateYOffset, time / 4);
                            await view.TranslateTo(translateXOffset, translateYOffset, time / 4, Easing.SinInOut);
                            await view.TranslateTo(translateXOffset + 2, translateYOffset, time / 4, Easing.SinInOut);
                            await view.TranslateTo(translateXOffset, translateYOffset, time / 4, Easing.SinOut);
                            break;
                        case AnimationType.FadeOut:
                            // Skipped on an already transparent view, so the task ends at once
                            // instead of after time.
                            if (view.Opacity > 0)
                                await view.FadeTo(0, time);
                            break;
                        case AnimationType.FadeIn:
                            // Only a fully transparent view fades in; one at, say, 0.5 opacity is
                            // left unchanged.
                            if (view.Opacity == 0)
                                await view.FadeTo(1, time);
                            break;
                        case AnimationType.SlideDownOut:
                            // Slides down by its own height, then snaps back to its resting spot
                            // while transparent, so it ends invisible where it started.
                            await view.TranslateTo(translateXOffset, translateYOffset + view.Height, time, Easing.SinOut);
                            await Task.WhenAll(
                                view.FadeTo(0, 0),
                                view.TranslateTo(translateXOffset, translateYOffset, 0)
                            );
                            // Made input-transparent so the invisible view does not take taps
                            // meant for what lies beneath it.
                            view.InputTransparent = true;
                            break;
                        case AnimationType.SlideUpIn:
                            // Placed one height below the resting spot while hidden, then shown at
                            // once and slid up; with offset 0 and height 50 it travels from 50 to
                            // 0.
                            await Task.WhenAll(
                                view.FadeTo(0, 0),
                                view.TranslateTo(translateXOffset, translateYOffset + view.Height, 0)
                            );

                            await Task.WhenAll(
                                view.FadeTo(1, 0),
                                view.TranslateTo(translateXOffset, translateYOffset, time, Easing.SinIn)
                            );
                            view.InputTransparent = false;
                            break;
                        case AnimationType.SlideDownIn:
                            // Starts above instead, at -(offsetY + Height), e.g. -(0 + 50) = -50,
                            // then slides down to offsetY.
                            await Task.WhenAll(
                                view.FadeTo(0, 0),
                                view.TranslateTo(translateXOffset, -(translateYOffset + view.Height), 0)
                            );
                            await Task.WhenAll(
                                view.FadeTo(1, 0),
                                view.TranslateTo(translateXOffset, translateYOffset, time, Easing.SinIn)
                            );
                            view.InputTransparent = false;
                            break;
                        case AnimationType.SlideUpOut:
                            await view.TranslateTo(translateXOffset, -(translateYOffset + view.Height), time, Easing.SinOut);
                            await Task.WhenAll(
                                view.FadeTo(0, 0),
                                view.TranslateTo(translateXOffset, translateYOffset, 0)
                            );
                            view.InputTransparent = true;
                            break;
                        // The view starts invisible one width left of its target, then slides
                        // right into place.
                        case AnimationType.SlideInLeft:
                            await Task.WhenAll(
                                view.FadeTo(0, 0),
                                view.TranslateTo(translateXOffset - view.Width, translateYOffset, 0)
                            );
                            // Unlike the vertical slides, opacity rises over the full time here
                            // alongside the move.
                            await Task.WhenAll(
                                view.FadeTo(1, time),
                                view.TranslateTo(translateXOffset, translateYOffset, time, Easing.SinIn)
                            );
                            view.InputTransparent = false;
                            break;
                        case AnimationType.SlideOutLeft:
                            // Slides one width left, then resets to the resting spot while
                            // transparent and stops taking input.
                            await view.TranslateTo(translateXOffset - view.Width, translateYOffset, time, Easing.SinOut);
                            await Task.WhenAll(
                                view.FadeTo(0, 0),
                                view.TranslateTo(translateXOffset, translateYOffset, 0)
                            );
                            view.InputTransparent = true;
                            break;
                        default:
                        // Any AnimationType without its own case falls through to Blink. Steps of
                        // time/2 + time/3 + time/2 total 1333 ms for time 1000, longer than time;
                        // a transparent view is skipped.
                        case AnimationType.Blink:
                            if (view.Opacity > 0)
                            {
                                await view.FadeTo(1, time / 2);
                                await view.FadeTo(0, time / 3);
                                await view.FadeTo(1, time / 2);
                            }
                            break;
                    }
                });
            }
            catch (Exception)
            {
                // Only an exception thrown while starting the main-thread call lands here; one
                // raised inside the animation faults the returned task instead.
                return Task.Delay((int)time);
            }
        }
    }
}
