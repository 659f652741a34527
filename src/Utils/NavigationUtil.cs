/*
 * Routes page navigation through the app's root frame, which is captured once when the class is
 * first used.
 */
namespace Pelretix.Utils
{
    using System;
    using System.Windows;
    using Microsoft.Phone.Controls;
    using System.Windows.Controls;

    class NavigationUtil
    {
        static PhoneApplicationFrame RootFrame;

        static NavigationUtil()
        {
            // This runs only once, so the root frame must already exist before the first
            // navigation call.
            RootFrame = ((App)(Application.Current)).RootFrame;
        }

        public static void Navigate(Uri uri)
        {
            RootFrame.Navigate(uri);
        }

        public static void GoBack()
        {
            RootFrame.GoBack();
        }
    }
}
