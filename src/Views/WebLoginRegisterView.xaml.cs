/*
 * Drives external sign-in or account binding through an embedded browser. The page first loads the
 * URL passed in its query string. Each later browser navigation is checked for a
 * "connect/got_auth" callback, whose auth, type, isNewUser and gender parameters choose the next
 * step: bind when a UserId is stored, log in otherwise, or hand a new user over to the
 * no-bind-account page. API results arrive in callbacks, and all UI work is posted through
 * UIDispatcher.
 */
using Microsoft.Phone.Controls;

using System;
using System.Windows;
using System.Windows.Controls;
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;

namespace Pelretix.Views
{
    public partial class WebLoginRegisterView : PhoneApplicationPage
    {
        /// <summary>
        /// Holds the "url" query value; it is reloaded after a bound-to-another-account reply.
        /// </summary>
        private string url = string.Empty;
        private bool bind;

        public WebLoginRegisterView()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// The url parameter has to be an absolute address, because it goes straight into an
        /// absolute Uri for the browser.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (this.NavigationContext.QueryString.ContainsKey("url"))
            {
                this.url = this.NavigationContext.QueryString["url"];
            }
            if (this.NavigationContext.QueryString.ContainsKey("bind"))
            {
                this.bind = bool.Parse(this.NavigationContext.QueryString["bind"]);
            }
            this.browser.Navigate(new System.Uri(url, System.UriKind.Absolute)); 
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Runs after every browser page load. Only URLs containing "connect/got_auth" are handled,
        /// and all other pages are ignored.
        /// </summary>
        private void Browser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            string source = e.Uri.ToString();
            if (source.Contains("connect/got_auth"))
            {
                string auth = source.GetUrlParamValue("auth");
                string type = source.GetUrlParamValue("type");
                string isNewUser = source.GetUrlParamValue("isNewUser");
                string sex = source.GetUrlParamValue("gender");
                // New users ("1") are filtered by gender. "m" shows a message and leaves the page,
                // "f" continues, and any other value does nothing.
                if (isNewUser.Equals("1"))
                {
                    if (sex.Equals("m"))
                    {
                        MessageBox.Show("牛郎不得入内！");
                        this.NavigationService.GoBack();
                    }
                    else if (sex.Equals("f"))
                    {
                        // A stored UserId means someone is already signed in, so the external
                        // account is bound instead of used for login.
                        if (!string.IsNullOrEmpty(DataStore.Read<string>("UserId")))
                        {
                            this.ConnectBind(type, auth);
                        }
                        else
                        {
                            // With nobody signed in, auth and type are kept in DataShare before
                            // the page moves to NoBindAccountView.
                            DataShare.Write("Auth", auth);
                            DataShare.Write("Type", type);
                            this.NavigationService.Navigate(new System.Uri("/Views/NoBindAccountView.xaml", System.UriKind.Relative));
                        } 
                    }
                }
                else
                {
                    // Example: isNewUser=0 with no stored UserId leads to ConnectLogin, and with a
                    // UserId it leads to ConnectBind.
                    if (!string.IsNullOrEmpty(DataStore.Read<string>("UserId")))
                    {
                        this.ConnectBind(type, auth);
                    }
                    else
                    {
                        ConnectLogin(type, auth);
                    } 
                }
            }
        }

        /// <summary>
        /// Binds the external account to the signed-in user, passing two empty strings and the
        /// stored AccessToken. The reply is parsed as ErrorMsg and acted on through UIDispatcher.
        /// </summary>
        private void ConnectBind(string type,string auth)
        {
            APIAgent.CreateInstance().ConnectBind(type, auth, string.Empty, string.Empty, DataStore.Read<string>("AccessToken"),
                () =>
                {

                },
                result =>
                {
                    ErrorMsg errorMsg = JsonUtil.Parse<ErrorMsg>(result);
                    UIDispatcher.BeginInvoke(() =>
                    {
                        // Success is recognised only by exact message text. An unparsed reply or
                        // an unlisted error leaves the page as it is, with no feedback.
                        if (errorMsg != null && "绑定成功".Equals(errorMsg.Message))
                        {
                            this.NavigationService.GoBack();
                        }
                        else if (errorMsg != null && "invalid_auth".Equals(errorMsg.Error))
                        {
                            ToastHelper.Show("auth错误");
                        }
                        else if (errorMsg != null && "invalid_username_password".Equals(errorMsg.Error))
                        {
                            ToastHelper.Show("用户名/密码错误");
                        }
                        else if (errorMsg != null && "bound_to_another_account".Equals(errorMsg.Error))
                        {
                            ToastHelper.Show("已经被其它美丽说帐号绑定过了");
                            // Loading the starting URL again restarts the external sign-in inside
                            // the browser.
                            this.browser.Navigate(new System.Uri(url, System.UriKind.Absolute)); 
                        }
                    });
                },
                error => 
                {
                    UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
                });
        }

        /// <summary>
        /// A reply carrying a user stores UserId and NickName, then opens MainView. Any other reply
        /// returns to the previous page.
        /// </summary>
        private void ConnectLogin(string type, string auth)
        {
            APIAgent.CreateInstance().ConnectLogin(type, auth, DataStore.Read<string>("AccessToken"),
                () =>
                {

                },
                result =>
                {
                    Account account = JsonUtil.Parse<Account>(result);

                    if (account != null && account.User != null)
                    {
                        // Both values are written before the UI dispatch, so they are stored by
                        // the time MainView opens.
                        DataStore.Write("UserId", account.User.UserId);
                        DataStore.Write("NickName", account.User.NickName);
                        UIDispatcher.BeginInvoke(() =>
                        {
                            this.NavigationService.Navigate(new System.Uri("/Views/MainView.xaml", System.UriKind.RelativeOrAbsolute));
                        });
                    }
                    else
                    {
                        UIDispatcher.BeginInvoke(() =>
                        {
                            this.NavigationService.GoBack();
                        });
                    } 
                }, 
                error =>
                {
                    UIDispatcher.BeginInvoke(() =>
                        {
                            ToastHelper.Show(error);
                        });
                });
        }

    }
}
