/*
 * Settings page with three actions: logging out, clearing the image cache, and opening the
 * share-account settings. Logging out clears stored account values and returns to MainView once
 * the server answers. Cache clearing runs on a worker thread and reports back on the UI thread.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Pelretix.API;
using Pelretix.Cache;
using Pelretix.Model;
using System.IO.IsolatedStorage;
using Pelretix.Data;
using Pelretix.Utils;
using Coding4Fun.Phone.Controls;
using System.Windows.Media;
using Pelretix.Services;
using GalaSoft.MvvmLight.Messaging;
using System.Threading;
using Pelretix.Views;

namespace Pelretix.Views
{
    public partial class SettingView : PhoneApplicationPage
    {
        private const string CacheDirectory = CacheStore.CACHE_FOLDER;
        public SettingView()
        {
            InitializeComponent();
        }

        private void Logout()
        {
            APIAgent.CreateInstance().AccountLogout(DataStore.Read<string>("AccessToken"),
                () => 
                {
                }, 
                (result) =>
                {
                    // Account values are reset only after the server confirms the logout. On error
                    // they stay as they were.
                    DataStore.Write<string>("UserId", null);
                    DataStore.Write<string>("NickName", null);
                    DataStore.Write<string>("Birthday", "1985-1-1");
                    Dispatcher.BeginInvoke(() =>
                    {
                        NavigationService.Navigate(new Uri("/Views/MainView.xaml", UriKind.Relative));
                    });
                }, 
                (error) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        ToastHelper.Show("退出失败");
                    });
                });
        }

        private void Logout_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MessageBoxResult result;
            result = MessageBox.Show("您确定退出当前账户吗？","",MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                Logout();
            }
        }

        private void Clear_Click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            ToastPrompt toast = new ToastPrompt()
            {
                Background = new SolidColorBrush(Color.FromArgb(255, 255, 102, 153)),
                Message = "正在清理中，请稍等。。。"
            };
            toast.Show();
            // Runs on a separate thread so deleting many cache files doesn't freeze the page.
            Thread t = new Thread(ClearCache);
            t.Start();
        }

        private void ShareSetting_Click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/ConnectSettingView.xaml", UriKind.Relative));
        }
        private void ClearCache()
        {
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isolatedStorage.DirectoryExists(CacheDirectory))
                {
                    // Lists only the files directly inside the cache folder, and subfolders are
                    // left alone. The names come back without the folder, so they are combined
                    // with it below.
                    string[] files = isolatedStorage.GetFileNames(CacheDirectory + "\\*");
                    foreach (string file in files)
                    {
                        isolatedStorage.DeleteFile(System.IO.Path.Combine(CacheDirectory, file));
                    }

                    // The toast has to be built on the UI thread, so it is sent through the
                    // Dispatcher. If the cache folder doesn't exist, no completion toast appears.
                    Dispatcher.BeginInvoke(() =>
                    {
                        
                        ToastPrompt toast = new ToastPrompt()
                        {
                            Background = new SolidColorBrush(Color.FromArgb(255, 255, 102, 153)),
                            Message = "清理完成!"
                        };
                        toast.Show();
                        
                    });
                    
                    
                }

            }
        }
    }
}
