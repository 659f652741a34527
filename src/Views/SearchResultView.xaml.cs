/*
 * Shows search results as a photo wall for a keyword passed in through DataShare, loading them
 * page by page from APIAgent.SearchTwitter. The constructor starts the first request at offset 0.
 * Each later request starts when the wall scrolls to its bottom and no search is in flight.
 * Parsing happens in the result callback, while changes to photoWall and the loading indicator are
 * posted to the UI dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Pelretix.Extensions;
using Pelretix.API;
using Pelretix.Model;
using Pelretix.Data;
using Pelretix.Services;
using Pelretix.Utils;
using Pelretix.UserControls;

namespace Pelretix.Views
{
    public partial class SearchResultView : PhoneApplicationPage
    {
        /// <summary>
        /// This is the paging position sent with each request. It advances by 20 only when a page
        /// has items, so after an empty page the next scroll asks for the same offset again.
        /// </summary>
        private int offset;
        private string keyword;
        /// <summary>
        /// This is set in the request's start callback and cleared on result or error;
        /// scroll-to-bottom only searches while it is false.
        /// </summary>
        private bool isSearching;

        public SearchResultView()
        {
            InitializeComponent();
            keyword = DataShare.Read("Keyword") as string;
            title.Text = keyword;
            SearchTwitter();
        }

        private void SearchTwitter()
        {
            APIAgent.CreateInstance().SearchTwitter(keyword, offset, DataStore.Read<string>("AccessToken"),
                () =>
                {
                    isSearching = true;
                    GlobalLoading.Instance.IsLoading = true;
                },
                SearchTwitterReceived,
                error =>
                {
                    isSearching = false;
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                }
            );
        }

        private void SearchTwitterReceived(string result)
        {
            isSearching = false;
            var twitterList = JsonUtil.Parse<TwitterList>(result);
            UIDispatcher.BeginInvoke(() =>
            {
                // A null parse result or an empty Data array adds nothing and leaves offset
                // unchanged, but the loading indicator is still turned off.
                if (twitterList != null && twitterList.Data != null && twitterList.Data.Length > 0)
                {
                    // Offset 0 means the first page, so the wall is cleared before the new items
                    // are added.
                    if (offset == 0)
                    {
                        photoWall.Clear();
                    }
                    photoWall.Add(twitterList.Data.ToList());
                    offset += 20;
                }
                GlobalLoading.Instance.IsLoading = false;
            });
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps a single subscription if Loaded fires
            // again, for example after navigating back.
            photoWall.ScrollToBottom -= PhotoWall_ScrollToBottom;
            photoWall.ScrollToBottom += PhotoWall_ScrollToBottom;
        }

        private void PhotoWall_ScrollToBottom(object sender, EventArgs e)
        {
            if (!isSearching)
            {
                SearchTwitter();
            }
        }
    }
}
