/*
 * Code-behind for a paged list of users: more entries load when the list scrolls to the bottom,
 * each row's button toggles following, and tapping an avatar opens that user's profile. All list
 * data and follow calls go through the FansViewModel held in DataContext.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Pelretix.ViewModel;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;
using Pelretix.Extensions;

namespace Pelretix.Views
{
	public class FansView : PhoneApplicationPage
	{
		internal Grid LayoutRoot;

		internal TextBlock tbxTitle;

		internal ListBox lbx;

		private bool _contentLoaded;

		public FansView()
		{
			this.InitializeComponent();
			// The isGetNew check stops a scroll to the bottom from starting a second fetch while
			// one is still running.
			this.lbx.RegisterScrollBottomHandler(delegate(object s, EventArgs e)
			{
				if (!FansViewModel.isGetNew)
				{
					FansViewModel.GetFollowFollowers();
				}
			});
		}

		private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
		{
			(sender as Image).Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.Relative));
		}

		private FansViewModel FansViewModel
		{
			get
			{
				return base.DataContext as FansViewModel;
			}
		}

		private void FollowButton_Click(object sender, RoutedEventArgs e)
		{
			User user = (sender as FrameworkElement).DataContext as User;
			// A status of "1" leads to unfollowing; any other value, null included, leads to
			// following.
			if (user.FollowStatus == "1")
			{
				FansViewModel.FollowDelete(user.UserId);
				return;
			}
			FansViewModel.FollowAdd(user.UserId);
		}

		private void Image_Tap(object sender, System.Windows.Input.GestureEventArgs e)
		{
			User user = (sender as Image).DataContext as User;
			// HerView's constructor reads this "NickName" entry to decide whose profile to load.
			DataShare.Write("NickName", user.NickName);
			base.NavigationService.Navigate(new Uri("/Views/HerView.xaml", UriKind.RelativeOrAbsolute));
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!this._contentLoaded)
			{
				this._contentLoaded = true;
				Application.LoadComponent(this, new Uri("/Pelretix;component/Views/FansView.xaml", UriKind.Relative));
				this.LayoutRoot = (Grid)base.FindName("LayoutRoot");
				this.tbxTitle = (TextBlock)base.FindName("tbxTitle");
				this.lbx = (ListBox)base.FindName("lbx");
			}
		}
	}
}
