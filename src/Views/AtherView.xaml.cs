/*
 * Page for writing a post addressed to one user. The constructor reads the nickname from the
 * shared Data.DataShare store, shows it in toUser, and builds an application bar whose single
 * button runs commit_Click. commit_Click rejects empty text and calls TwitterAdd, which prefixes
 * the text with "@nickname " and passes it to APIAgent with the stored access token. The start
 * callback raises the global loading indicator. The success and error callbacks lower it on the UI
 * thread, then either go back a page or show the error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Pelretix.Utils;
using Pelretix.API;

namespace Pelretix.Views
{
    public partial class AtherView : PhoneApplicationPage
    {
        private string name;

        private string uid;

        public AtherView()
        {
            InitializeComponent();
            InitApplicationBar();
            // 'as string' yields null when the key holds no string; toUser is then blank and the
            // post starts with "@ ".
            name = Data.DataShare.Read("NickName") as string;
            uid = Data.DataShare.Read("UserId") as string;
            toUser.Text = name;
        }

        /// <summary>
        /// 初始化底部应用栏
        /// </summary>
        private void InitApplicationBar()
        {
            ApplicationBar appBar = new ApplicationBar();
            ApplicationBar = appBar;
            appBar.Opacity = 0.8;
            appBar.IsVisible = true;
            appBar.BackgroundColor = new Color() { A = 255, R = 255, G = 102, B = 153 };

            ApplicationBarIconButton commit = new ApplicationBarIconButton(new Uri("/Resource/commit.png", UriKind.Relative));
            commit.Text = "确定";
            appBar.Buttons.Add(commit);
            commit.Click += new EventHandler(commit_Click);
        }

        /// <summary>
        /// 发送news
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void commit_Click(object sender, EventArgs e)
        {
            // Moving focus to the page takes it off the text box, which closes the on-screen
            // keyboard before any toast appears.
            this.Focus();
            // Whitespace-only input counts as empty because of Trim, and the same trimmed text is
            // what gets sent.
            if (string.IsNullOrEmpty(content.Text.Trim()))
            {
                ToastHelper.Show("内容不能为空哦~亲");
                return;
            }

            ToastHelper.Show("请稍等。。。");
            TwitterAdd();
        }
        private void TwitterAdd()
        {
            // For nickname "x" and typed text " hi ", the body sent is "@x hi". The three null
            // arguments are left unset.
            API.APIAgent.CreateInstance().TwitterAdd("@" + name + " " + content.Text.Trim(), null, null, null, Data.DataStore.Read<string>("AccessToken"), () =>
            {
                Services.GlobalLoading.Instance.IsLoading = true;
            }, TwitterAddReceived, (error) =>
            {
                Utils.UIDispatcher.BeginInvoke(() =>
                {
                    Services.GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show(error);
                });
            });
        }

        /// <summary>
        /// The reply text is not inspected: any reply reaching this callback counts as success, so
        /// the page closes with GoBack on the UI thread.
        /// </summary>
        private void TwitterAddReceived(string result)
        {
            Utils.UIDispatcher.BeginInvoke(() =>
            {
                Services.GlobalLoading.Instance.IsLoading = false;
                NavigationService.GoBack();
            });
        }
    }
}
