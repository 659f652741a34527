/*
 * The search entry page. A picker chooses between two search kinds, index 0 for items and index 1
 * for users. Pressing Enter stores the trimmed text as "Keyword" in DataShare and navigates to the
 * matching result page. On construction it also fetches recommendations and, on the UI dispatcher,
 * adds one heading TextBlock per group and one tappable TextBlock per word to lbox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using System.Windows.Input;
using Microsoft.Phone.Shell;
using System.Windows.Media;
using Pelretix.Model;
using Pelretix.Data;
using Pelretix.API;
using Pelretix.Utils;

namespace Pelretix.Views
{
    public partial class SearchView : PhoneApplicationPage
    {
        /// <summary>
        /// These are the picker entries; their order fixes the meaning of SelectedIndex 0 and 1
        /// used below.
        /// </summary>
        string[] list = new string[] { "宝贝", "用户" };
        public SearchView()
        {
            InitializeComponent();
            picker.ItemsSource = list;
            GetSearchRecommend();            
        }

        private void GetSearchRecommend()
        {
            // The start and error callbacks are empty, so a failed request simply leaves the page
            // without recommendations.
            APIAgent.CreateInstance().SearchRecommend(DataStore.Read<string>("AccessToken"),
                () =>
                {
                },
                SearchRecommendReceived,
                error =>
                {
                }
            );
        }

        private void SearchRecommendReceived(string result)
        {
            var recommends = JsonUtil.Parse<SearchRecommends>(result);
            // Parsing and this check run in the callback; only building the controls is dispatched
            // to the UI thread.
            if (recommends != null && recommends.Groups != null && recommends.Groups.Length > 0)
            {
                Utils.UIDispatcher.BeginInvoke(() =>
                {
                    foreach (var recommend in recommends.Groups)
                    {
                        var tview = new TextBlock();
                        tview.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0x68, 0x99));
                        tview.FontSize = 33;
                        tview.Text = recommend.Title;
                        tview.Margin = new Thickness(0, 20, 0, 0);
                        lbox.Children.Add(tview);


                        // Each group's heading is added before its words, so lbox lists heading,
                        // words, heading, words in order.
                        foreach (var term in recommend.Words)
                        {
                            
                            var STitle = new TextBlock();
                            MetroInMotion.SetTilt(STitle, 3);
                            STitle.FontSize = 25;
                            STitle.Foreground = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
                            STitle.Text = term.Title;
                            STitle.Margin = new Thickness(0, 10, 0, 0);

                            // Each handler captures its own STitle, so a tap writes that word's
                            // text as the keyword.
                            STitle.Tap += (sender, e) =>
                            {
                                DataShare.Write("Keyword", STitle.Text);
                                // Word taps always open the item results page, whatever the picker
                                // shows.
                                NavigationService.Navigate(new Uri("/Views/SearchResultView.xaml?", UriKind.Relative));
                            };
                            lbox.Children.Add(STitle);
                            
                        }
                    }
                });
            }
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Whitespace-only input is ignored, so nothing is stored and no navigation
                // happens.
                if (!string.IsNullOrEmpty(search_text.Text.Trim()))
                {

                    DataShare.Write("Keyword", search_text.Text.Trim());
                    // Any other SelectedIndex, such as -1 with nothing selected, stores the
                    // keyword but navigates nowhere.
                    if (picker.SelectedIndex == 0)
                    NavigationService.Navigate(new Uri("/Views/SearchResultView.xaml", UriKind.Relative));
                    else if(picker.SelectedIndex == 1)
                    NavigationService.Navigate(new Uri("/Views/SearchUserResultView.xaml", UriKind.Relative));
                    // The box is cleared after navigation is requested, so it is empty when the
                    // user comes back.
                    search_text.Text = string.Empty;
                }
            }
            // The base handler still runs for every key, including Enter.
            base.OnKeyDown(e);
        }
        /// <summary>
        /// Only the hint changes here; the picker index is read again when Enter is pressed.
        /// </summary>
        private void Picker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(picker.SelectedIndex == 0)
            {
            search_text.Hint = "请输入宝贝";
            }
                
            else if (picker.SelectedIndex == 1)
            {
                search_text.Hint = "请输入用户";
            }
                
        }
    }
}
