/*
 * Shows a photo wall for one category, set up from a URL stored in DataShare under "Url". That
 * URL's "json_params" query value is URL-decoded and parsed into the title and request parameters.
 * Two modes share the wall and one busy flag: a navigation-poster mode, picked when the URL
 * contains a fixed marker, pages by item offset through the API agent, and the other mode pages by
 * page number through a direct GET request. Scrolling to the bottom loads the next chunk for the
 * active mode, and the refresh button restarts that mode from the beginning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Pelretix.Data;
using Pelretix.API;
using Pelretix.Model;
using Pelretix.Utils;
using Pelretix.Services;
using Pelretix.UserControls;

namespace Pelretix.Views
{
	public class ItemCategoryView : PhoneApplicationPage
	{
		/// <summary>
		/// Zero-based page number for the list mode; it grows by 1 per non-empty page.
		/// </summary>
		private int page;

		private bool isNetWorking;

		/// <summary>
		/// Item offset for the poster mode; it grows by 20 per non-empty page.
		/// </summary>
		private int offset;

		private UrlParams param;

		private bool isNavigationPoster;

		private string nid = string.Empty;

		internal Grid LayoutRoot;

		internal TextBlock title;

		internal PhotoWall photoWall;

		private bool _contentLoaded;

		public ItemCategoryView()
		{
			this.InitializeComponent();
			this.InitApplicationBar();
			string url = DataShare.Read("Url") as string;
			string urlParamValue = StringUtil.GetUrlParamValue(url, "json_params");
			this.param = JsonUtil.Parse<UrlParams>(HttpUtility.UrlDecode(urlParamValue));
			this.title.Text = this.param.Title;
			// The mode is fixed here for the page's lifetime, and every later load and refresh
			// checks isNavigationPoster.
			if (url.Contains("navigation_poster.pelretix"))
			{
				this.isNavigationPoster = true;
				this.nid = this.param.Nid;
				this.NavigationPoster();
				return;
			}
			this.isNavigationPoster = false;
			this.TwitterList();
		}

		private void TwitterList()
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("access_token", DataStore.Read<string>("AccessToken"));
			parameters.Add("attr_id", this.param.Params.AttrId);
			parameters.Add("type", this.param.Params.Type);
			parameters.Add("page", this.page.ToString());
			// The page size is fixed at 20, the same step the poster mode adds to its offset.
			parameters.Add("limit", "20");
			// The endpoint path is the base address plus the Method from the parsed parameters, so
			// this page can serve different list calls.
			WebRequestHelper.DoGetRequest("https://mobapi.pelretix.com/2.0/" + this.param.Method, parameters, delegate
			{
				this.isNetWorking = true;
				GlobalLoading.Instance.IsLoading = true;
			}, this.TwitterListReceived, delegate(string error)
			{
				this.isNetWorking = false;
				UIDispatcher.BeginInvoke(delegate
				{
					GlobalLoading.Instance.IsLoading = false;
					ToastHelper.Show(error);
				});
			});
		}

		private void TwitterListReceived(string result)
		{
			this.isNetWorking = false;
			TwitterList twitterList = JsonUtil.Parse<TwitterList>(result);
			UIDispatcher.BeginInvoke(delegate
			{
				if (twitterList != null && twitterList.Data != null && twitterList.Data.Length > 0)
				{
					// Example: if page 0 returns items, the wall is cleared and filled and page
					// becomes 1, so the next scroll requests page 1 with a limit of 20. An empty
					// response leaves page unchanged.
					if (this.page == 0)
					{
						this.photoWall.Clear();
					}
					this.photoWall.Add(twitterList.Data.ToList<Twitter>());
					this.page++;
				}
				GlobalLoading.Instance.IsLoading = false;
			});
		}

		private void InitApplicationBar()
		{
			ApplicationBar applicationBar = new ApplicationBar();
			base.ApplicationBar = applicationBar;
			applicationBar.Opacity = 0.8;
			applicationBar.IsVisible = true;
			applicationBar.BackgroundColor = new Color
			{
				A = 255,
				R = 255,
				G = 102,
				B = 153
			};
			ApplicationBarIconButton buttonRefresh = new ApplicationBarIconButton(new Uri("/Resource/appbar.refresh.rest.png", UriKind.Relative));
			buttonRefresh.Text = "刷新";
			ApplicationBarIconButton buttonSearch = new ApplicationBarIconButton(new Uri("/Resource/appbar.feature.search.rest.png", UriKind.Relative));
			buttonSearch.Text = "搜索";
			applicationBar.Buttons.Add(buttonRefresh);
			applicationBar.Buttons.Add(buttonSearch);
			buttonRefresh.Click += delegate(object sender, EventArgs e)
			{
				// Refresh zeros only the active mode's counter, so that mode's next response
				// clears the wall before adding.
				if (this.isNavigationPoster)
				{
					this.offset = 0;
					this.NavigationPoster();
					return;
				}
				this.page = 0;
				this.TwitterList();
			};
			buttonSearch.Click += delegate(object sender, EventArgs e)
			{
				base.NavigationService.Navigate(new Uri("/Views/SearchView.xaml", UriKind.Relative));
			};
		}

		private void NavigationPoster()
		{
			APIAgent.CreateInstance().NavigationPoster(this.nid, this.offset, DataStore.Read<string>("AccessToken"), delegate
			{
				this.isNetWorking = true;
				GlobalLoading.Instance.IsLoading = true;
			}, this.NavigationPosterReceived, delegate(string error)
			{
				this.isNetWorking = false;
				UIDispatcher.BeginInvoke(delegate
				{
					GlobalLoading.Instance.IsLoading = false;
					ToastHelper.Show(error);
				});
			});
		}

		private void NavigationPosterReceived(string result)
		{
			this.isNetWorking = false;
			TwitterList twitterList = JsonUtil.Parse<TwitterList>(result);
			UIDispatcher.BeginInvoke(delegate
			{
				if (twitterList != null && twitterList.Data != null && twitterList.Data.Length > 0)
				{
					// Same scheme with an item offset: at 0 the wall is cleared, and each
					// non-empty response adds 20 to the offset.
					if (this.offset == 0)
					{
						this.photoWall.Clear();
					}
					this.photoWall.Add(twitterList.Data.ToList<Twitter>());
					this.offset += 20;
				}
				GlobalLoading.Instance.IsLoading = false;
			});
		}

		private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
		{
			this.photoWall.ScrollToBottom += new EventHandler(this.PhotoWall_ScrollToBottom);
		}

		private void PhotoWall_ScrollToBottom(object sender, EventArgs e)
		{
			// isNetWorking is shared by both modes and blocks a second request until the current
			// one succeeds or fails.
			if (!this.isNetWorking)
			{
				if (this.isNavigationPoster)
				{
					this.NavigationPoster();
					return;
				}
				this.TwitterList();
			}
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!this._contentLoaded)
			{
				this._contentLoaded = true;
				Application.LoadComponent(this, new Uri("/Pelretix;component/Views/ItemCategoryView.xaml", UriKind.Relative));
				this.LayoutRoot = (Grid)base.FindName("LayoutRoot");
				this.title = (TextBlock)base.FindName("title");
				this.photoWall = (PhotoWall)base.FindName("photoWall");
			}
		}
	}
}
