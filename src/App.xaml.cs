using System.Windows;
using Microsoft.Phone.Controls;
using Pelretix.Services;

namespace Pelretix
{
    public partial class App : Application
    {
        // NavigationUtil 通过它导航
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            InitializeComponent();
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
            GlobalLoading.Instance.Initialize(RootFrame);
        }
    }
}
