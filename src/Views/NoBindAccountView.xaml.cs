/*
 * Asks a user who came in through a third-party login whether they already have an account. "Has
 * account" opens the binding page. "No account" registers a new account from the stored connection
 * type and auth values, and after a successful register it calls ConnectLogin with the same
 * values. That login stores the user id and nickname and opens the main view. Errors from either
 * request are shown as toasts, and the global loading indicator covers both requests.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;
using Pelretix.API;
using Pelretix.Services;

namespace Pelretix.Views
{
    public partial class NoBindAccountView : PhoneApplicationPage
    {
        public NoBindAccountView()
        {
            InitializeComponent();
        }

        private void has_click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            //已有账号，去绑定
            NavigationService.Navigate(new Uri("/Views/BindAccountView.xaml", UriKind.Relative));
        }

        private void no_click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            //没有账号，直接注册
            ConnectRegister();
        }

        private void ConnectRegister()
        {
            // Type and Auth come from DataShare, and AccessToken comes from DataStore; the same
            // three values are sent again by ConnectLogin.
            APIAgent.CreateInstance().ConnectRegister(DataShare.Read("Type") as string, 
                DataShare.Read("Auth") as string, 
                DataStore.Read<string>("AccessToken"), () =>
            {
                GlobalLoading.Instance.IsLoading = true;
            }, ConnectRegisterReceived, error =>
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show(error);
                });
            });
        }

        private void ConnectRegisterReceived(string result)
        {
            // One body is parsed both ways. A user object means success; otherwise it is read as
            // an error, and only the "invalid_auth" error gives the user a message, so other
            // failures only hide the loading indicator.
            Account account = JsonUtil.Parse<Account>(result);
            if (account != null && account.User != null)
            {
                //注册成功 -- 调用登陆接口
                ConnectLogin();
            }
            else
            {
                ErrorMsg msg = JsonUtil.Parse<ErrorMsg>(result);
                if (msg != null && "invalid_auth".Equals(msg.Error))
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        ToastHelper.Show("auth错误");
                    });
                }
            }
            UIDispatcher.BeginInvoke(() =>
            {
                GlobalLoading.Instance.IsLoading = false;
            });
        }

        private void ConnectLogin()
        {
            APIAgent.CreateInstance().ConnectLogin(DataShare.Read("Type") as string,
                DataShare.Read("Auth") as string,
                DataStore.Read<string>("AccessToken"), () =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = true;
                    });

                }, result =>
                {
                    // The user id and nickname are written on the callback thread before
                    // navigation is dispatched, so MainView starts with the new login stored. When
                    // there is no user, nothing is written and only a failure toast appears.
                    Account account = JsonUtil.Parse<Account>(result);
                    if (account != null && account.User != null)
                    {
                        //写入登陆状态
                        DataStore.Write<string>("UserId", account.User.UserId);
                        DataStore.Write<string>("NickName", account.User.NickName);
                    }
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        if (account == null || account.User == null)
                        {
                            ToastHelper.Show("登录失败");
                            return;
                        }
                        NavigationService.Navigate(new Uri("/Views/MainView.xaml",UriKind.RelativeOrAbsolute));
                    });
                }, error =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                });
        }
    }
}
