/*
 * Shows one post, whose id comes from shared data, with its comment list, and offers like, comment
 * and two social-share actions on the application bar. The constructor builds a disabled bar and
 * then starts two asynchronous requests. The post request fills the Twitter field and enables the
 * bar. The comment request fills allReplyList with its first page, and later pages are appended as
 * the scroll viewer nears its bottom, with offset and isGettingReply keeping that paging in order.
 * Server callbacks parse JSON and send UI work through UIDispatcher.BeginInvoke, turning the
 * shared GlobalLoading indicator on and off around most requests.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Coding4Fun.Phone.Controls;
using Pelretix.API;
using Pelretix.Converters;
using Pelretix.Data;
using Pelretix.Extensions;
using Pelretix.Model;
using Pelretix.Services;
using Pelretix.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Linq;

namespace Pelretix.Views
{
	public partial class DanbaoView : PhoneApplicationPage
	{
		// 第三方授权 url
		private const string WEIBO_LOGIN_URL = "http://api.example/2.0/connect/auth?type=weibo";
		/// <summary>
		/// This is passed as the url query parameter to the web login page when a Qzone share
		/// reports not_connected or invalid_auth; the Weibo constant above plays the same role for
		/// Weibo shares.
		/// </summary>
		private const string QZONE_LOGIN_URL = "http://api.example/2.0/connect/auth?type=qzone"; // Qzone Login netconnect url


		// 构造函数
		public DanbaoView()
		{
			// This must run first so that scrollViewer, danbaoControl and replyList exist before
			// any handler or callback touches them.
			InitializeComponent();

            // The bar has to exist before the post response is handled, because
            // TwitterShowReceived reads ApplicationBar.Buttons.
            this.InitApplicationBar();

            // Both requests below send this id; if the shared value is missing or is not a string,
            // the as cast yields null and null is what gets sent.
            this.twitterId = DataShare.Read("TwitterId") as string;

            // Both requests start without waiting on each other, so the post and the first comment
            // page can arrive in either order.
            TwitterShow(); // 后续在回调中处理
            TwitterReplyAll();

            this.Loaded += (sender, e) =>
            {
                // The scroll bar is looked up only after Loaded, because the scroll viewer's
                // template parts are not yet in the visual tree while the constructor runs.
                this.InitScrollEventHandler();
            };
		}

        private void InitScrollEventHandler()
        {
            // The vertical bar is chosen by Orientation, since the template can also hold a
            // horizontal bar.
            var verticalBars = this.scrollViewer.GetVisualChildCollection<ScrollBar>();
            var verticalBar = verticalBars.FirstOrDefault(x => x.Orientation == System.Windows.Controls.Orientation.Vertical);
            // If no vertical bar is found, paging never triggers and only the first comment page
            // is ever shown.
            if (verticalBar != null)
            {
                verticalBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.VerticalScrollBar_ValueChanged);
            }
        }
        
        /// <summary>
        /// This loads the next page when the thumb is within 5 units of Maximum: with Maximum 800,
        /// a value of 795 triggers a load and 794 does not. isGettingReply keeps the stream of
        /// ValueChanged events during one fetch from starting further requests.
        /// </summary>
        private void VerticalScrollBar_ValueChanged(object sender, RoutedEventArgs e)
        {
            var verticalBar = (ScrollBar)sender;
            // GetValue returns object, so both values are checked for null before they are unboxed
            // to double.
            var currentValue = verticalBar.GetValue(RangeBase.ValueProperty);
            var maximum = verticalBar.GetValue(RangeBase.MaximumProperty);
            if (currentValue != null && maximum != null)
            {
                var valueDouble = (double)currentValue;
                var maximumDouble = (double)maximum - 5;
                if (valueDouble >= maximumDouble && this.isGettingReply == false)
                {
                    this.TwitterReplyAll();
                }
            }
        }

		/// <summary>
		/// The post shown on this page stays null until TwitterShowReceived stores the first
		/// returned item. The bar buttons that read it stay disabled until then.
		/// </summary>
		private Twitter Twitter;
		/// <summary>
		/// This and feedReplyList are filled by GetTwitterReplyTaobao and GetTwitterReplyFeed and
		/// read by ShowReplyList.
		/// </summary>
		private TwitterList taobaoReplyList = null;
		private TwitterList feedReplyList = null;
        /// <summary>
        /// This holds every comment page loaded so far plus replies the user added locally;
        /// ShowAllReplyList draws it.
        /// </summary>
        private TwitterList allReplyList = null;
		private string twitterId = null;
        /// <summary>
        /// This is the start index of the next comment page. It begins at 0 and grows by 20 only
        /// when a page returns data, so after an empty page the same offset is requested again on
        /// the next scroll.
        /// </summary>
        private int offset = 0;
        /// <summary>
        /// This is true from a page request's start callback until its success or error callback
        /// runs.
        /// </summary>
        private bool isGettingReply = false;
		/// <summary>
		/// This and the Qzone name select the target network in ConnectShare.
		/// </summary>
		private static readonly string WEIBO_SNS_NAME = "weibo";
		private static readonly string QZONE_SNS_NAME = "qzone";

		/// <summary>
		/// Twitter Show
		/// </summary>
		private void TwitterShow()
		{
			// The request sends the stored access token. The start callback sets the loading flag
			// without dispatching, the error path dispatches to hide the flag and show the
			// message, and success goes to TwitterShowReceived.
			APIAgent.CreateInstance().TwitterShow(this.twitterId, DataStore.Read<string>("AccessToken"), () => {
				GlobalLoading.Instance.IsLoading = true; // 显示上层进度条
            }, this.TwitterShowReceived, (string error) => {
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show(error);
                });
			});
		}
		private void TwitterShowReceived(string result)
		{
			// Parsing runs on the callback's thread, and only the UI changes below are dispatched.
			var twitterList = JsonUtil.Parse<TwitterList>(result);
			UIDispatcher.BeginInvoke(() => {
                // A null, empty or unparsable response leaves Twitter null and the bar disabled,
                // but the loading indicator is still hidden below.
                if (twitterList != null && twitterList.Data != null && twitterList.Data.Length > 0)
                {
                    Twitter = twitterList.Data[0];
                    this.danbaoControl.AddChildView(Twitter);
                    // Index 0 is the like button because InitApplicationBar adds it first, so
                    // reordering the buttons there breaks this lookup and the ones in the like
                    // handlers.
                    var likeButton = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                    // Buttons are enabled only here, after Twitter is set. That is why the click
                    // handlers can read Twitter without checking it for null.
                    foreach (ApplicationBarIconButton button in this.ApplicationBar.Buttons)
                    {
                        button.IsEnabled = true;
                    }

                    // BeautyMe tells whether the current user already likes the post. It picks the
                    // icon here, and in the like click handler it decides between add and delete.
                    if (Twitter.BeautyMe)
                    {
                        likeButton.IconUri = new Uri("/Resource/ico_heart.png", UriKind.Relative);
                    }
                    else
                    {
                        likeButton.IconUri = new Uri("/Resource/ico_like.png", UriKind.Relative);
                    }
                }
                GlobalLoading.Instance.IsLoading = false; // 隐藏上层进度条
			});
		}

		/// <summary>
		/// Twitter Reply All 总评论
		/// </summary>
		private void TwitterReplyAll()
		{
            // This requests one page starting at offset. The flag is set in the start callback and
            // cleared on both success and error, so a failed page can be retried by scrolling to
            // the bottom again.
            APIAgent.CreateInstance().TwitterReplyAll(this.twitterId, this.offset, DataStore.Read<string>("AccessToken"), () =>
            {
                this.isGettingReply = true;
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = true; // 显示上层进度条
                });
            }, TwitterReplyAllReceived, (string error) =>
            {
                this.isGettingReply = false;

                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false; // 隐藏上层进度条
                    ToastHelper.Show(error);
                });
            });
		}
		private void TwitterReplyAllReceived(string result)
		{
            // The flag is cleared before parsing, so the next scroll can fetch even if this
            // response turns out empty or unparsable.
            this.isGettingReply = false;
            var replyList = JsonUtil.Parse<TwitterList>(result);
            if (replyList != null && replyList.Data != null && replyList.Data.Length > 0)
            {
                // At offset 0 the page replaces allReplyList outright, which also discards a reply
                // that ShowReplyDialog inserted before the first page arrived.
                if (this.offset == 0)
                {
                    this.allReplyList = replyList;
                }
                else 
                {
                    // Later pages go after the items already held: 20 held plus 20 arriving gives
                    // 40 items, and offset then moves from 20 to 40.
                    var list = new List<Twitter>(this.allReplyList.Data);
                    list.AddRange(new List<Twitter>(replyList.Data));
                    this.allReplyList.Data = list.ToArray(); 
                }

                this.offset += 20;
            }
            
            // The list is redrawn even when the page was empty, so an empty first page shows the
            // no-comment text.
            UIDispatcher.BeginInvoke(() =>
            {
                GlobalLoading.Instance.IsLoading = false; // 隐藏上层进度条
                this.ShowAllReplyList();
            });
		}

		// ApplicationBar 事件
		private void InitApplicationBar()
		{
			// The bar gets four buttons in a fixed order: like, comment, Weibo share and Qzone
			// share. Each starts disabled, and each click first checks for login, going to the
			// login page and stopping when no user id is stored.
			var bar = new ApplicationBar();
			this.ApplicationBar = bar;
			bar.IsVisible = true;
			bar.Opacity = 0.8;
			bar.BackgroundColor = new System.Windows.Media.Color() { A = 0xff, R = 0xff, G = 0x66, B = 0x99 };

			// 添加喜欢
			var likeButton = new ApplicationBarIconButton(new Uri("/Resources/ico_like_gray.png", UriKind.Relative));
			likeButton.Text = "喜欢";
			bar.Buttons.Add(likeButton);
			// This replaces the icon given to the constructor; TwitterShowReceived sets it again
			// from BeautyMe once the post arrives.
			likeButton.IconUri = new Uri("/Resource/ico_like.png", UriKind.Relative);
			likeButton.IsEnabled = false;
			likeButton.Click += (sender, e) => {
                if (!IsUserLogin())
                {
                    this.NavigationService.Navigate(new Uri("/Views/LoginView.xaml", UriKind.RelativeOrAbsolute));
                    return;
                }

                // A tap removes an existing like or adds a new one. BeautyMe and the count change
                // only after the server answers, in the received handlers.
                if (this.Twitter.BeautyMe)
                {
                    this.LikeDelete();
                }
                else
                {
                    this.LikeAdd();
                }
			};

			// 添加评论
			var replyButton = new ApplicationBarIconButton(new Uri("/Resource/ico_footer_comment.png", UriKind.Relative));
			replyButton.Text = "评论";
			bar.Buttons.Add(replyButton);
			replyButton.IsEnabled = false;
			replyButton.Click += (sender, e) => {
                if (!IsUserLogin())
                {
                    this.NavigationService.Navigate(new Uri("/Views/LoginView.xaml", UriKind.RelativeOrAbsolute));
                    return;
                }

				ShowReplyDialog();
			};

			// 新浪分享
			var sinaButton = new ApplicationBarIconButton(new Uri("/Resource/ico_footer_sina.png", UriKind.Relative));
			sinaButton.Text = "新浪分享";
			bar.Buttons.Add(sinaButton);
			sinaButton.IsEnabled = false;
			sinaButton.Click += (sender, e) => {
                if (!IsUserLogin())
                {
                    this.NavigationService.Navigate(new Uri("/Views/LoginView.xaml", UriKind.RelativeOrAbsolute));
                    return;
                }

                // This shares the post to Weibo with empty values for the two string arguments;
                // the success callback gets the raw JSON response.
                APIAgent.CreateInstance().ConnectShare(DanbaoView.WEIBO_SNS_NAME, this.Twitter.TwitterId, DataStore.Read<string>("AccessToken"), String.Empty, String.Empty, () => {
                    GlobalLoading.Instance.IsLoading = true;
                },
                (string result) =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ErrorMsg errorMsg = JsonUtil.Parse<ErrorMsg>(result);
                        // Success is recognised only by an exact match on the message text. A
                        // response with another message and no error shows nothing.
                        if (errorMsg != null && errorMsg.Message != null && errorMsg.Message.Equals("分享成功"))
                        {
                            ToastHelper.Show("分享成功");
                        }
                        else if (errorMsg != null && errorMsg.Error != null)
                        {
                            // Only these two error codes lead anywhere: the web login page opens
                            // with the Weibo auth url as its url parameter. Other errors are
                            // silent.
                            if (errorMsg.Error.Equals("not_connected")
                                || errorMsg.Error.Equals("invalid_auth"))
                            {
                                this.NavigationService.Navigate(new Uri("/Views/WebLoginRegisterView.xaml?url=" + WEIBO_LOGIN_URL, UriKind.Relative));
                            }
                        }
                    });
                }, (string error) =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                });
			};

			// Qzone分享
			var qzoneButton = new ApplicationBarIconButton(new Uri("/Resource/ico_footer_qzone.png", UriKind.Relative));
			qzoneButton.Text = "qzone分享";
			bar.Buttons.Add(qzoneButton);
			qzoneButton.IsEnabled = false;
			qzoneButton.Click += (sender, e) => {
                if (!IsUserLogin())
                {
                    this.NavigationService.Navigate(new Uri("/Views/LoginView.xaml", UriKind.RelativeOrAbsolute));
                    return;
                }

                // This follows the same flow as the Weibo share, with the Qzone name and, on
                // not_connected or invalid_auth, the Qzone auth url.
                APIAgent.CreateInstance().ConnectShare(DanbaoView.QZONE_SNS_NAME, Twitter.TwitterId, DataStore.Read<string>("AccessToken"), String.Empty, String.Empty, () => {
                    GlobalLoading.Instance.IsLoading = true;
                }, (string result) =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ErrorMsg errorMsg = JsonUtil.Parse<ErrorMsg>(result);
                        if (errorMsg != null && errorMsg.Message != null && errorMsg.Message.Equals("分享成功"))
                        {
                            ToastHelper.Show("分享成功");
                        }
                        else if (errorMsg != null && errorMsg.Error != null)
                        {
                            if (errorMsg.Error.Equals("not_connected")
                                || errorMsg.Error.Equals("invalid_auth"))
                            {
                                this.NavigationService.Navigate(new Uri("/Views/WebLoginRegisterView.xaml?url=" + QZONE_LOGIN_URL, UriKind.Relative));
                            }
                        }
                    });
                }, (string error) =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                });
			};
		}

		/// <summary>
		/// 添加喜欢
		/// </summary>
		private void LikeAdd()
		{
			// This has an empty start callback, so no loading indicator is shown; the reply goes
			// to LikeAddReceived and failures are shown as a toast.
			APIAgent.CreateInstance().LikeAdd(this.Twitter.TwitterId, DataStore.Read<string>("AccessToken"), () => {
            }, this.LikeAddReceived, (string error) => {
                UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
			});
		}
		private void LikeAddReceived(string result)
		{
			ErrorMsg errorMsg = JsonUtil.Parse<ErrorMsg>(result);
			UIDispatcher.BeginInvoke(() => {
				// Any Error field counts as failure. The toast shows Message when present and
				// Error otherwise, and the local like state is left unchanged.
				if (errorMsg != null && errorMsg.Error != null)
				{
					ToastHelper.Show(errorMsg.Message ?? errorMsg.Error);
					return;
				}
				ToastHelper.Show("添加喜欢成功");
				var likeButton = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
				likeButton.IconUri = new Uri("/Resource/ico_heart.png", UriKind.Relative);
				// CountLike is held as text, and a null or empty value counts as 0, so an empty
				// count becomes "1" and "7" becomes "8".
				int num = 0;
				if (!String.IsNullOrEmpty(this.Twitter.CountLike))
				{
					num = Int32.Parse(this.Twitter.CountLike);
				}
				this.Twitter.CountLike = (++num).ToString();
				this.Twitter.BeautyMe = true;
				// The number shown in danbaoControl is set by hand so it matches the updated
				// count.
				this.danbaoControl.heartNum.Text = this.Twitter.CountLike;
			});
		}

		/// <summary>
		/// 删除喜欢
		/// </summary>
		private void LikeDelete()
		{
			// This mirrors LikeAdd, with no loading indicator; the reply goes to
			// LikeDeleteReceived.
			APIAgent.CreateInstance().LikeDelete(this.Twitter.TwitterId, DataStore.Read<string>("AccessToken"), () => {
            }, this.LikeDeleteReceived, (string error) => {
                UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
			});
		}
		private void LikeDeleteReceived(string result)
		{
			ErrorMsg errorMsg = JsonUtil.Parse<ErrorMsg>(result);
			UIDispatcher.BeginInvoke(() => {
				if (errorMsg != null && errorMsg.Error != null)
				{
					ToastHelper.Show(errorMsg.Message ?? errorMsg.Error);
					return;
				}
				ToastHelper.Show("删除喜欢成功");
				var likeButton = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
				likeButton.IconUri = new Uri("/Resource/ico_like.png", UriKind.Relative);
				// The stored count text is parsed and lowered by one, so "8" becomes "7".
				int num = Int32.Parse(this.Twitter.CountLike);
				this.Twitter.CountLike = (--num).ToString();
				this.Twitter.BeautyMe = false;
				this.danbaoControl.heartNum.Text = this.Twitter.CountLike;
			});
		}

		/// <summary>
		/// 弹出回复窗口
		/// </summary>
		private void ShowReplyDialog()
		{
			// This prompts for text, puts a local copy of the reply at the top of the list and
			// redraws before the request is sent, so the reply shows at once.
			InputPrompt inputPrompt = new InputPrompt() {
				Title = "输入评论"
			};
			inputPrompt.Completed += (object sender, PopUpEventArgs<string, PopUpResult> e) => {
				string content = e.Result;
				// A cancelled prompt or empty text does nothing and sends no request.
				if (String.IsNullOrEmpty(content))
				{
					return;
				}

				var twitter = new Twitter();
				// A non-empty TwitterCreateTime lets the check in ShowAllReplyList pass, so a time
				// line is drawn for the local entry through the converter.
				twitter.TwitterCreateTime = "1";
				// The local author is built from the stored avatar and nickname, so it matches the
				// signed-in user's profile data.
				twitter.Author = new User() {
					AvatarC = DataStore.Read<string>("AvatarA"),
					NickName = DataStore.Read<string>("NickName")
				};
				twitter.Content = content;
				// With an existing list the new reply goes to index 0. Otherwise a one-item list
				// is created, so the redraw shows the reply instead of the no-comment text.
				if (allReplyList != null && allReplyList.Data != null
						&& allReplyList.Data.Count() > 0)
				{
					var lst = new List<Twitter>(allReplyList.Data);
					lst.Insert(0, twitter);
					allReplyList.Data = lst.ToArray();
				}
				else
				{
					allReplyList = new TwitterList();
					allReplyList.Data = new Twitter[1];
					allReplyList.Data[0] = twitter;
				}
				
				ShowAllReplyList();
				// The local entry stays in the list whatever the server answers.
				Reply(content);
			};
			inputPrompt.Show();
		}

		/// <summary>
		/// Add a Reply
		/// </summary>
		private void Reply(string content)
		{
			// The reply is addressed to the post's author id and the post id. A toast appears only
			// when the message equals the exact success text; any other response just hides the
			// indicator.
			APIAgent.CreateInstance().TwitterReply(content, this.Twitter.Author.UserId, this.Twitter.TwitterId, DataStore.Read<string>("AccessToken"), () => {
				GlobalLoading.Instance.IsLoading = true;
            }, (string result) => {
                ErrorMsg errorMsg = JsonUtil.Parse<ErrorMsg>(result);

                UIDispatcher.BeginInvoke(() =>
                {
                    if (errorMsg != null && "回复成功".Equals(errorMsg.Message))
                    {
                        ToastHelper.Show("回复成功");
                    }
                    GlobalLoading.Instance.IsLoading = false;
                });
			}, (string error) => {
                UIDispatcher.BeginInvoke(() =>
                {
                    ToastHelper.Show(error);
                    GlobalLoading.Instance.IsLoading = false;
                });
			});
		}

        /// <summary>
        /// Twitter reply_taobao.
        /// </summary>
		private void GetTwitterReplyTaobao()
		{
			// The feed request runs after this one on both success and error, so the two sets load
			// one after the other, and the feed response is what triggers ShowReplyList.
			APIAgent.CreateInstance().TwitterReplyTaobao(this.twitterId, DataStore.Read<string>("AccessToken"), () => {
				GlobalLoading.Instance.IsLoading = true;
            }, (string result) => {
                // This is stored before the feed request starts, so ShowReplyList can read it once
                // the feed data arrives.
                this.taobaoReplyList = JsonUtil.Parse<TwitterList>(result);
                
                GetTwitterReplyFeed();
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false;
                });
            }, (string error) => {
                UIDispatcher.BeginInvoke(() => {
                    GlobalLoading.Instance.IsLoading = false;
				});
                GetTwitterReplyFeed();
			});
		}

        /// <summary>
        /// Twitter reply_feed
        /// </summary>
		private void GetTwitterReplyFeed()
		{
			// A successful response stores feedReplyList and then draws both sets on the UI
			// thread; an error only hides the indicator and shows the message.
			APIAgent.CreateInstance().TwitterReplyFeed(this.twitterId, DataStore.Read<string>("AccessToken"), () => {
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = true;
                });

            }, (string result) => {
				this.feedReplyList = JsonUtil.Parse<TwitterList>(result);
                UIDispatcher.BeginInvoke(() =>
                {
                    this.ShowReplyList();
                    GlobalLoading.Instance.IsLoading = false;
                });
            }, (string error) => {
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show(error);
                });
			});
		}
		/// <summary>
		/// This draws up to two sections. Each has a heading, a top image and a panel with the mid
		/// image as its background, holding a nickname and content block for each reply, with a
		/// bottom image at the end.
		/// </summary>
		private void ShowReplyList()
		{
			// 无评论时
			if ((this.taobaoReplyList == null || this.taobaoReplyList.Data == null
			        || this.taobaoReplyList.Data.Length <= 0) && (this.feedReplyList == null
			                || this.feedReplyList.Data == null || this.feedReplyList.Data.Length <= 0))
			{
				var txt = new TextBlock();
				txt.Text = "暂时没有评论";
				txt.Foreground = new SolidColorBrush(Color.FromArgb(0xff,102, 102, 102));
				this.replyList.Children.Add(txt);
				return;
			}
			// Clearing happens only after the emptiness check, so the sections below are always
			// drawn into an empty panel.
			this.replyList.Children.Clear();

            // 淘宝评论
			if (this.taobaoReplyList != null && this.taobaoReplyList.Data != null
			        && this.taobaoReplyList.Data.Length > 0)
			{
				var head = new TextBlock();
				head.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0x68, 0x99));
				head.Text = "入手评论";
				head.FontSize = 30;
				this.replyList.Children.Add(head);

				var top = new BitmapImage();
				top.UriSource = new Uri("/Resource/box_top.png",UriKind.Relative);

				var topImage = new Image();
				topImage.Width = 436;
				topImage.Height = 20;
				topImage.Source = top;
				this.replyList.Children.Add(topImage);

				var middle = new StackPanel();
				middle.Orientation = System.Windows.Controls.Orientation.Vertical;

				var middleImg = new BitmapImage();
				middleImg.UriSource = new Uri("/Resource/box_mid.png",UriKind.Relative);

				middle.Background = new ImageBrush() { ImageSource = middleImg };

				foreach (var reply in this.taobaoReplyList.Data)
				{
					var nickName = new TextBlock();
					nickName.Text = reply.Author.NickName;
					nickName.FontSize = 25;
					nickName.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 88, 88, 88));
					nickName.Width = 400;
					nickName.Height = 30;
					nickName.Margin = new Thickness(0, 20, 0, 0);
					middle.Children.Add(nickName);
					var content = new TextBlock();
					content.TextWrapping = TextWrapping.Wrap;
					content.Width = 400;
					content.FontSize = 20;
					content.Foreground = new SolidColorBrush(Color.FromArgb(0xff,128, 128, 128));
					content.Text = reply.Content;
					middle.Children.Add(content);
					// Here a time line is added only for replies with a non-empty time; the feed
					// section below adds one for every reply.
					if (!String.IsNullOrEmpty(reply.TwitterCreateTime))
					{
						var createTime = new TextBlock();
						// The value converter is called directly, with null for the target type,
						// parameter and culture.
						createTime.Text = new TwitterCreateTime2String().Convert(reply.TwitterCreateTime, null, null, null) as String;
						middle.Children.Add(createTime);
					}
				}

                var bottom = new BitmapImage();
                bottom.UriSource = new Uri("/Resource/box_bottom.png", UriKind.Relative);

                var bottomimage = new Image();
                bottomimage.Source = bottom;
				middle.Children.Add(bottomimage);
				this.replyList.Children.Add(middle);
			}

			// 用户评论
			if (this.feedReplyList != null && this.feedReplyList.Data != null
			        && this.feedReplyList.Data.Length > 0)
			{
				var head = new TextBlock();
				head.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0x68, 0x99));
				head.Text = "站内评论";
				head.FontSize = 25;
				this.replyList.Children.Add(head);

				var top = new BitmapImage();
				top.UriSource = new Uri("/Resource/box_top.png",UriKind.Relative);

				var topImage = new Image();
				topImage.Height = 20;
				topImage.Width = 436;
				topImage.Source = top;

				this.replyList.Children.Add(topImage);

				var middle = new StackPanel();
				var middleimage = new BitmapImage();
				middleimage.UriSource = new Uri("/Resource/box_mid.png",UriKind.Relative);

				middle.Orientation = System.Windows.Controls.Orientation.Vertical;
				middleimage.UriSource = new Uri("/Resource/box_mid.png",UriKind.Relative);
				middle.Background = new ImageBrush() { ImageSource = middleimage };

				foreach (var reply in this.feedReplyList.Data)
				{
					var nickName = new TextBlock();
					nickName.Text = reply.Author.NickName;
					nickName.FontSize = 22;
					nickName.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 88, 88, 88));
					nickName.Width = 400;
					nickName.Margin = new Thickness(0, 15, 0, 0);
					middle.Children.Add(nickName);
					var content = new TextBlock();
					content.TextWrapping = TextWrapping.Wrap;
					content.Width = 400;
					content.FontSize = 20;
					content.Foreground = new SolidColorBrush(Color.FromArgb(0xff,128, 128, 128));
					content.Text = reply.Content;
					content.Margin = new Thickness(0, 5, 0, 0);
					middle.Children.Add(content);
					var createTime = new TextBlock();
					createTime.Text = new TwitterCreateTime2String().Convert(reply.TwitterCreateTime, null, null, null) as String;
					createTime.Width = 400;
					createTime.Height = 25;
					createTime.Margin = new Thickness(0, 5, 0, 0);
					middle.Children.Add(createTime);
				}

                var bottom = new BitmapImage();
                bottom.UriSource = new Uri("/Resource/box_bottom.png",UriKind.Relative);

                var bottomimage = new Image();
                bottomimage.Source = bottom;
				middle.Children.Add(bottomimage);
				this.replyList.Children.Add(middle);
			}
		}

        /// <summary>
        /// This rebuilds the whole panel from allReplyList on every call, so each new page redraws
        /// every reply loaded so far.
        /// </summary>
        private void ShowAllReplyList()
        {
            // 无评论时
            if (this.allReplyList == null
                    || this.allReplyList.Data == null || this.allReplyList.Data.Length <= 0)
            {
                var txt = new TextBlock();
                txt.Text = "暂时没有评论";
                txt.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 102, 102, 102));
                // Clearing first means the no-comment text replaces whatever was drawn before,
                // instead of being added after it.
                this.replyList.Children.Clear();
                this.replyList.Children.Add(txt);
                return;
            }

            this.replyList.Children.Clear();

            if (this.allReplyList != null && this.allReplyList.Data != null
			        && this.allReplyList.Data.Length > 0)
			{
				var head = new TextBlock();
				head.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0x68, 0x99));
				head.Text = "入手评论";
				head.FontSize = 30;
				this.replyList.Children.Add(head);

				var top = new BitmapImage();
				top.UriSource = new Uri("/Resource/box_top.png",UriKind.Relative);

				var topImage = new Image();
				topImage.Width = 436;
				topImage.Height = 20;
				topImage.Source = top;

				
				this.replyList.Children.Add(topImage);

				var middle = new StackPanel();
				middle.Orientation = System.Windows.Controls.Orientation.Vertical;

				var middleImg = new BitmapImage();
				middleImg.UriSource = new Uri("/Resource/box_mid.png",UriKind.Relative);

				middle.Background = new ImageBrush() { ImageSource = middleImg };

				foreach (var reply in this.allReplyList.Data)
				{
					var nickName = new TextBlock();
					nickName.Text = reply.Author.NickName;
					nickName.FontSize = 25;
					nickName.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 88, 88, 88));
					nickName.Width = 400;
					nickName.Height = 30;
					nickName.Margin = new Thickness(0, 20, 0, 0);
					middle.Children.Add(nickName);
					var content = new TextBlock();
					content.TextWrapping = TextWrapping.Wrap;
					content.Width = 400;
					content.FontSize = 20;
					content.Foreground = new SolidColorBrush(Color.FromArgb(0xff,128, 128, 128));
					content.Text = reply.Content;
					middle.Children.Add(content);
					// Entries with an empty time get no time line; the local reply from
					// ShowReplyDialog always gets one, because its time is set.
					if (!String.IsNullOrEmpty(reply.TwitterCreateTime))
					{
						var createTime = new TextBlock();
						createTime.Margin = new Thickness(20, 0, 0, 0);
						createTime.Text = new TwitterCreateTime2String().Convert(reply.TwitterCreateTime, null, null, null) as String;
						middle.Children.Add(createTime);
					}
				}

                var bottom = new BitmapImage();
                bottom.UriSource = new Uri("/Resource/box_bottom.png",UriKind.Relative);

                var bottomimage = new Image();
                bottomimage.Source= bottom;

				middle.Children.Add(bottomimage);
				this.replyList.Children.Add(middle);
            }
        }

        /// <summary>
        /// 判断是否已经登录
        /// </summary>
        private bool IsUserLogin()
        {
            // The user counts as logged in when a non-empty UserId is stored; the access token is
            // not checked.
            return !String.IsNullOrEmpty(DataStore.Read<string>("UserId"));
        }
	}
}
