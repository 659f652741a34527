/*
 * Shows the user's own feed, requested with the "all" and "book" arguments, as a photo wall loaded
 * in pages. The first page is requested in the constructor, and each later page is requested when
 * the wall reports a scroll to the bottom and no request is pending. With no refresh button,
 * offset is only ever 0 for the first reply, which is the only reply that clears the wall.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Pelretix.Utils;
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;

namespace Pelretix.Views
{
    public partial class MyPelretixView : PhoneApplicationPage
    {
        /// <summary>
        /// Items requested past so far, grown by 20 for each non-empty page.
        /// </summary>
        private int offset;
        private bool isGetNew;

        public MyPelretixView()
        {
            InitializeComponent();
            GetProfileFeed();
        }

        private void GetProfileFeed()
        {
            APIAgent.CreateInstance().ProfileFeed(Data.DataStore.Read<string>("UserId"), null, offset, Data.DataStore.Read<string>("AccessToken"), "all", "book", () =>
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
            // Here the flag is cleared on the callback thread before parsing, so a
            // scroll-to-bottom event can start the next request as soon as this response arrives.
            isGetNew = false;
            var twitters = JsonUtil.Parse<TwitterList>(result);
            UIDispatcher.BeginInvoke(() =>
            {
                if (twitters != null && twitters.Data != null && twitters.Data.Length > 0)
                {
                    if (offset == 0)
                    {
                        photoWall.Clear();
                    }
                    photoWall.Add(twitters.Data.ToList());
                    offset += 20;
                }
                Services.GlobalLoading.Instance.IsLoading = false;
            });
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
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
