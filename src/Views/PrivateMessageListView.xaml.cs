/*
 * Code-behind for a list of private-message conversations. When the list scrolls to its end, it
 * asks the view model for another page. It deletes a conversation by its sender id. On tap, it
 * hands the sender's id and nickname to PrivateTalkMessageView through DataShare and then
 * navigates there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Pelretix.Model;
using Pelretix.ViewModel;
using Pelretix.Data;
using Pelretix.Extensions;

namespace Pelretix.Views
{
    public partial class PrivateMessageListView : PhoneApplicationPage
    {
        public PrivateMessageListView()
        {
            InitializeComponent();
            // The isGetNew check stops a second page request from starting while one is still
            // running.
            lbx.RegisterScrollBottomHandler((s, e) =>
            {
                if (PrivateMessageListViewModel.isGetNew == false)
                {
	                PrivateMessageListViewModel.GetPrivateMsgList();
	            }
            });   
        }
        private void DelItem(object sender,RoutedEventArgs e)
        {            
            // The tapped Grid's DataContext is the bound PrivateMessage row, and its FromUserId is
            // what identifies the conversation to delete.
            var msg = (sender as Grid).DataContext as PrivateMessage;
            PrivateMessageListViewModel.PrivateMsgDeleteMsg(msg.FromUserId);
        }

        private void TapItem(object sender,System.Windows.Input.GestureEventArgs e)
        {
            var msg = (sender as Grid).DataContext as PrivateMessage;
            // Both keys are written before Navigate so the next page can read them.
            DataShare.Write("UserId",msg.FromUserId);
            DataShare.Write("NickName", msg.FromNickname);
            NavigationService.Navigate(new Uri("/Views/PrivateTalkMessageView.xaml", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// This is a cast of DataContext, so it is null if the page is bound to anything other than
        /// this view model.
        /// </summary>
        private PrivateMessageListViewModel PrivateMessageListViewModel
        {
            get
            {
                return DataContext as PrivateMessageListViewModel;
            }
        }
    }
}
