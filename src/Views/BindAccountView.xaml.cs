/*
 * Page that links an external account, given by the Type and Auth values in Data.DataShare, to the
 * account whose email and password the user types in. ok_Click validates both fields and calls
 * ConnectBind. When the reply carries the exact bind-success message, ConnectLogin logs in with
 * the same type and auth, stores the returned user id and nickname in Data.DataStore and navigates
 * to MainView. Each request raises the global loading indicator when it starts, lowers it on the
 * UI thread when a reply or error arrives, and shows errors as toasts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Pelretix.API;
using Pelretix.Utils;

namespace Pelretix.Views
{
    public partial class BindAccountView : PhoneApplicationPage
    {
        public BindAccountView()
        {
            InitializeComponent();
            InitApplicationBar();
        }

        /// <summary>
        /// 初始化底部应用栏
        /// </summary>
        private void InitApplicationBar()
        {
            ApplicationBar appBar = new ApplicationBar();
            ApplicationBar = appBar;
            appBar.Opacity = 0.8;
            appBar.IsVisible = true;
            appBar.BackgroundColor = new Color() { A = 255, R = 255, G = 102, B = 153 };
            ApplicationBarIconButton ok = new ApplicationBarIconButton(new Uri("/Resource/commit.png", UriKind.Relative));
            ok.Text = "确定";
            ok.Click += new EventHandler(ok_Click);
            appBar.Buttons.Add(ok);
        }

        /// <summary>
        /// connect/bind
        /// </summary>
        private void ConnectBind()
        {
            // The account text is trimmed but the password is sent exactly as typed.
            API.APIAgent.CreateInstance().ConnectBind(Data.DataShare.Read("Type") as string, Data.DataShare.Read("Auth") as string, account.Text.Trim(),
                passwd.Password, Data.DataStore.Read<string>("AccessToken"), () =>
                {
                    Services.GlobalLoading.Instance.IsLoading = true;
                }, ConnectBindReceived, (error) =>
                {
                    Utils.UIDispatcher.BeginInvoke(() =>
                    {
                        Services.GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                });
        }

        /// <summary>
        /// connect/bind
        /// </summary>
        /// <param name="result"></param>
        private void ConnectBindReceived(string result)
        {
            // Loading is turned off first whatever the outcome; on success, ConnectLogin's start
            // callback turns it back on for the second request.
            Utils.UIDispatcher.BeginInvoke(() =>
            {
                Services.GlobalLoading.Instance.IsLoading = false;
            });
            Model.ErrorMsg errorMsg = Utils.JsonUtil.Parse<Model.ErrorMsg>(result);
            // Success is recognised only by an exact match of the Message text; a null parse
            // result or any other message goes to the error branch.
            if (errorMsg != null && "绑定成功".Equals(errorMsg.Message))
            {
                ConnectLogin();
            }
            else
            {
                // A reply that does not parse as ErrorMsg produces no toast. Otherwise the Error
                // code is mapped to a specific message, and unknown codes get a generic
                // bind-failure text.
                if (errorMsg != null)
                {
                    Utils.UIDispatcher.BeginInvoke(() =>
                    {
                        if ("invalid_auth".Equals(errorMsg.Error))
                        {
                            Utils.ToastHelper.Show("auth错误");
                        }
                        else if ("invalid_username_password".Equals(errorMsg.Error))
                        {
                            Utils.ToastHelper.Show("用户名/密码错误");
                        }
                        else if ("bound_to_another_account".Equals(errorMsg.Error))
                        {
                            Utils.ToastHelper.Show("已经被其它星购帐号绑定过了");
                        }
                        else
                        {
                            Utils.ToastHelper.Show("绑定失败");
                        }
                    });
                }
            }
        }

        /// <summary>
        /// connect/login
        /// </summary>
        private void ConnectLogin()
        {
            API.APIAgent.CreateInstance().ConnectLogin(Data.DataShare.Read("Type") as string, Data.DataShare.Read("Auth") as string,
                Data.DataStore.Read<string>("AccessToken"), () =>
                {
                    // Unlike the other start callbacks in this file, this one dispatches to the UI
                    // thread before setting the loading indicator.
                    Utils.UIDispatcher.BeginInvoke(() =>
                    {
                        Services.GlobalLoading.Instance.IsLoading = true;
                    });
                }, result =>
                {
                    // Login counts as successful only when the reply parses to an Account with a
                    // non-null User. The id and nickname are written to DataStore on the
                    // callback's thread, before the UI-thread navigation.
                    Model.Account account = JsonUtil.Parse<Model.Account>(result);
                    if (account != null && account.User != null)
                    {
                        Data.DataStore.Write<string>("UserId", account.User.UserId);
                        Data.DataStore.Write<string>("NickName", account.User.NickName);
                        Utils.UIDispatcher.BeginInvoke(() =>
                        {
                            Services.GlobalLoading.Instance.IsLoading = false;
                            NavigationService.Navigate(new Uri("/Views/MainView.xaml", UriKind.RelativeOrAbsolute));
                        });
                    }
                    else
                    {
                        Utils.UIDispatcher.BeginInvoke(() =>
                        {
                            Services.GlobalLoading.Instance.IsLoading = false;
                            ToastHelper.Show("绑定失败");
                        });
                    }
                }, (error) =>
                {
                    Utils.UIDispatcher.BeginInvoke(() =>
                    {
                        Services.GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                });
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // Email and password are both checked in trimmed form, so a whitespace-only value is
            // rejected for either field.
            this.Focus();
            if (string.IsNullOrEmpty(account.Text.Trim()))
            {
                ToastHelper.Show("邮箱不能为空");
                return;
            }
            if (string.IsNullOrEmpty(passwd.Password.Trim()))
            {
                ToastHelper.Show("密码不能为空");
                return;
            }
            ConnectBind();
        }
    }
}
