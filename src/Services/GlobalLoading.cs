/*
 * Drives one shared system-tray progress indicator from a count of pending loads. Initialize must
 * be called with the root frame: it creates the indicator and hooks navigation so every page
 * navigated to gets that same indicator attached. Callers set IsLoading to true when work starts
 * and false when it ends; the indicator animates while at least one start is unmatched.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using GalaSoft.MvvmLight;

namespace Pelretix.Services
{
    public class GlobalLoading : ViewModelBase
    {
        private ProgressIndicator _mangoIndicator;
        private static GlobalLoading _instance;
        private int _loadingCount;

        private GlobalLoading() { }

        public void Initialize(PhoneApplicationFrame frame)
        {
            _mangoIndicator = new ProgressIndicator();
            frame.Navigated += OnRootFrameNavigated;
        }

        void OnRootFrameNavigated(object sender, NavigationEventArgs e)
        {
            PhoneApplicationPage page = e.Content as PhoneApplicationPage;
            if (page != null)
            {
                page.SetValue(SystemTray.ProgressIndicatorProperty, _mangoIndicator);
            }
        }

        public static GlobalLoading Instance
        {
            get { return _instance ?? (_instance = new GlobalLoading()); }
        }

        public bool IsLoading
        {
            get { return _loadingCount>0; }
            set
            {
                if (value) { ++_loadingCount; } else { --_loadingCount; }
                // Clamp so an extra false cannot push the count below zero; e.g. false at 0 gives
                // -1, which is reset to 0.
                if (_loadingCount < 0) { _loadingCount = 0; }
                NotifyValueChanged();
            }
        }

        private void NotifyValueChanged()
        {
            // Before Initialize runs, the count still changes but nothing is shown.
            if (_mangoIndicator != null)
            {
                _mangoIndicator.IsIndeterminate = _loadingCount > 0;
                if (!_mangoIndicator.IsVisible)
                {
                    _mangoIndicator.IsVisible = true;
                }
            }
        }
    }
}
