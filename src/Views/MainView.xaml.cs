/*
 * Drives the main pivot page. On construction it either runs an OAuth handshake that keeps
 * retrying (authorize code, then token), or, when an access token is already stored, loads the
 * popular and latest feeds and the categories, plus the home feed and profile stats when a user is
 * logged in. Each feed pages by an offset that grows by 20 per non-empty response; an offset of
 * zero makes the next result replace the list instead of appending to it. A per-feed flag, set in
 * the API start callback and cleared on result or error, stops scroll-to-bottom from starting
 * overlapping requests. Background polling sets "has new" flags that the pivot selection handler
 * turns into a banner and toast, and the application bar is rebuilt for each pivot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Pelretix.API;
using Pelretix.Model;
using Pelretix.Data;
using Pelretix.Utils;
using Pelretix.Services;
using Pelretix.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace Pelretix.Views
{
    public partial class MainView : PhoneApplicationPage
    {
        #region Initialize
        /// <summary>
        /// Created once in InitApplicationBar and kept as fields, so MainPivot_SelectionChanged can
        /// re-add the same instances, with their Click handlers already attached, each time the
        /// pivot changes.
        /// </summary>
        private ApplicationBarIconButton refreshIconBtn,
                                         searchIconBtn,
                                         newShareIconBtn;
        private ApplicationBarMenuItem feedBackMenuItem,
                                       aboutMenuItem,
                                       settingMenuItem;
        /// <summary>
        /// Set to the id of the last item of each non-empty home-feed page, and reset to empty
        /// together with attentionTwitterOffset whenever the home feed is reloaded from the start.
        /// </summary>
        private string attentionFeedUntilId = string.Empty;
        /// <summary>
        /// Number of items already requested per feed. Each non-empty response adds 20, so after
        /// two popular pages the next request starts at 40. A value of 0 marks the next response as
        /// a fresh first page, which clears the wall before adding.
        /// </summary>
        private int popularTwitterOffset = 0,
                    latestTwitterOffset = 0,
                    attentionTwitterOffset = 0;
        /// <summary>
        /// Code returned by the authorize step; OauthAccessToken exchanges it for a token.
        /// </summary>
        private string accessCode = string.Empty;
        /// <summary>
        /// Id of the top item of the most recent first popular page. Popular polling sends it to
        /// ask whether newer items exist, and does nothing while it is empty.
        /// </summary>
        private string firstTwitterId = string.Empty;
        /// <summary>
        /// Bound as the page's DataContext; its NavigationRoot is what Init, the token handler and
        /// the category refresh call to load categories.
        /// </summary>
        private MainViewModel MainViewModel = new MainViewModel();
        public MainView()
        {
            // InitializeComponent must run before Init, because the callbacks that Init starts
            // write to XAML controls such as popularWall and latestWall.
            InitializeComponent();
            InitApplicationBar();
            DataContext = MainViewModel;
            Init();
            // Other pages signal through the default Messenger: "refreshProfileStats" reloads the
            // profile, and "refreshTwitterHomeFeed" resets home-feed paging so the next response
            // replaces the attention wall instead of appending to it.
            Messenger.Default.Register<string>(this, (m) =>
            {
                if (m.Equals("refreshProfileStats"))
                {
                    ProfileStats();
                }
                else if (m.Equals("refreshTwitterHomeFeed"))
                {
                    attentionFeedUntilId = string.Empty;
                    attentionTwitterOffset = 0;
                    TwitterHomeFeed();
                }
            });
        }

        /// <summary>
        /// Switches the attention and "me" tabs between their content and the login-prompt grids,
        /// based on whether a user id is stored.
        /// </summary>
        private void CheckIsUserLogin()
        {
            if (IsUserLogin())
            {
                attentionWall.Visibility = Visibility.Visible;
                noLoginAttentionGrid.Visibility = Visibility.Collapsed;

                userViewControl.Visibility = Visibility.Visible;
                noLoginMeGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                attentionWall.Visibility = Visibility.Collapsed;
                noLoginAttentionGrid.Visibility = Visibility.Visible;

                userViewControl.Visibility = Visibility.Collapsed;
                noLoginMeGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// isGetNew* flags mark a request in flight for each feed. The *HasNew flags are consumed
        /// by MainPivot_SelectionChanged. The *Polling flags keep a second polling loop from
        /// starting each time a refresh sets the offset back to 0.
        /// </summary>
        private bool isGetNewPopular = false, isGetNewLatest = false, isGetNewAttention = false;
        private bool isPopularHasNew = false, isLatestHasNew = false;
        private bool isPopularHasNewPolling = false, isLatestHasNewPolling = false;
        /// <summary>
        /// Hooks up infinite scrolling for the three walls and refreshes the login-dependent
        /// visibility. Removing every back entry leaves this page at the bottom of the stack, so
        /// the back key here leaves the app after the OnBackKeyPress confirmation.
        /// </summary>
        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            popularWall.ScrollToBottom += PopularWall_ScrollToBottom;
            latestWall.ScrollToBottom += LatestWall_ScrollToBottom;
            attentionWall.ScrollToBottom += AttentionWall_ScrollToBottom;
            CheckIsUserLogin();
            while (NavigationService.CanGoBack)
            {
                NavigationService.RemoveBackEntry();
            }
        }
        /// <summary>
        /// Reaching the bottom requests the next page at the current offset, unless a popular
        /// request is still in flight.
        /// </summary>
        private void PopularWall_ScrollToBottom(object sender, EventArgs e)
        {
            if (!isGetNewPopular)
            {
                TwitterPopular();
            }
        }

        private void LatestWall_ScrollToBottom(object sender, EventArgs e)
        {
            if (!isGetNewLatest)
            {
                TwitterLatest();
            }
        }

        private void AttentionWall_ScrollToBottom(object sender, EventArgs e)
        {
            if (!isGetNewAttention)
            {
                TwitterHomeFeed();
            }
        }

        /// <summary>
        /// Makes no server check: every 300000 ms (five minutes) it sets isLatestHasNew and queues
        /// itself again. The latest tab therefore shows the update notice on the next selection
        /// after each interval.
        /// </summary>
        private void TwitterLatestHasNew()
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                Thread.Sleep(300000);
                isLatestHasNew = true;
                TwitterLatestHasNew();
            });
        }

        /// <summary>
        /// Waits five minutes, then asks the server whether items newer than firstTwitterId exist.
        /// Both the result handler and the error callback call this method again, so the check
        /// repeats. If firstTwitterId is empty at wake-up, nothing is queued and the loop ends.
        /// </summary>
        private void TwitterPopularHasNew()
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                Thread.Sleep(300000);
                if (!string.IsNullOrEmpty(firstTwitterId))
                {
                    APIAgent.CreateInstance().TwitterPopularHasNew(firstTwitterId, DataStore.Read<string>("AccessToken"), () => { }, TwitterPopularHasNewReceived, (error) => { TwitterPopularHasNew(); });
                }
            });
        }
        /// <summary>
        /// Only a HasNew value of exactly "1" sets the flag. Any other value, or a response that
        /// fails to parse, clears it. The next five-minute check is then scheduled.
        /// </summary>
        private void TwitterPopularHasNewReceived(string result)
        {
            HasNewResponse hasNewResponse = JsonUtil.Parse<HasNewResponse>(result);
            if (hasNewResponse != null && hasNewResponse.HasNew == "1")
            {
                isPopularHasNew = true;
            }
            else
            {
                isPopularHasNew = false;
            }
            TwitterPopularHasNew();
        }

        /// <summary>
        /// Requests one popular page at popularTwitterOffset. The start callback marks the request
        /// in flight and shows the global spinner. UI changes go through UIDispatcher because these
        /// callbacks are not assumed to run on the UI thread.
        /// </summary>
        private void TwitterPopular()
        {
            APIAgent.CreateInstance().TwitterPopular(popularTwitterOffset, DataStore.Read<string>("AccessToken"), () =>
            {
                isGetNewPopular = true;
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = true;
                });
            }, TwitterPopularReceived, (error) =>
            {
                isGetNewPopular = false;
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show(error);
                });
            });
        }
        /// <summary>
        /// The in-flight flag is cleared before parsing, so a later scroll can retry even if this
        /// response is empty. Empty or null data leaves the offset unchanged, so the retry uses the
        /// same offset. Example: offset 0 with 20 items clears the wall, records the first id,
        /// starts polling once, adds the items and moves the offset to 20.
        /// </summary>
        private void TwitterPopularReceived(string result)
        {
            isGetNewPopular = false;
            TwitterList twitterList = JsonUtil.Parse<TwitterList>(result);
            UIDispatcher.BeginInvoke(() =>
            {
                if (twitterList != null && twitterList.Data != null && twitterList.Data.Length > 0)
                {
                    if (popularTwitterOffset == 0)
                    {
                        popularWall.Clear();
                        // Refreshed on every first page, so polling compares against the newest
                        // item currently shown.
                        firstTwitterId = twitterList.Data[0].TwitterId;
                        if (!isPopularHasNewPolling)
                        {
                            isPopularHasNewPolling = true;
                            TwitterPopularHasNew();
                        }
                    }
                    popularWall.Add(twitterList.Data.ToList());
                    // Advances by a fixed 20 whatever the page size; a page of 15 items still
                    // moves the offset from 0 to 20.
                    popularTwitterOffset += 20;
                }
                GlobalLoading.Instance.IsLoading = false;
            });
        }

        /// <summary>
        /// Same request pattern as TwitterPopular, for the latest feed and its own offset and
        /// in-flight flag.
        /// </summary>
        private void TwitterLatest()
        {
            APIAgent.CreateInstance().TwitterLatest(latestTwitterOffset, DataStore.Read<string>("AccessToken"), () =>
            {
                isGetNewLatest = true;
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = true;
                });
            }, TwitterLatestReceived, (error) =>
            {
                isGetNewLatest = false;
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show(error);
                });
            });
        }
        /// <summary>
        /// Same handling as TwitterPopularReceived, except that the first page starts the
        /// time-based latest polling and no reference id is kept.
        /// </summary>
        private void TwitterLatestReceived(string result)
        {
            isGetNewLatest = false;
            TwitterList twitterList = JsonUtil.Parse<TwitterList>(result);
            UIDispatcher.BeginInvoke(() =>
            {
                if (twitterList != null && twitterList.Data != null && twitterList.Data.Length > 0)
                {
                    if (latestTwitterOffset == 0)
                    {
                        latestWall.Clear();
                        if (!isLatestHasNewPolling)
                        {
                            isLatestHasNewPolling = true;
                            TwitterLatestHasNew();
                        }
                    }
                    latestWall.Add(twitterList.Data.ToList());
                    latestTwitterOffset += 20;
                }
                GlobalLoading.Instance.IsLoading = false;
            });
        }

        /// <summary>
        /// Loads the logged-in user's home feed at attentionTwitterOffset, with its own in-flight
        /// flag.
        /// </summary>
        private void TwitterHomeFeed()
        {
            APIAgent.CreateInstance().TwitterHomeFeed(attentionTwitterOffset, DataStore.Read<string>("AccessToken"), () =>
            {
                isGetNewAttention = true;
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = true;
                });
            }, TwitterHomeFeedReceived, (error) =>
            {
                isGetNewAttention = false;
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show(error);
                });
            });
        }
        /// <summary>
        /// Besides appending and advancing the offset by 20, this records the id of the page's last
        /// item in attentionFeedUntilId.
        /// </summary>
        private void TwitterHomeFeedReceived(string result)
        {
            isGetNewAttention = false;
            TwitterList twitterList = JsonUtil.Parse<TwitterList>(result);
            UIDispatcher.BeginInvoke(() =>
            {
                if (twitterList != null && twitterList.Data != null && twitterList.Data.Length > 0)
                {
                    if (attentionTwitterOffset == 0)
                    {
                        attentionWall.Clear();
                    }
                    attentionWall.Add(twitterList.Data.ToList());
                    attentionTwitterOffset += 20;
                    attentionFeedUntilId = twitterList.Data.Last().TwitterId;
                }
                GlobalLoading.Instance.IsLoading = false;
            });
        }

        /// <summary>
        /// Requests an authorization code. Any error restarts the handshake after a five-second
        /// delay, with no limit on attempts.
        /// </summary>
        private void OauthAuthorize()
        {
            APIAgent.CreateInstance().OauthAuthorize("YOUR_CLIENT_ID", () =>
            {
            }, OauthAuthorizeReceived, (error) =>
            {
                OauthAuthorizeLater();
            });
        }
        /// <summary>
        /// Sleeps 5000 ms on a pool thread and then restarts from the authorize step, so every
        /// failure in the handshake begins again with a new code.
        /// </summary>
        private void OauthAuthorizeLater()
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                Thread.Sleep(5000);
                OauthAuthorize();
            });
        }
        /// <summary>
        /// Continues to the token exchange only when a non-empty code comes back; otherwise the
        /// whole handshake is retried later.
        /// </summary>
        private void OauthAuthorizeReceived(string result)
        {
            AccessCode accessCodeResponse = JsonUtil.Parse<AccessCode>(result);
            if (accessCodeResponse != null && !string.IsNullOrEmpty(accessCodeResponse.Code))
            {
                accessCode = accessCodeResponse.Code;
                OauthAccessToken();
            }
            else
            {
                OauthAuthorizeLater();
            }
        }

        /// <summary>
        /// Exchanges the stored accessCode for a token. Errors go back to the delayed authorize
        /// step instead of repeating this exchange.
        /// </summary>
        private void OauthAccessToken()
        {
            APIAgent.CreateInstance().OauthAccessToken("YOUR_CLIENT_ID", accessCode, () =>
            {
            }, OauthAccessTokenReceived, (error) =>
            {
                OauthAuthorizeLater();
            });
        }
        /// <summary>
        /// The token must be written to DataStore before the loads below, because each of them
        /// reads "AccessToken" from DataStore. The loads then match Init's stored-token branch. A
        /// missing token restarts the handshake.
        /// </summary>
        private void OauthAccessTokenReceived(string result)
        {
            AccessToken accessTokenResponse = JsonUtil.Parse<AccessToken>(result);
            if (accessTokenResponse != null && !string.IsNullOrEmpty(accessTokenResponse.Token))
            {
                DataStore.Write<string>("AccessToken", accessTokenResponse.Token);
                TwitterPopular();
                TwitterLatest();
                MainViewModel.NavigationRoot();
                if (IsUserLogin())
                {
                    TwitterHomeFeed();
                    ProfileStats();
                }
            }
            else
            {
                OauthAuthorizeLater();
            }
        }

        /// <summary>
        /// Working list of root categories. NavigationTree swaps entries back in at their original
        /// index after adding a picture.
        /// </summary>
        private List<Navigation> categoryList;
        /// <summary>
        /// Loads the category catalog and shows at most six entries. An empty or unparsable
        /// response triggers an immediate new request with no delay, while the spinner is turned
        /// off for every response.
        /// </summary>
        private void CategoryListCatalog()
        {
            APIAgent.CreateInstance().CategoryListCatalog(DataStore.Read<string>("AccessToken"), () =>
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = true;
                });
            }, CategoryListCatalogReceived, (error) =>
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show(error);
                });
            });
        }
        private void CategoryListCatalogReceived(string result)
        {
            Categories categories = JsonUtil.Parse<Categories>(result);
            if (categories != null && categories.Data != null && categories.Data.Length > 0)
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    categoryLbx.ItemsSource = categories.Data.Take(6);
                });
            }
            else
            {
                CategoryListCatalog();
            }
            UIDispatcher.BeginInvoke(() =>
            {
                GlobalLoading.Instance.IsLoading = false;
            });
        }

        /// <summary>
        /// The start callback replaces categoryList with an empty list before any data arrives.
        /// NavigationRootReceived then fills it.
        /// </summary>
        private void NavigationRoot()
        {
            APIAgent.CreateInstance().NavigationRoot(DataStore.Read<string>("AccessToken"), () =>
            {
                categoryList = new List<Navigation>();
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = true;
                });
            }, NavigationRootReceived, (error) =>
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show(error);
                });
            });
        }
        /// <summary>
        /// Binds the root categories and starts one NavigationTree request per root. Each of those
        /// later rebinds the list as it adds a picture. The spinner is cleared whether or not data
        /// arrived.
        /// </summary>
        private void NavigationRootReceived(string result)
        {
            NavigationRoot navigationRootResponse = JsonUtil.Parse<NavigationRoot>(result);
            if (navigationRootResponse != null && navigationRootResponse.Data != null && navigationRootResponse.Data.Length > 0)
            {
                categoryList = navigationRootResponse.Data.ToList();
                UIDispatcher.BeginInvoke(() =>
                {
                    categoryLbx.ItemsSource = categoryList;
                });
                foreach (Navigation root in navigationRootResponse.Data)
                {
                    NavigationTree(root.Nid);
                }
            }
            UIDispatcher.BeginInvoke(() =>
            {
                GlobalLoading.Instance.IsLoading = false;
            });
        }

        /// <summary>
        /// Fetches one root's subtree and copies the picture of the first child of the first node
        /// onto the root. The root is removed and reinserted at the same index to keep its
        /// position. An empty response or an error re-requests the same nid at once. Example: a
        /// root at index 2 is removed, its Pic is set, and it goes back in at index 2.
        /// </summary>
        private void NavigationTree(string nid)
        {
            APIAgent.CreateInstance().NavigationTree(nid, DataStore.Read<string>("AccessToken"), () =>
            {
            }, (result) =>
            {
                NavigationTree navigationTreeResponse = JsonUtil.Parse<NavigationTree>(result);
                if (navigationTreeResponse != null && navigationTreeResponse.Data != null && navigationTreeResponse.Data.Length > 0)
                {
                    Navigation root = categoryList.FirstOrDefault(c => c.Nid == nid);
                    int index = categoryList.IndexOf(root);
                    categoryList.Remove(root);
                    root.Pic = navigationTreeResponse.Data.FirstOrDefault().Children[0].Info.Pic;
                    categoryList.Insert(index, root);
                    UIDispatcher.BeginInvoke(() =>
                    {
                        // ItemsSource is reassigned to the same list after each subtree arrives,
                        // one rebind per root.
                        categoryLbx.ItemsSource = categoryList;
                    });
                }
                else
                {
                    NavigationTree(nid);
                }
            }, (error) =>
            {
                NavigationTree(nid);
            });
        }

        /// <summary>
        /// Requests stats for the stored user id, passing null as the second argument. The start
        /// and error callbacks are empty, so a failure leaves the last shown stats in place.
        /// </summary>
        private void ProfileStats()
        {
            APIAgent.CreateInstance().ProfileStats(DataStore.Read<string>("UserId"), null, DataStore.Read<string>("AccessToken"), () =>
            {
            }, ProfileStatsReceived, (error) =>
            {
            });
        }
        /// <summary>
        /// Shows data only when the profile and stats parts are both present. The avatar is
        /// persisted only when non-empty, so a blank value does not overwrite a stored one.
        /// </summary>
        private void ProfileStatsReceived(string result)
        {
            ProfileStats profileStats = JsonUtil.Parse<ProfileStats>(result);
            if (profileStats != null && profileStats.Profile != null && profileStats.Stats != null)
            {
                if (!string.IsNullOrEmpty(profileStats.Profile.AvatarA))
                {
                    DataStore.Write<string>("AvatarA", profileStats.Profile.AvatarA);
                }
                UIDispatcher.BeginInvoke(() =>
                {
                    userViewControl.DataSource = profileStats;
                });
            }
        }

        /// <summary>
        /// Called from the constructor. Without a stored token it starts the handshake, whose
        /// success handler performs the same loads as the else branch. Home feed and profile are
        /// loaded only when a user id is stored.
        /// </summary>
        public void Init()
        {
            if (string.IsNullOrEmpty(DataStore.Read<string>("AccessToken")))
            {
                OauthAuthorize();
            }
            else
            {
                TwitterPopular();
                TwitterLatest();
                MainViewModel.NavigationRoot();
                if (IsUserLogin())
                {
                    TwitterHomeFeed();
                    ProfileStats();
                }
            }
        }
        #endregion Initialize

        #region ApplicationBar

        /// <summary>
        /// Creates the bar with a semi-transparent pink background and defines all buttons and menu
        /// items. It adds none of them; MainPivot_SelectionChanged fills the bar for each pivot.
        /// </summary>
        private void InitApplicationBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.BackgroundColor = new Color() { A = 255, R = 255, G = 102, B = 153 };
            ApplicationBar.IsVisible = true;
            ApplicationBar.Opacity = 0.8;
            ApplicationBar.IsMenuEnabled = true;

            refreshIconBtn = new ApplicationBarIconButton(new Uri("/Resource/appbar.refresh.rest.png", UriKind.Relative));
            refreshIconBtn.Text = "刷新";
            refreshIconBtn.Click += new EventHandler(Refresh_Click);
            searchIconBtn = new ApplicationBarIconButton(new Uri("/Resource/appbar.feature.search.rest.png", UriKind.Relative));
            searchIconBtn.Text = "搜索";
            searchIconBtn.Click += (object sender, EventArgs e) =>
            {
                NavigationService.Navigate(new Uri("/Views/SearchView.xaml", UriKind.Relative));
            };
            newShareIconBtn = new ApplicationBarIconButton(new Uri("/Resource/appbar.feature.camera.rest.png", UriKind.Relative));
            newShareIconBtn.Text = "新分享";
            newShareIconBtn.Click += (object sender, EventArgs e) =>
            {
                NavigationService.Navigate(new Uri("/Views/NewShareView.xaml", UriKind.Relative));
            };

            settingMenuItem = new ApplicationBarMenuItem();
            settingMenuItem.Text = "设置";
            settingMenuItem.Click += (object sender, EventArgs e) =>
            {
                NavigationService.Navigate(new Uri("/Views/SettingView.xaml", UriKind.RelativeOrAbsolute));
            };
            feedBackMenuItem = new ApplicationBarMenuItem();
            feedBackMenuItem.Text = "意见反馈";
            feedBackMenuItem.Click += (object sender, EventArgs e) =>
            {
                NavigationService.Navigate(new Uri("/Views/FeedBackView.xaml", UriKind.RelativeOrAbsolute));
            };
            aboutMenuItem = new ApplicationBarMenuItem();
            aboutMenuItem.Text = "关于悦选";
            aboutMenuItem.Click += (object sender, EventArgs e) =>
            {
                NavigationService.Navigate(new Uri("/Views/AboutView.xaml", UriKind.RelativeOrAbsolute));
            };
        }

        /// <summary>
        /// Pivot 0 is popular, 1 latest, 2 categories, 3 home feed and 4 profile. Setting an offset
        /// back to 0 makes the next response clear and replace its wall. The update banner is
        /// hidden for the two polled feeds.
        /// </summary>
        private void Refresh_Click(object sender, EventArgs e)
        {
            switch (mainPivot.SelectedIndex)
            {
                case 0:
                    popularTwitterOffset = 0;
                    TwitterPopular();
                    pivot_title.Text = string.Empty;
                    refresh.Visibility = Visibility.Collapsed;
                    break;
                case 1:
                    latestTwitterOffset = 0;
                    TwitterLatest();
                    pivot_title.Text = string.Empty;
                    refresh.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    MainViewModel.NavigationRoot();
                    break;
                case 3:
                    attentionFeedUntilId = string.Empty;
                    attentionTwitterOffset = 0;
                    TwitterHomeFeed();
                    break;
                case 4:
                    ProfileStats();
                    break;
            }
        }

        /// <summary>
        /// Clears the bar and adds back the items that fit the selected pivot. A has-new flag is
        /// reset once its notice is shown, so each detection is announced only once. The settings
        /// menu item appears only for a logged-in user.
        /// </summary>
        private void MainPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplicationBar.Buttons.Clear();
            ApplicationBar.MenuItems.Clear();
            switch ((sender as Pivot).SelectedIndex)
            {
                case 0:
                    ApplicationBar.Buttons.Add(refreshIconBtn);
                    ApplicationBar.Buttons.Add(searchIconBtn);
                    if (isPopularHasNew)
                    {
                        pivot_title.Text = "有更新，刷新查看";
                        refresh.Visibility = Visibility.Visible;
                        ToastHelper.Show("最热有更新，请刷新查看");
                        isPopularHasNew = false;
                    }
                    else
                    {
                        pivot_title.Text = "";
                        refresh.Visibility = Visibility.Collapsed;
                    }
                    break;
                case 1:
                    ApplicationBar.Buttons.Add(refreshIconBtn);
                    ApplicationBar.Buttons.Add(searchIconBtn);
                    if (isLatestHasNew)
                    {
                        pivot_title.Text = "有更新，请刷新查看";
                        refresh.Visibility = Visibility.Visible;
                        ToastHelper.Show("最新有更新，请刷新查看");
                        isLatestHasNew = false;
                    }
                    else
                    {
                        pivot_title.Text = "";
                        refresh.Visibility = Visibility.Collapsed;
                    }
                    break;
                case 2:
                    ApplicationBar.Buttons.Add(refreshIconBtn);
                    ApplicationBar.Buttons.Add(searchIconBtn);
                    pivot_title.Text = "";
                    refresh.Visibility = Visibility.Collapsed;
                    break;
                case 3:
                    // Without a login, the home-feed pivot gets no buttons, since its wall is
                    // replaced by the login prompt.
                    if (IsUserLogin())
                    {
                        ApplicationBar.Buttons.Add(newShareIconBtn);
                        ApplicationBar.Buttons.Add(refreshIconBtn);
                        ApplicationBar.Buttons.Add(searchIconBtn);
                    }
                    pivot_title.Text = "";
                    refresh.Visibility = Visibility.Collapsed;
                    break;
                case 4:
                    if (IsUserLogin())
                    {
                        ApplicationBar.Buttons.Add(refreshIconBtn);
                    }
                    pivot_title.Text = "";
                    refresh.Visibility = Visibility.Collapsed;
                    break;
            }
            if (IsUserLogin())
            {
                ApplicationBar.MenuItems.Add(settingMenuItem);
            }
            ApplicationBar.MenuItems.Add(feedBackMenuItem);
            ApplicationBar.MenuItems.Add(aboutMenuItem);
        }

        /// <summary>
        /// Asks for confirmation. Cancel keeps the page; OK lets the back navigation go ahead,
        /// which leaves the app because MainView_Loaded emptied the back stack.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            var selection = MessageBox.Show("您确定退出悦选吗？", "提示", MessageBoxButton.OKCancel);
            if (selection == MessageBoxResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Login and register open the same page, told apart by the "from" query value.
        /// </summary>
        private void Button_Login_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/LoginView.xaml?from=login", UriKind.RelativeOrAbsolute));
        }

        private void Button_Register_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/LoginView.xaml?from=register", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// The tapped grid's DataContext is taken as a Navigation category. Its Nid and WordName
        /// are stored in DataShare before navigating to the subcategory page.
        /// </summary>
        private void CategoryGrid_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Navigation category = (sender as Grid).DataContext as Navigation;
            DataShare.Write<string>("Nid", category.Nid);
            DataShare.Write<string>("WordName", category.WordName);
            NavigationUtil.Navigate(new Uri("/Views/SubCategoryView.xaml", UriKind.RelativeOrAbsolute));
        }
        #endregion ApplicationBar

        /// <summary>
        /// Login state depends only on a non-empty stored "UserId"; an access token alone does not
        /// count.
        /// </summary>
        private bool IsUserLogin()
        {
            return !string.IsNullOrEmpty(DataStore.Read<string>("UserId"));
        }
    }
}
