/*
 * Settings page showing whether weibo, qzone and txweibo are linked, with a toggle for each. Each
 * navigation to the page refreshes the toggles through ConnectStats, which asks the service for
 * link status. A click reads the toggle's new IsChecked value. When checked, the page navigates to
 * WebLoginRegisterView with the matching bind URL encoded into its url query parameter. When
 * unchecked, it asks the service to unbind that type, clears the toggle on success and otherwise
 * fetches the status again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Pelretix.API;
using Pelretix.Model;
using Pelretix.Utils;

namespace Pelretix.Views
{
    public partial class ConnectSettingView : PhoneApplicationPage
    {
        //微博绑定查询
        private const string CONNECT_AUTH_WEIBO_URL = "http://mobapi.example/2.0/connect/auth?type=weibo&bind=true";
        //qq空间绑定
        private const string CONNECT_AUTH_QZONE_URL = "http://mobapi.example/2.0/connect/auth?type=qzone&bind=true";
        //taobao绑定
        private const string CONNECT_AUTH_TAOBAO_URL = "http://mobapi.example/2.0/connect/auth?type=mtaobao&bind=true";
        //腾讯微博绑定
        private const string CONNECT_AUTH_TXWEIBO_URL = "http://mobapi.example/2.0/connect/auth?type=txweibo&bind=true";

        public ConnectSettingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every arrival, including back navigation, so the toggles are re-read from the
        /// service each time rather than kept from the last visit.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            //连接状态列表
            ConnectStats();
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// connect/status
        /// </summary>
        private void ConnectStats()
        {
            APIAgent.CreateInstance().ConnectStatus(Data.DataStore.Read<string>("AccessToken"), () =>
            {
                Services.GlobalLoading.Instance.IsLoading = true;
            }, ConnectStatsReceived, (error) =>
            {
                Utils.UIDispatcher.BeginInvoke(() =>
                {
                    Services.GlobalLoading.Instance.IsLoading = false;
                    Utils.ToastHelper.Show(error);
                });
            });
        }

        /// <summary>
        /// connect/status
        /// </summary>
        /// <param name="result"></param>
        private void ConnectStatsReceived(string result)
        {
            // Parsing happens on the callback's thread and only the toggle updates go to the UI
            // thread. If the reply has no Status, the toggles keep whatever state the last clicks
            // left them in, and the loading indicator is cleared either way.
            ConnectStats connectStats = Utils.JsonUtil.Parse<Model.ConnectStats>(result);
            Utils.UIDispatcher.BeginInvoke(() =>
            {
                if (connectStats != null && connectStats.Status != null)
                {
                    // A status of "1" means linked; any other string, such as "0", unchecks the
                    // toggle.
                    wb_ts.IsChecked = connectStats.Status.Weibo.Equals("1");
                    qq_ts.IsChecked = connectStats.Status.Qzone.Equals("1");
                    txwb_ts.IsChecked = connectStats.Status.Txweibo.Equals("1");
                }
                Services.GlobalLoading.Instance.IsLoading = false;
            });
        }

        private void wb_ts_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked already holds the state the click produced: true means the user asked to
            // link, false means unlink.
            if (wb_ts.IsChecked.Value)
            {
                // The bind URL is URL-encoded so that its own ? and & characters stay inside the
                // single url parameter instead of splitting the outer query string.
                NavigationService.Navigate(new Uri("/Views/WebLoginRegisterView.xaml?url=" + HttpUtility.UrlEncode(CONNECT_AUTH_WEIBO_URL), UriKind.Relative));
            }
            else
            {
                UnBind("weibo");
            }
        }

        private void qq_ts_Click(object sender, RoutedEventArgs e)
        {
            if (qq_ts.IsChecked.Value)
            {
                NavigationService.Navigate(new Uri("/Views/WebLoginRegisterView.xaml?url=" + HttpUtility.UrlEncode(CONNECT_AUTH_QZONE_URL), UriKind.Relative));
            }
            else
            {
                UnBind("qzone");
            }
        }

        private void tb_ts_Click(object sender, RoutedEventArgs e)
        {
        }

        private void txwb_ts_Click(object sender, RoutedEventArgs e)
        {
            if (txwb_ts.IsChecked.Value)
            {
                NavigationService.Navigate(new Uri("/Views/WebLoginRegisterView.xaml?url=" + HttpUtility.UrlEncode(CONNECT_AUTH_TXWEIBO_URL), UriKind.Relative));
            }
            else
            {
                UnBind("txweibo");
            }
        }

        /// <summary>
        /// connect/unbind
        /// </summary>
        /// <param name="type"></param>
        private void UnBind(string type)
        {
            // type is the string passed by a click handler: weibo, qzone or txweibo.
            API.APIAgent.CreateInstance().ConnectUnBind(type,
                Data.DataStore.Read<string>("AccessToken"), () =>
                    {
                        Services.GlobalLoading.Instance.IsLoading = true;
                    }, result =>
                    {
                        Utils.UIDispatcher.BeginInvoke(() =>
                        {
                            Services.GlobalLoading.Instance.IsLoading = false;
                            Model.ErrorMsg errorMsg = Utils.JsonUtil.Parse<Model.ErrorMsg>(result);
                            // Success is again recognised by exact Message text. weibo clears
                            // wb_ts and qzone clears qq_ts; any type other than these and mtaobao
                            // clears txwb_ts, which covers txweibo.
                            if (errorMsg != null && errorMsg.Message.Equals("解除绑定成功"))
                            {
                                Utils.ToastHelper.Show("解除绑定成功");
                                if (type.Equals("weibo"))
                                {
                                    wb_ts.IsChecked = false;
                                }
                                else if (type.Equals("qzone"))
                                {
                                    qq_ts.IsChecked = false;
                                }
                                else if (type.Equals("mtaobao"))
                                {
                                }
                                else
                                {
                                    txwb_ts.IsChecked = false;
                                }
                            }
                            else
                            {
                                // the account is still linked: show the toggles as the service has them
                                ConnectStats();
                            }
                        });
                    }, error =>
                    {
                        // On error the toggle stays in the state the user clicked it to, because
                        // the status is not re-read here.
                        Utils.UIDispatcher.BeginInvoke(() =>
                        {
                            Services.GlobalLoading.Instance.IsLoading = false;
                            Utils.ToastHelper.Show(error);
                        });
                    });
        }
    }
}
