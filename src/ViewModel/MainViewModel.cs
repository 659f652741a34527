/*
 * Loads two bound lists, a popular list and a navigation list. Init first makes sure an access
 * token exists, running a two-step OAuth exchange when none is stored, and then requests the
 * popular list. NavigationRoot loads the top navigation entries and then, for each entry, a tree
 * whose first child picture is copied onto that entry. Replies are parsed with JsonUtil, and every
 * change to the bound collections is posted to the UI dispatcher. The token is shared through
 * DataStore under "AccessToken"; the one written by the OAuth path is what every later request
 * reads.
 */
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Services;
using Pelretix.Utils;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Pelretix.ViewModel
{
    public class MainViewModel : ViewModel
    {
        ObservableCollection<Twitter> popularTwitters;
        ObservableCollection<Navigation> navigationList;

        public ObservableCollection<Twitter> PopularTwitters
        {
            get { return popularTwitters; }
            set
            {
                popularTwitters = value;
                RaisePropertyChanged(() => PopularTwitters);
            }
        }

        public ObservableCollection<Navigation> NavigationList
        {
            get { return navigationList; }
            set
            {
                navigationList = value;
                RaisePropertyChanged(() => NavigationList);
            }
        }

        //  导航数据
        public void NavigationRoot()
        {
            APIAgent.CreateInstance()
                .NavigationRoot(DataStore.Read<string>("AccessToken"), () =>
                {
                    //  公共模块发起请求
                    UIDispatcher.BeginInvoke(() =>
                        {
                            GlobalLoading.Instance.IsLoading = true;
                        });
                }, NavigationRootReceived, error => {
                    
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                    //  公共模块请求失败返回
                });
        }

        /// <summary>
        /// When parsing yields nothing, NavigationList keeps its old value and no tree requests are
        /// made; the loading indicator is cleared in every case.
        /// </summary>
        void NavigationRootReceived(string result)
        {
            {
                NavigationRoot navigationRoot = JsonUtil.Parse<NavigationRoot>(result);
                if (navigationRoot != null && navigationRoot.Data != null && navigationRoot.Data.Length > 0)
                {
                    UIDispatcher.BeginInvoke(() =>
                        {

                            NavigationList = new ObservableCollection<Navigation>(
                                navigationRoot.Data.ToList());

                            // The work item is queued inside the same UI action, after
                            // NavigationList has been assigned, so each NavigationTree reply can
                            // find its entry by Nid. The loop that issues the per-node requests
                            // runs on a thread-pool thread, not the UI thread.
                            ThreadPool.QueueUserWorkItem(state =>
                                {
                                    foreach (Navigation root in navigationRoot.Data)
                                    {
                                        NavigationTree(root.Nid);
                                    }
                                });

                        });
         }
            }

            UIDispatcher.BeginInvoke(() =>
            {
               
                GlobalLoading.Instance.IsLoading = false;
            });
            //  公共模块请求返回
        }


        /// <summary>
        /// retries counts extra attempts after the first one. With the default 3, an empty reply or
        /// an error leads to calls with 2, 1 and then 0, so at most four requests are made per nid.
        /// </summary>
        private void NavigationTree(string nid, int retries = 3)
        {
            APIAgent.CreateInstance()
                .NavigationTree(nid, DataStore.Read<string>("AccessToken"), () =>
                {
                    //  公共模块发起请求
                }, result =>
                {
                    {
                        NavigationTree navigationTree = JsonUtil.Parse<NavigationTree>(result);
                        if (navigationTree != null && navigationTree.Data != null && navigationTree.Data.Length > 0)
                        {
                            UIDispatcher.BeginInvoke(() =>
                                {
                                    // The entry is looked up again by nid when the reply arrives
                                    // and is reinserted at its own index, so bound lists redraw it
                                    // with the new picture.
                                    Navigation navigation = NavigationList.FirstOrDefault(c => c.Nid == nid);
                                    int i = NavigationList.IndexOf(navigation);
                                    NavigationList.Remove(navigation);
                                    // The picture is taken from the first child of the first tree
                                    // item, so a non-empty reply must carry at least one child
                                    // under that item.
                                    navigation.Pic = navigationTree.Data.FirstOrDefault().Children[0].Info.Pic;
                                    NavigationList.Insert(i, navigation);
                        });
                            // Leaves the reply callback so that a usable reply does not fall
                            // through to the retry below.
                            return;
                    }
                        }

                        //  公共模块请求返回
                    if (retries > 0)
                    {
                        NavigationTree(nid, retries - 1);
                    }

                }, error =>
                {
                    //  公共模块请求失败返回
                    if (retries > 0)
                    {
                        NavigationTree(nid, retries - 1);
                    }
                });
        }
        public void Init()
        {
            // Without a stored token the OAuth path runs first, and the popular list is loaded
            // only after the token has been saved; with a token the popular list is requested at
            // once.
            if (string.IsNullOrEmpty(DataStore.Read<string>("AccessToken")))
            {
                APIAgent.CreateInstance().OauthAuthorize("90001", () =>
                {
                }, OauthAuthorizeReceived, error =>
                {
                    UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
                });
            }
            else
            {
                APIAgent.CreateInstance().TwitterPopular(0, DataStore.Read<string>("AccessToken"), () =>
                {
                }, TwitterPopularReceived, error =>
                {
                    UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
                });
            }
        }

        /// <summary>
        /// Only a reply with a non-empty code moves on to the token request; any other reply ends
        /// the chain with no message.
        /// </summary>
        void OauthAuthorizeReceived(string result)
        {
            AccessCode accessCode = JsonUtil.Parse<AccessCode>(result);
            if (accessCode != null && !string.IsNullOrEmpty(accessCode.Code))
            {
                APIAgent.CreateInstance().OauthAccessToken("90001", accessCode.Code, () =>
                {
                }, OauthAccessTokenReceived, error =>
                {
                    UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
                });
            }
        }

        void OauthAccessTokenReceived(string result)
        {
            AccessToken accessToken = JsonUtil.Parse<AccessToken>(result);
            if (accessToken != null && !string.IsNullOrEmpty(accessToken.Token))
            {
                // Written before the next request, so that request and every later one reading
                // DataStore carries the new token.
                DataStore.Write("AccessToken", accessToken.Token);

                APIAgent.CreateInstance().TwitterPopular(0, DataStore.Read<string>("AccessToken"), () =>
                {
                }, TwitterPopularReceived, error =>
                {
                    UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
                });
            }
        }

        /// <summary>
        /// A non-empty reply replaces PopularTwitters as a whole; an empty or unparsable one leaves
        /// the previous list in place.
        /// </summary>
        void TwitterPopularReceived(string result)
        {
            {
                TwitterList twitterList = JsonUtil.Parse<TwitterList>(result);
                if (twitterList != null && twitterList.Data != null && twitterList.Data.Length > 0)
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        PopularTwitters = new ObservableCollection<Twitter>(twitterList.Data);
                    });
                }
            }
        }
    }
}
