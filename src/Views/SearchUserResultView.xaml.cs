/*
 * Code-behind for a list of user-search results. Its view model does the searching, and the page
 * asks it for more whenever the list scrolls to its end and isSearching is false. Avatar images
 * fall back to a bundled profile icon when AvatarB is empty or fails to load. Tapping a row passes
 * the user's nickname through DataShare to HerView.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Pelretix.Model;
using Pelretix.ViewModel;
using Pelretix.Data;
using Pelretix.Extensions;

namespace Pelretix.Views
{
    public partial class SearchUserResultView
    {
        public SearchUserResultView()
        {
            InitializeComponent();
            // More results are requested only while the view model reports no search in progress.
            lbx.RegisterScrollBottomHandler((s, e) =>
            {
                if (SearchUserResultViewModel.isSearching == false)
                {
                    SearchUserResultViewModel.SearchUser();
                }
            });
        }
        /// <summary>
        /// This replaces an avatar that failed to load with the local profile icon.
        /// </summary>
        private void Image_ImageFailed(object sender,ExceptionRoutedEventArgs e)
        {
            var image = sender as Image;
            image.Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// Only the nickname is written to DataShare before navigating to HerView.
        /// </summary>
        private void Grid_Tap(object sender,System.Windows.Input.GestureEventArgs e)
        {
            var user = (sender as Grid).DataContext as User;
            DataShare.Write("NickName",user.NickName);
            NavigationService.Navigate(new Uri("/Views/HerView.xaml", UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// The image source is chosen in code when the Image loads: AvatarB when it is set,
        /// otherwise the local profile icon.
        /// </summary>
        private void Image_Loaded(object sender,RoutedEventArgs e)
        {
            var user = (sender as Image).DataContext as User;
            if (string.IsNullOrEmpty(user.AvatarB))
            {
                (sender as Image).Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                (sender as Image).Source = new BitmapImage(new Uri(user.AvatarB, UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// This is a cast of DataContext and is null when the page is not bound to a
        /// SearchUserResultViewModel.
        /// </summary>
        private SearchUserResultViewModel SearchUserResultViewModel
        {
            get
            {
                return DataContext as SearchUserResultViewModel;
            }
        }
    }
}
