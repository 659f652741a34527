/*
 * Code-behind for a one-to-one message thread. Its application bar's send button opens an input
 * prompt. The entered text becomes a PrivateMessage filled from the local user's stored profile,
 * which is appended to the view model's Messages and then sent. Scrolling to the end of the talk
 * box loads more of the thread through PrivateMsgTalkList unless isGetNew shows a load in
 * progress. The isInputShowing flag is set after Show and cleared in Completed, so the send button
 * does not open a second prompt while one is up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Pelretix.ViewModel;
using Pelretix.Services;
using Microsoft.Phone.Controls;
using Pelretix.Extensions;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Shell;
using Pelretix.Model;
using Pelretix.Data;

namespace Pelretix.Views
{
    public partial class PrivateTalkMessageView : PhoneApplicationPage
    {
        public PrivateTalkMessageView()
        {
            InitializeComponent();
            InitApplicationBar();
            // Same paging guard as the list page: while isGetNew is true, scrolling to the bottom
            // requests nothing.
            talkBox.RegisterScrollBottomHandler((s, e) =>
            {
                if (PrivateTalkMessageViewModel.isGetNew == false)
                {
                    PrivateTalkMessageViewModel.PrivateMsgTalkList();
                }
            });
        }
        private void InitApplicationBar()
        {
            ApplicationBar appbar = new ApplicationBar();
            this.ApplicationBar = appbar;
            appbar.Opacity = 0.8;
            appbar.IsVisible = true;
            appbar.BackgroundColor = Color.FromArgb(0xff, 0xff, 0x66, 0x99);

            ApplicationBarIconButton send = new ApplicationBarIconButton(new Uri("/Resource/ico_footer_comment.png", UriKind.Relative));
            send.Text = "发送";
            appbar.Buttons.Add(send);
            send.Click += (sender, e) =>
            {
                if (this.isInputShowing == false)
                    ShowReplyDialog();
            };
        }

        /// <summary>
        /// This flag is true from Show until the prompt's Completed fires, and the send button
        /// checks it.
        /// </summary>
        private bool isInputShowing = false;
        InputPrompt input;
        private void ShowReplyDialog()
        {
            // A fresh prompt and handler are created for each open, so Completed handlers do not
            // accumulate on one instance.
            input = new InputPrompt();
            input.Title = "回复";
            input.Completed += (sender, e) =>
            {
                this.isInputShowing = false;
                // Cancelled or empty input only resets the flag and sends nothing.
                if (string.IsNullOrEmpty(e.Result)) return;

                if (e.Result != null)
                {
                    PrivateMessage pmsg = new PrivateMessage();
                    pmsg.FromAvatar = DataStore.Read<string>("AvatarA");
                    pmsg.FromNickname = DataStore.Read<string>("NickName");
                    pmsg.FromUserId = DataStore.Read<string>("UserId");
                    pmsg.MessageContent = e.Result;
                    // The recipient is the other party as held by the view model, not anything
                    // typed in the prompt.
                    pmsg.ToUserId = PrivateTalkMessageViewModel.herUserId;
					Random random = new Random();
					// The id suffix is NextDouble scaled to the range 0 to 100 and formatted as
					// text; for example, 0.5 gives the suffix "50", appended to the stored user
					// id.
					string suffix = Convert.ToString(random.NextDouble() * 100);
                    pmsg.MessageId = DataStore.Read<string>("UserId") + suffix;
                    pmsg.MessageTime = "1";
                    // The message is added to Messages before the send call, so it appears in the
                    // thread straight away.
                    PrivateTalkMessageViewModel.Messages.Add(pmsg);
                    PrivateTalkMessageViewModel.PrivateMsgSend(pmsg);
                }
            };
            input.Show();
            this.isInputShowing = true;
        }

        private PrivateTalkMessageViewModel PrivateTalkMessageViewModel
        {
            get
            {
                return DataContext as PrivateTalkMessageViewModel;
            }
        }
    }
}
