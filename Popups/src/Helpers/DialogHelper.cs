/*
 * Works out a dialog's width from the available size, the runtime platform and the device idiom.
 * It writes that width to the view's WidthRequest when a view is given, and returns it either way.
 */
using System;
using Xamarin.Forms;

namespace Popups.Helpers
{
    public static class DialogHelper
    {
        public static string iOSBlueColorHex = "#007aff";
        public static string iOSDestructiveColorHex = "#ff3b30";

        public static double RevalidateDialogLayout(View view, double width, double height, bool largeContent = false)
        {
            double resultWidth = width;
            // Equal width and height counts as portrait. For example, an Android phone at 800x400
            // without largeContent divides by 1.8, which gives about 444.4.
            if (width > height)
            {
                // Landscape orientation

                double rtiDivisorValue = Device.RuntimePlatform.Equals("iOS") ? 3d : 2.1d;
                double rtNotiDivisorValue = Device.RuntimePlatform.Equals("iOS") ? largeContent ? 1.4d : 2d : largeContent ? 1.2d : 1.8d;

                resultWidth = Device.Idiom.Equals(TargetIdiom.Tablet) ? width / rtiDivisorValue : width / rtNotiDivisorValue;

                if (view != null)
                    view.WidthRequest = resultWidth;

            }
            else
            {
                // Portrait orientation

                double ptiDivisorValue = Device.RuntimePlatform.Equals("iOS") ? 2.3d : 1.3d;
                // An iOS phone in portrait keeps the full width, because its divisor is 1.
                double ptNotiDivisorValue = Device.RuntimePlatform.Equals("iOS") ? 1d : 1.2d;

                resultWidth = Device.Idiom.Equals(TargetIdiom.Tablet) ? width / ptiDivisorValue : width / ptNotiDivisorValue;

                if (view != null)
                    view.WidthRequest = resultWidth;
            }
            return resultWidth;
        }
    }


}
