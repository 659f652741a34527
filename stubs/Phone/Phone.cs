/*
 * Stand-in for the phone (Windows Phone 7.1): the Microsoft.Phone types and the Coding4Fun toast
 * that the app's UI-free code touches. The phone's frame, system tray, browser and toast are not
 * rebuilt: the browser task and the toast write what they would show to standard output.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : DependencyObject
    {
    }

    public class PhoneApplicationFrame
    {
#pragma warning disable 67
        public event EventHandler<NavigationEventArgs> Navigated;
#pragma warning restore 67
    }
}

namespace Microsoft.Phone.Shell
{
    public class ProgressIndicator
    {
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty ProgressIndicatorProperty = new DependencyProperty();
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Console.WriteLine("WebBrowserTask: " + Uri);
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        // DeviceUniqueId: 20 个字节, 此处由机器名得出
        public static object GetValue(string propertyName)
        {
            if (propertyName == "DeviceUniqueId")
            {
                return SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
            }
            throw new ArgumentOutOfRangeException("propertyName");
        }
    }
}

namespace Coding4Fun.Phone.Controls
{
    public class ToastPrompt
    {
        public Brush Background { get; set; }
        public string Message { get; set; }

        public void Show()
        {
            Console.WriteLine("ToastPrompt: " + Message);
        }
    }
}
