/*
 * Shows another user's profile, chosen by the "NickName" entry in DataShare, as a pivot with a
 * stats header and follow toggle, a wall of her items and a wall of items she liked. The
 * constructor starts three independent requests, and each result is parsed and then applied on the
 * UI thread through UIDispatcher. Each wall pages in steps of 20 with its own offset and busy
 * flag, and an application bar button reloads the current pivot item from offset 0. Tapping the
 * stat canvases either toggles following or opens a related list page.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;
using Pelretix.API;
using Pelretix.Services;
using Pelretix.UserControls;
using GalaSoft.MvvmLight.Messaging;

namespace Pelretix.Views
{
	public class HerView : PhoneApplicationPage
	{
		private string nickName;

		/// <summary>
		/// These are the last parsed stats; the field stays null until the first response arrives,
		/// and Canvas_Tap ignores taps until then.
		/// </summary>
		private ProfileStats profileStats;

		/// <summary>
		/// Offset of the next items page to request; it grows by 20 per non-empty page and is reset
		/// to 0 on refresh.
		/// </summary>
		private int mlsOffSet;

		private int likeOffSet;

		/// <summary>
		/// Set while an items request is in flight so that scroll-to-bottom does not start another
		/// one; it is cleared on success or on error.
		/// </summary>
		private bool her_mls_getnew;

		private bool her_like_getnew;

		internal Grid LayoutRoot;

		internal Pivot herPivot;

		internal HubTile hubTile;

		internal Canvas attention;

		internal TextBlock tbxAttention;

		internal Canvas fans;

		internal TextBlock fansCount;

		internal Canvas following;

		internal TextBlock followingCount;

		internal Canvas heart;

		internal TextBlock heartCount;

		internal Canvas at;

		internal PhotoWall mlsWall;

		internal PhotoWall likeWall;

		private bool _contentLoaded;

		public HerView()
		{
			this.InitializeComponent();
			// This is the nickname written by the page that navigated here, and it serves as both
			// the pivot title and an argument to every request.
			this.nickName = DataShare.Read("NickName") as string;
			this.herPivot.Title = this.nickName;
			this.GetProfileStats();
			this.GetHerMLSData();
			this.GetHerLikeData();
		}

		private void GetProfileStats()
		{
			APIAgent.CreateInstance().ProfileStats(null, this.nickName, DataStore.Read<string>("AccessToken"), delegate
			{
				GlobalLoading.Instance.IsLoading = true;
			}, this.ProfileStatsReceived, delegate(string error)
			{
				UIDispatcher.BeginInvoke(delegate
				{
					GlobalLoading.Instance.IsLoading = false;
					ToastHelper.Show(error);
				});
			});
		}

		private void ProfileStatsReceived(string result)
		{
			// Parsing runs on the callback's thread and only the control updates are dispatched. A
			// null parse result changes nothing except hiding the loading indicator.
			this.profileStats = JsonUtil.Parse<ProfileStats>(result);
			UIDispatcher.BeginInvoke(delegate
			{
				GlobalLoading.Instance.IsLoading = false;
				if (this.profileStats != null)
				{
					// Followed is a string: only "true" or "false" change the button text, and any
					// other value keeps the text the button already has.
					if (this.profileStats.Followed == "true")
					{
						this.tbxAttention.Text = "取消关注";
					}
					else if (this.profileStats.Followed == "false")
					{
						this.tbxAttention.Text = "关注她";
					}
					if (this.profileStats.Profile != null)
					{
						this.hubTile.Title = this.profileStats.Profile.Nickname;
						this.hubTile.Source = new BitmapImage(new Uri(this.profileStats.Profile.AvatarA, UriKind.Absolute));
						this.hubTile.Message = this.profileStats.Profile.AboutMe;
					}
					if (this.profileStats.Stats != null)
					{
						this.followingCount.Text = this.profileStats.Stats.FollowingNum;
						this.fansCount.Text = this.profileStats.Stats.FollowerNum;
						this.heartCount.Text = this.profileStats.Stats.HeartNum;
					}
				}
			});
		}

		private void GetHerMLSData()
		{
			APIAgent.CreateInstance().ProfileFeed(null, this.nickName, this.mlsOffSet, DataStore.Read<string>("AccessToken"), "all", "book", delegate
			{
				this.her_mls_getnew = true;
				GlobalLoading.Instance.IsLoading = true;
			}, this.HerMLSReceived, delegate(string error)
			{
				this.her_mls_getnew = false;
				UIDispatcher.BeginInvoke(delegate
				{
					GlobalLoading.Instance.IsLoading = false;
					ToastHelper.Show(error);
				});
			});
		}

		private void HerMLSReceived(string result)
		{
			this.her_mls_getnew = false;
			TwitterList twitters = JsonUtil.Parse<TwitterList>(result);
			UIDispatcher.BeginInvoke(delegate
			{
				// Example: a first response of 20 items finds mlsOffSet at 0, so the wall is
				// cleared, the items are added and the offset becomes 20; the next scroll then
				// requests offset 20. An empty or unparsable response leaves the offset unchanged,
				// so the next scroll repeats the same request.
				if (twitters != null && twitters.Data != null && twitters.Data.Length > 0)
				{
					if (this.mlsOffSet == 0)
					{
						this.mlsWall.Clear();
					}
					this.mlsWall.Add(twitters.Data.ToList<Twitter>());
					this.mlsOffSet += 20;
				}
				GlobalLoading.Instance.IsLoading = false;
			});
		}

		private void GetHerLikeData()
		{
			// Uses the same paging as GetHerMLSData, but with "like" and a null last filter, and
			// with its own offset and busy flag so the two walls page independently.
			APIAgent.CreateInstance().ProfileFeed(null, this.nickName, this.likeOffSet, DataStore.Read<string>("AccessToken"), "like", null, delegate
			{
				this.her_like_getnew = true;
				GlobalLoading.Instance.IsLoading = true;
			}, this.HerLikeReceived, delegate(string error)
			{
				this.her_like_getnew = false;
				UIDispatcher.BeginInvoke(delegate
				{
					GlobalLoading.Instance.IsLoading = false;
					ToastHelper.Show(error);
				});
			});
		}

		private void HerLikeReceived(string result)
		{
			this.her_like_getnew = false;
			TwitterList twitters = JsonUtil.Parse<TwitterList>(result);
			UIDispatcher.BeginInvoke(delegate
			{
				if (twitters != null && twitters.Data != null && twitters.Data.Length > 0)
				{
					if (this.likeOffSet == 0)
					{
						this.likeWall.Clear();
					}
					this.likeWall.Add(twitters.Data.ToList<Twitter>());
					this.likeOffSet += 20;
				}
				GlobalLoading.Instance.IsLoading = false;
			});
		}

		private void ApplicationBarIconButton_Click(object sender, EventArgs e)
		{
			// Index 0 reloads the stats, 1 restarts the items wall and 2 restarts the liked wall.
			// Resetting an offset to 0 makes the next response clear that wall before adding; any
			// other index does nothing.
			int selectedIndex = this.herPivot.SelectedIndex;
			if (selectedIndex != 0)
			{
				if (selectedIndex != 1)
				{
					if (selectedIndex == 2)
					{
						this.likeOffSet = 0;
						this.GetHerLikeData();
					}
				}
				else
				{
					this.mlsOffSet = 0;
					this.GetHerMLSData();
				}
			}
			else
			{
				this.GetProfileStats();
			}
		}

		private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
		{
			// Removing the handler before adding it keeps a single subscription per wall even when
			// Loaded fires again, so one scroll does not start duplicate loads.
			this.mlsWall.ScrollToBottom -= new EventHandler(this.MLSWall_ScrollToBottom);
			this.mlsWall.ScrollToBottom += new EventHandler(this.MLSWall_ScrollToBottom);
			this.likeWall.ScrollToBottom -= new EventHandler(this.LikeWall_ScrollToBottom);
			this.likeWall.ScrollToBottom += new EventHandler(this.LikeWall_ScrollToBottom);
		}

		private void MLSWall_ScrollToBottom(object sender, EventArgs e)
		{
			if (!this.her_mls_getnew)
			{
				this.GetHerMLSData();
			}
		}

		private void LikeWall_ScrollToBottom(object sender, EventArgs e)
		{
			if (!this.her_like_getnew)
			{
				this.GetHerLikeData();
			}
		}

		private void Canvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
		{
			// Taps before the stats load, or when the response had no profile, are ignored because
			// the branches below read the profile's UserId or nickname.
			if (this.profileStats != null && this.profileStats.Profile != null)
			{
				Canvas canvas = sender as Canvas;
				string name;
				if ((name = canvas.Name) != null)
				{
					if (!(name == "attention"))
					{
						if (!(name == "fans"))
						{
							if (!(name == "following"))
							{
								if (!(name == "heart"))
								{
									if (name == "at")
									{
										DataShare.Write("UserId", this.profileStats.Profile.UserId);
										DataShare.Write("NickName", this.profileStats.Profile.Nickname);
										base.NavigationService.Navigate(new Uri("/Views/AtherView.xaml", UriKind.RelativeOrAbsolute));
									}
								}
							}
							else
							{
								DataShare.Write("UserId", this.profileStats.Profile.UserId);
								base.NavigationService.Navigate(new Uri("/Views/FollowingListView.xaml", UriKind.RelativeOrAbsolute));
							}
						}
						else
						{
							DataShare.Write("UserId", this.profileStats.Profile.UserId);
							base.NavigationService.Navigate(new Uri("/Views/FansView.xaml", UriKind.RelativeOrAbsolute));
						}
					}
					else
					{
						// Following requires a signed-in user: if the stored UserId in DataStore
						// is empty, the tap opens the login page instead.
						if (string.IsNullOrEmpty(DataStore.Read<string>("UserId")))
						{
							base.NavigationService.Navigate(new Uri("/Views/LoginView.xaml", UriKind.RelativeOrAbsolute));
							return;
						}
						// The current Followed value picks the call. FollowAdd and FollowDelete
						// flip that value on success, so the next tap does the opposite.
						if (this.profileStats.Followed == "true")
						{
							this.FollowDelete(this.profileStats.Profile.UserId);
						}
						else if (this.profileStats.Followed == "false")
						{
							this.FollowAdd(this.profileStats.Profile.UserId);
						}
					}
				}
			}
		}

		private void FollowAdd(string userId)
		{
			APIAgent.CreateInstance().FollowAdd(userId, DataStore.Read<string>("AccessToken"), delegate
			{
			}, delegate(string result)
			{
				UIDispatcher.BeginInvoke(delegate
				{
					ToastHelper.Show("关注成功");
					this.tbxAttention.Text = "取消关注";
					this.profileStats.Followed = "true";
					// MVVM Light's Messenger delivers this "refreshTwitterHomeFeed" string only to
					// registered recipients of type MainView.
					Messenger.Default.Send<string, MainView>("refreshTwitterHomeFeed");
				});
			}, delegate(string error)
			{
				UIDispatcher.BeginInvoke(delegate
				{
					ToastHelper.Show(error);
				});
			});
		}

		private void FollowDelete(string userId)
		{
			APIAgent.CreateInstance().FollowDelete(userId, DataStore.Read<string>("AccessToken"), delegate
			{
			}, delegate(string result)
			{
				UIDispatcher.BeginInvoke(delegate
				{
					ToastHelper.Show("取消关注成功");
					this.tbxAttention.Text = "关注她";
					this.profileStats.Followed = "false";
					Messenger.Default.Send<string, MainView>("refreshTwitterHomeFeed");
				});
			}, delegate(string error)
			{
				UIDispatcher.BeginInvoke(delegate
				{
					ToastHelper.Show(error);
				});
			});
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!this._contentLoaded)
			{
				this._contentLoaded = true;
				Application.LoadComponent(this, new Uri("/Pelretix;component/Views/HerView.xaml", UriKind.Relative));
				this.LayoutRoot = (Grid)base.FindName("LayoutRoot");
				this.herPivot = (Pivot)base.FindName("herPivot");
				this.hubTile = (HubTile)base.FindName("hubTile");
				this.attention = (Canvas)base.FindName("attention");
				this.tbxAttention = (TextBlock)base.FindName("tbxAttention");
				this.fans = (Canvas)base.FindName("fans");
				this.fansCount = (TextBlock)base.FindName("fansCount");
				this.following = (Canvas)base.FindName("following");
				this.followingCount = (TextBlock)base.FindName("followingCount");
				this.heart = (Canvas)base.FindName("heart");
				this.heartCount = (TextBlock)base.FindName("heartCount");
				this.at = (Canvas)base.FindName("at");
				this.mlsWall = (PhotoWall)base.FindName("mlsWall");
				this.likeWall = (PhotoWall)base.FindName("likeWall");
			}
		}
	}
}
