/*
 * Code-behind for a list of followed users. Each visit resets the view model's offset to 0 and
 * fetches from the start, and later pages load when the list scrolls to the bottom. Row buttons
 * toggle following, and tapping an avatar opens that user's profile, with all data work done by
 * the FollowingListViewModel in DataContext.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Pelretix.Extensions;
using Pelretix.ViewModel;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;

namespace Pelretix.Views
{
	public class FollowingListView : PhoneApplicationPage
	{
		internal Grid LayoutRoot;

		internal ListBox lbx;

		private bool _contentLoaded;

		public FollowingListView()
		{
			this.InitializeComponent();
			// This is skipped while isGetNew is set, so a fetch still in flight is not duplicated.
			this.lbx.RegisterScrollBottomHandler(delegate(object s, EventArgs e)
			{
				if (!FollowingListViewModel.isGetNew)
				{
					FollowingListViewModel.GetFollowFollowing();
				}
			});
		}

		private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
		{
			(sender as Image).Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.Relative));
		}

		private FollowingListViewModel FollowingListViewModel
		{
			get
			{
				return base.DataContext as FollowingListViewModel;
			}
		}

		private void FollowButton_Click(object sender, RoutedEventArgs e)
		{
			User user = (sender as FrameworkElement).DataContext as User;
			// A status of "1" calls FollowDelete; every other value calls FollowAdd.
			if (user.FollowStatus == "1")
			{
				FollowingListViewModel.FollowDelete(user.UserId);
				return;
			}
			FollowingListViewModel.FollowAdd(user.UserId);
		}

		private void Image_Tap(object sender, System.Windows.Input.GestureEventArgs e)
		{
			User user = (sender as Image).DataContext as User;
			DataShare.Write("NickName", user.NickName);
			base.NavigationService.Navigate(new Uri("/Views/HerView.xaml", UriKind.RelativeOrAbsolute));
		}

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			// The offset must be zeroed before fetching so that every navigation to the page,
			// including coming back to it, starts from the first page.
			FollowingListViewModel.offset = 0;
			FollowingListViewModel.GetFollowFollowing();
			base.OnNavigatedTo(e);
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!this._contentLoaded)
			{
				this._contentLoaded = true;
				Application.LoadComponent(this, new Uri("/Pelretix;component/Views/FollowingListView.xaml", UriKind.Relative));
				this.LayoutRoot = (Grid)base.FindName("LayoutRoot");
				this.lbx = (ListBox)base.FindName("lbx");
			}
		}
	}
}
