/*
 * Page listing posts that mention the signed-in user, loaded one page at a time. The constructor
 * requests the first page and registers a handler that requests the next one when the scroller
 * reaches its bottom. The page counter and the isGetNew flag are shared by the request and its
 * callbacks. isGetNew blocks a second request while one is running, and page advances only after a
 * non-empty page has been appended to atmeControl.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Pelretix.Model;
using Pelretix.Utils;
using Pelretix.API;
using Pelretix.Extensions;

namespace Pelretix.Views
{
    public partial class AtmeView : PhoneApplicationPage
    {
        /// <summary>
        /// Page index for the next request, starting at 0. An empty reply leaves it unchanged, so
        /// the next scroll asks for the same page again.
        /// </summary>
        private int page;

        private bool isGetNew;

        public AtmeView()
        {
            InitializeComponent();
            TwitterAtme();
            this.scroller.RegisterScrollBottomHandler((s, e) =>
            {
                if (!isGetNew)
                {
                    TwitterAtme();
                }
            });
        }

        /// <summary>
        /// twitter/atme
        /// </summary>
        private void TwitterAtme()
        {
            API.APIAgent.CreateInstance().TwitterAtme(page, Data.DataStore.Read<string>("AccessToken"), () =>
            {
                // Set in the start callback so that scroll events during the request are ignored;
                // the success and error callbacks clear it.
                isGetNew = true;
                Services.GlobalLoading.Instance.IsLoading = true;
            }, TwitterAtmeReceived, error =>
            {
                isGetNew = false;
                Utils.UIDispatcher.BeginInvoke(() =>
                {
                    Services.GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show(error);
                });
            });
        }

        /// <summary>
        /// twitter/atme
        /// </summary>
        /// <param name="result"></param>
        private void TwitterAtmeReceived(string result)
        {
            isGetNew = false;
            TwitterList twitterList = JsonUtil.Parse<TwitterList>(result);
            Utils.UIDispatcher.BeginInvoke(() =>
            {
                Services.GlobalLoading.Instance.IsLoading = false;
                if (twitterList != null && twitterList.Data != null && twitterList.Data.Length > 0)
                {
                    foreach (Twitter twitter in twitterList.Data)
                    {
                        atmeControl.AddItem(twitter);
                    }
                    page++;
                }
            });
        }
    }
}
