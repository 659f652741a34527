/*
 * Code-behind for a feedback page. An application bar button checks the text box, then sends its
 * trimmed, URL-encoded contents with the stored access token. On success the page goes back; on
 * failure it shows an error toast.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Pelretix.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Pelretix.API;
using Pelretix.Data;

namespace Pelretix.Views
{
	public class FeedBackView : PhoneApplicationPage
	{
		internal Grid LayoutRoot;

		internal PhoneTextBox text;

		private bool _contentLoaded;

		public FeedBackView()
		{
			this.InitializeComponent();
			this.InitApplicationBar();
		}

		private void InitApplicationBar()
		{
			ApplicationBar applicationBar = new ApplicationBar();
			base.ApplicationBar = applicationBar;
			applicationBar.BackgroundColor = new Color
			{
				A = 255,
				R = 255,
				G = 102,
				B = 153
			};
			applicationBar.IsVisible = true;
			applicationBar.Opacity = 0.8;
			ApplicationBarIconButton buttonOk = new ApplicationBarIconButton();
			buttonOk.IconUri = new Uri("/Resource/commit.png", UriKind.Relative);
			buttonOk.Text = "确定";
			buttonOk.Click += delegate(object sender, EventArgs e)
			{
				// Text made only of whitespace counts as empty, so nothing is sent and the page
				// stays open.
				if (string.IsNullOrEmpty(this.text.Text.Trim()))
				{
					ToastHelper.Show("内容不能为空");
					return;
				}
				ToastHelper.Show("请稍等。。。");
				this.SendActivityOpinion();
			};
			applicationBar.Buttons.Add(buttonOk);
		}

		private void SendActivityOpinion()
		{
			// The first callback is empty. The success and error callbacks marshal their toast and
			// navigation through the page Dispatcher, since they may not run on the UI thread.
			APIAgent.CreateInstance().ActivityOpinion(HttpUtility.UrlEncode(this.text.Text.Trim()), DataStore.Read<string>("AccessToken"), delegate
			{
			}, delegate(string result)
			{
				base.Dispatcher.BeginInvoke(delegate
				{
					ToastHelper.Show("感谢宝贵的建议！");
					// CanGoBack covers the case where this page is first in the back stack, where
					// GoBack would throw.
					if (base.NavigationService.CanGoBack)
					{
						base.NavigationService.GoBack();
					}
				});
			}, delegate(string error)
			{
				base.Dispatcher.BeginInvoke(delegate
				{
					ToastHelper.Show("提交失败，请查看网络是否正常");
				});
			});
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!this._contentLoaded)
			{
				this._contentLoaded = true;
				Application.LoadComponent(this, new Uri("/Pelretix;component/Views/FeedBackView.xaml", UriKind.Relative));
				this.LayoutRoot = (Grid)base.FindName("LayoutRoot");
				this.text = (PhoneTextBox)base.FindName("text");
			}
		}
	}
}
