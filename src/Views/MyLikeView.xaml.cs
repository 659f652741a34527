/*
 * Shows the signed-in user's liked items as a photo wall loaded in pages. GetProfileFeed requests
 * one page at the current offset. Its start callback raises isGetNew and the global loading
 * indicator, and ProfileFeedReceived adds the parsed items on the UI thread and advances the
 * offset. The app bar refresh button and reaching the bottom of the wall both call GetProfileFeed,
 * and isGetNew stops either one from starting a second request while another is pending.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Pelretix.Model;
using Pelretix.Utils;
using Pelretix.API;

namespace Pelretix.Views
{
    public partial class MyLikeView : PhoneApplicationPage
    {
        /// <summary>
        /// Number of items already requested past. It grows by 20 per non-empty page, and refresh
        /// resets it to 0.
        /// </summary>
        private int offset;
        /// <summary>
        /// Set by a request's start callback and cleared when its response or error arrives. While
        /// it is set, refresh and scroll-to-bottom do nothing.
        /// </summary>
        private bool isGetNew;

        public MyLikeView()
        {
            InitializeComponent();
            InitApplicationBar();
            GetProfileFeed();
        }

        private void InitApplicationBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.Opacity = 0.8;
            ApplicationBar.IsVisible = true;
            ApplicationBar.BackgroundColor = new System.Windows.Media.Color { A = 255, R = 255, G = 102, B = 153 };
            ApplicationBarIconButton button1 = new ApplicationBarIconButton(new Uri("/Resource/appbar.refresh.rest.png", UriKind.Relative));
            button1.Text = "刷新";
            button1.Click += (sender, e) =>
            {
                if (isGetNew)
                {
                    return;
                }
                // With offset at 0, the next response clears the wall instead of appending to it,
                // so refresh replaces the list. Example: after two pages offset is 40; refresh
                // sets 0, and the reply clears the wall, adds its items and leaves offset at 20.
                offset = 0;
                GetProfileFeed();
            };
            ApplicationBar.Buttons.Add(button1);
        }

        private void GetProfileFeed()
        {
            APIAgent.CreateInstance().ProfileFeed(Data.DataStore.Read<string>("UserId"), null, offset, Data.DataStore.Read<string>("AccessToken"), "like", null, () =>
            {
                isGetNew = true;
                Services.GlobalLoading.Instance.IsLoading = true;
            }, ProfileFeedReceived, error =>
            {
                isGetNew = false;
                UIDispatcher.BeginInvoke(() =>
                {
                    ToastHelper.Show(error);
                    Services.GlobalLoading.Instance.IsLoading = false;
                });
            });
        }

        private void ProfileFeedReceived(string result)
        {
            var twitters = JsonUtil.Parse<TwitterList>(result);
            UIDispatcher.BeginInvoke(() =>
            {
                isGetNew = false;
                if (twitters != null && twitters.Data != null && twitters.Data.Length > 0)
                {
                    if (offset == 0)
                    {
                        photoWall.Clear();
                    }
                    photoWall.Add(twitters.Data.ToList());
                    // An empty or unparsable page leaves offset unchanged, so the next scroll to
                    // bottom asks for the same position again.
                    offset += 20;
                }
                Services.GlobalLoading.Instance.IsLoading = false;
            });
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps repeated Loaded events from attaching it
            // more than once.
            photoWall.ScrollToBottom -= new EventHandler(PhotoWall_ScrollToBottom);
            photoWall.ScrollToBottom +=new EventHandler(PhotoWall_ScrollToBottom);
        }

        void PhotoWall_ScrollToBottom(object sender, EventArgs e)
        {
            if (!isGetNew)
            {
                GetProfileFeed();
            }
        }
    }

}
