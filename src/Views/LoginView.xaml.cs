/*
 * Lets a user sign in or register with an email, nickname and password, or hands off to a web page
 * for third-party sign-in. A pivot holds the two forms, and its selected index decides whether the
 * single app-bar button or the Enter key runs Login or Register. Each path validates fields with
 * message boxes, then calls APIAgent with the stored AccessToken. On success the response is
 * parsed as an Account, user fields go to DataStore and the page navigates to MainView; failures
 * become toasts. A "from" query parameter picks the starting tab.
 */
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Pelretix.Views
{
    public partial class LoginView : PhoneApplicationPage
    {
        //微博登录注册url
        private const string WEIBO_LOGIN_URL = "http://mobapi.pelretix.com/2.0/connect/auth?type=weibo";
        //qq登录注册
        private const string QZONE_LOGIN_URL = "http://mobapi.pelretix.com/2.0/connect/auth?type=qzone";
        //淘宝登录注册
        private const string TAOBAO_LOGIN_URL = "http://mobapi.pelretix.com/2.0/connect/auth?type=mtaobao";
        //腾讯微博登录注册
        private const string TXWEIBO_LOGIN_URL = "http://mobapi.pelretix.com/2.0/connect/auth?type=txweibo";
        //找回密码
        private const string FIND_PWD_URL = "http://wap.pelretix.com/wapUsers/forget_password";
        // Constructor
        public LoginView()
        {
            InitializeComponent();
            // Builds the bar whose first button Pivot_SelectionChanged later relabels through
            // Buttons[0], so the bar has to exist before the pivot selection changes.
            InitApplicationBar();
        }

        private void InitApplicationBar()
        {
            ApplicationBar appbar = new ApplicationBar();
            appbar.Opacity = 0.8;
            appbar.IsVisible = true;
            ApplicationBar = appbar;
            appbar.BackgroundColor = new System.Windows.Media.Color() { A = 0xFF, R = 0xFF, G = 0x66, B = 0x99 };

            ApplicationBarIconButton LoginButton = new ApplicationBarIconButton(new Uri("/Resource/commit.png", UriKind.Relative));
            LoginButton.Text = "登录";
            // This is the only button on the bar; the pivot handler reaches it by index 0, so
            // inserting another button ahead of it would relabel the wrong one.
            ApplicationBar.Buttons.Add(LoginButton);

            LoginButton.Click += (sender, e) =>
            {
                // Index 0 is the login tab; any other index is treated as the register tab.
                if (pivot.SelectedIndex == 0)
                {
                    Login();
                    //让textbox失去焦点
                    this.Focus();
                }
                else
                {
                    Register();
                    this.Focus();
                }
            };
        }

        /// <summary>
        /// Enter submits the form on the current tab, just like the app-bar button but without
        /// taking focus from the textbox; every key, Enter included, still goes on to the base
        /// handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (pivot.SelectedIndex == 0)
                {
                    Login();
                }
                else
                {
                    Register();
                }
            }
            base.OnKeyDown(e);
        }

        private void Login()
        {
            if (CheckCanLogin())
            {
                // Sends the trimmed account, the password as typed and the AccessToken kept in
                // DataStore; the start callback is empty, the response text goes to LoginReceived,
                // and errors are posted to the UI thread as toasts.
                APIAgent.CreateInstance().AccountLogin(account.Text.Trim(), passwd.Password,
                    DataStore.Read<string>("AccessToken"),
                    () =>
                    {

                    },
                    LoginReceived,
                    error =>
                    {
                        this.Dispatcher.BeginInvoke(() => ToastHelper.Show(error));
                    });
            }
        }

        private void Register()
        {
            if (CheckCanRegister())
            {
                // Same pattern as Login: trimmed email and nickname, untrimmed password, the
                // stored AccessToken, with the response going to RegisterReceived.
                APIAgent.CreateInstance().AccountRegister(r_account.Text.Trim(), r_nickname.Text.Trim(), r_passwd.Password,
                    DataStore.Read<string>("AccessToken"),
                    () =>
                    {

                    },
                    RegisterReceived,
                    error =>
                    {
                        this.Dispatcher.BeginInvoke(() => ToastHelper.Show(error));
                    });
            }
        }

        /// <summary>
        /// Handles the register response by first trying it as an Account; a non-null User means
        /// success. On success only UserId and NickName are saved, not Birthday as on login.
        /// Otherwise the text is read as an ErrorMsg and three known codes map to toasts. Any other
        /// code, or text that parses as neither, leaves the user with no message.
        /// </summary>
        void RegisterReceived(string result)
        {
            Account account = JsonUtil.Parse<Account>(result);
            if (account != null && account.User != null)
            {
                DataStore.Write<string>("UserId", account.User.UserId);
                DataStore.Write<string>("NickName", account.User.NickName);
                // Navigation touches the page, so it is posted to the page's Dispatcher to run on
                // the UI thread, whichever thread the callback arrives on.
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.NavigationService.Navigate(new Uri("/Views/MainView.xaml", UriKind.RelativeOrAbsolute));
                });
            }
            else
            {
                //返回结果解析出错
                ErrorMsg e = JsonUtil.Parse<ErrorMsg>(result);
                if (e != null)
                {
                    if (e.Error.Equals("email_not_available"))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ToastHelper.Show("邮箱已被使用，请换一个!");
                        }));
                    }
                    else if (e.Error.Equals("nickname_not_available"))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ToastHelper.Show("昵称已被使用，请换一个!");
                        }));
                    }
                    else if (e.Error.Equals("invalid_nickname"))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ToastHelper.Show("昵称有非法字符，请换一个!");
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Handles the login response: an Account with a User is stored in DataStore, with UserId,
        /// NickName and Birthday, before the page moves to MainView.
        /// </summary>
        void LoginReceived(string result)
        {
            Account account = JsonUtil.Parse<Account>(result);
            if (account != null && account.User != null)
            {
                DataStore.Write<string>("UserId", account.User.UserId);
                DataStore.Write<string>("NickName", account.User.NickName);
                DataStore.Write<string>("Birthday", account.User.Birthday);
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.NavigationService.Navigate(new Uri("/Views/MainView.xaml", UriKind.RelativeOrAbsolute));
                });
            }
            else
            {
                ErrorMsg e = JsonUtil.Parse<ErrorMsg>(result);
                // Only invalid_username_password produces a toast; any other failure ends
                // silently.
                if (e != null && e.Error.Equals("invalid_username_password"))
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ToastHelper.Show("账号或密码错误!");
                    }));
                }
            }
        }

        #region 第三方登录注册事件实现
        private void sina_click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The provider's auth address is passed as the url query value to
            // WebLoginRegisterView, which handles the web flow; the three handlers below differ
            // only in that address.
            NavigationService.Navigate(new Uri("/Views/WebLoginRegisterView.xaml?url=" + WEIBO_LOGIN_URL, UriKind.Relative));
        }

        private void qq_click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/WebLoginRegisterView.xaml?url=" + QZONE_LOGIN_URL, UriKind.Relative));
        }

        private void taobao_click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/WebLoginRegisterView.xaml?url=" + TAOBAO_LOGIN_URL, UriKind.Relative));
        }

        private void txwb_click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/WebLoginRegisterView.xaml?url=" + TXWEIBO_LOGIN_URL, UriKind.Relative));
        }
        #endregion

        private void repasswd_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Opens password recovery in the phone's browser rather than inside the app.
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.Uri = new Uri(FIND_PWD_URL, UriKind.Absolute);
            webBrowserTask.Show();
        }

        #region Pivot 滑动事件
        /// <summary>
        /// Keeps the app-bar label in step with the tab, so the button reads register on index 1
        /// and login on index 0.
        /// </summary>
        private void Pivot_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Pivot pivot = sender as Pivot;
            if (pivot.SelectedIndex == 1)
            {
                (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = "注册";
            }
            else if (pivot.SelectedIndex == 0)
            {
                (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = "登录";
            }
        }
        #endregion
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // A from value of login or register opens that tab; a missing or other value leaves
            // the pivot's current selection alone.
            if (NavigationContext.QueryString.ContainsKey("from"))
            {
                if (NavigationContext.QueryString["from"].Equals("login"))
                {
                    //跳转到登录页面
                    pivot.SelectedIndex = 0;
                }
                else if (NavigationContext.QueryString["from"].Equals("register"))
                {
                    //跳转到注册页面
                    pivot.SelectedIndex = 1;
                }
            }
            base.OnNavigatedTo(e);
        }

        #region
        /// <summary>
        /// Stops at the first empty field and shows its message. The password is trimmed only for
        /// this test, so a password of only spaces counts as empty.
        /// </summary>
        private bool CheckCanLogin()
        {
            if (string.IsNullOrEmpty(account.Text.Trim()))
            {
                MessageBox.Show("请输入账户！");
                return false;
            }
            else if (string.IsNullOrEmpty(passwd.Password.Trim()))
            {
                MessageBox.Show("请输入密码！");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The checks run in order: email, nickname, password, the male option, then email format.
        /// Only the first failure is reported. Unlike login, the password is not trimmed here, so
        /// spaces alone pass.
        /// </summary>
        private bool CheckCanRegister()
        {
            if (string.IsNullOrEmpty(r_account.Text.Trim()))
            {
                MessageBox.Show("请输入邮箱");
                return false;
            }
            else if (string.IsNullOrEmpty(r_nickname.Text.Trim()))
            {
                MessageBox.Show("请输入昵称");
                return false;
            }
            else if (string.IsNullOrEmpty(r_passwd.Password))
            {
                MessageBox.Show("请输入密码");
                return false;
            }
            else if (male.IsChecked.Value)
            {
                MessageBox.Show("牛郎不得入内哦");
                return false;
            }
            else
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(r_account.Text, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$"))    //验证email address
                {
                    MessageBox.Show("请输入正确的邮箱！");
                    return false;
                }
                return true;
            }
        }
        #endregion
    }
}
