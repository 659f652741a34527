/*
 * Shows a user's profile and counters and sends taps on its regions to other pages. Assigning
 * DataSource caches the ProfileStats in a field and copies its non-empty profile and stats strings
 * into the hub tile and the count text blocks. The tap handlers read only that cached field and do
 * nothing until a non-null profile has arrived. Before navigating, the handlers pass values onward
 * through DataShare; every write comes before the NavigationUtil.Navigate call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;

namespace Pelretix.UserControls
{
    public partial class UserViewControl : UserControl
    {
        /// <summary>
        /// Holds the last non-null ProfileStats received through DataSource. It is the tap
        /// handlers' only source of profile data and their guard against acting before any data
        /// exists.
        /// </summary>
        private ProfileStats profileStats;

        public static readonly DependencyProperty DataSourceProperty
            = DependencyProperty.Register("DataSource", typeof(ProfileStats),
                typeof(UserViewControl), new PropertyMetadata(OnDataSourceChanged));

        /// <summary>
        /// Null or empty fields are skipped, so the tile and counters keep whatever they showed
        /// before, either their initial values or an earlier profile's values. A null or
        /// non-ProfileStats new value changes nothing, including the cached field.
        /// </summary>
        private static void OnDataSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UserViewControl usc = sender as UserViewControl;
            if (e.NewValue != null && e.NewValue is ProfileStats)
            {
                ProfileStats profileStats = usc.profileStats = (ProfileStats)e.NewValue;

                if (profileStats.Profile != null)
                {
                    if (!string.IsNullOrEmpty(profileStats.Profile.Nickname))
                    {
                        usc.hubTile.Title = profileStats.Profile.Nickname;
                    }
                    if (!string.IsNullOrEmpty(profileStats.Profile.AvatarA))
                    {
                        // With UriKind.Absolute, AvatarA must be a full address; the Uri
                        // constructor throws UriFormatException for a relative or malformed
                        // string.
                        usc.hubTile.Source = new BitmapImage(new System.Uri(profileStats.Profile.AvatarA, UriKind.Absolute));
                    }
                    if (!string.IsNullOrEmpty(profileStats.Profile.AboutMe))
                    {
                        usc.hubTile.Message = profileStats.Profile.AboutMe;
                    }
                }
                if (profileStats.Stats != null)
                {
                    // Counts arrive as strings and are shown unchanged, with no number formatting.
                    if (!string.IsNullOrEmpty(profileStats.Stats.FollowingNum))
                    {
                        usc.followingCount.Text = profileStats.Stats.FollowingNum;
                    }
                    if (!string.IsNullOrEmpty(profileStats.Stats.FollowerNum))
                    {
                        usc.fansCount.Text = profileStats.Stats.FollowerNum;
                    }
                    if (!string.IsNullOrEmpty(profileStats.Stats.HeartNum))
                    {
                        usc.heartCount.Text = profileStats.Stats.HeartNum;
                    }
                }
            }
        }

        public ProfileStats DataSource
        {
            set
            {
                SetValue(DataSourceProperty, value);
            }
            get
            {
                return (ProfileStats)GetValue(DataSourceProperty);
            }
        }

        public UserViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the cached profile to the settings page through DataShare. NickName is written
        /// whenever a profile exists, even when it is empty. AboutMe, AvatarA and Birthday are
        /// written only when non-empty, so otherwise their keys are not touched by this handler.
        /// </summary>
        private void HubTile_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (profileStats == null || profileStats.Profile == null)
            {
                return;
            }
            DataShare.Write("NickName", profileStats.Profile.Nickname);
            if (!string.IsNullOrEmpty(profileStats.Profile.AboutMe))
            {
                DataShare.Write("AboutMe", profileStats.Profile.AboutMe);
            }
            if (!string.IsNullOrEmpty(profileStats.Profile.AvatarA))
            {
                DataShare.Write("AvatarA", profileStats.Profile.AvatarA);
            }
            if (!string.IsNullOrEmpty(profileStats.Profile.Birthday))
            {
                DataShare.Write("Birthday", profileStats.Profile.Birthday);
            }
            NavigationUtil.Navigate(new Uri("/Views/SettingMeView.xaml", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Dispatches on the Name of the tapped Canvas, so each case must match a canvas name
        /// exactly; an unmatched name falls to default and does nothing. Four targets (fans,
        /// following, heart, myMLS) first copy the UserId from DataStore into DataShare under the
        /// same key. The other three (atme, message, myLike) navigate without writing anything.
        /// </summary>
        private void Canvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Canvas bigTap = sender as Canvas;
            if (profileStats == null || profileStats.Profile == null)
            {
                return;
            }
            switch (bigTap.Name)
            {
                case "fans":
                    DataShare.Write("UserId", DataStore.Read<string>("UserId"));
                    NavigationUtil.Navigate(new Uri("/Views/FansView.xaml", UriKind.RelativeOrAbsolute));
                    break;
                case "following":
                    DataShare.Write("UserId", DataStore.Read<string>("UserId"));
                    NavigationUtil.Navigate(new Uri("/Views/FollowingListView.xaml", UriKind.RelativeOrAbsolute));
                    break;
                case "heart":
                    DataShare.Write("UserId", DataStore.Read<string>("UserId"));
                    NavigationUtil.Navigate(new Uri("/Views/SmallHeartView.xaml", UriKind.RelativeOrAbsolute));
                    break;
                case "atme":
                    NavigationUtil.Navigate(new Uri("/Views/AtmeView.xaml", UriKind.RelativeOrAbsolute));
                    break;
                case "message":
                    NavigationUtil.Navigate(new Uri("/Views/PrivateMessageListView.xaml", UriKind.RelativeOrAbsolute));
                    break;
                case "myMLS":
                    DataShare.Write("UserId", DataStore.Read<string>("UserId"));
                    NavigationUtil.Navigate(new Uri("/Views/MyPelretixView.xaml", UriKind.RelativeOrAbsolute));
                    break;
                case "myLike":
                    NavigationUtil.Navigate(new Uri("/Views/MyLikeView.xaml", UriKind.RelativeOrAbsolute));
                    break;
                default:
                    break;

            }            
        }

    }
}
