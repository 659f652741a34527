/*
 * Shows the subcategories of the category chosen on the previous page. The page reads its Nid and
 * title from DataShare, loads the navigation tree from the server, and lists the children of every
 * returned node together. Tapping an item writes that item's values back to the same keys and
 * opens the item list page.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;
using Pelretix.ViewModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using System.Linq;

namespace Pelretix.Views
{
    public partial class SubCategoryView : PhoneApplicationPage
    {
        private string nid;

        public SubCategoryView()
        {
            InitializeComponent();
            InitApplicationBar();
            // Nid and WordName are written to DataShare by the page that opened this one. The tap
            // handler below writes them again for the next page.
            nid = DataShare.Read("Nid") as string;
            title.Text = DataShare.Read("WordName") as string;
            NavigationTree();
        }

        private void InitApplicationBar()
        {
            // 创建 ApplicationBar
            ApplicationBar appBar = new ApplicationBar();
            this.ApplicationBar = appBar;
            appBar.Opacity = 0.8;
            appBar.IsVisible = true;
            appBar.BackgroundColor = new Color() { A = 255, R = 255, G = 102, B = 153 };
            // 按钮 1 - 搜索
            ApplicationBarIconButton btn1 = new ApplicationBarIconButton(new Uri("/Resource/appbar.feature.search.rest.png", UriKind.Relative));
            btn1.Text = "搜索";
            appBar.Buttons.Add(btn1);
            btn1.Click += (sender, e) =>
            {
                NavigationService.Navigate(new Uri("/Views/SearchView.xaml", UriKind.Relative));
            };
        }

        private void NavigationTree()
        {
            // Errors are ignored, so a failed request just leaves the list empty.
            APIAgent.CreateInstance().NavigationTree(nid, DataStore.Read<string>("AccessToken"),
                () => { }, 
                (result) =>
                {
                    
                    Pelretix.Model.NavigationTree navigationTree = JsonUtil.Parse<Pelretix.Model.NavigationTree>(result);
                    UIDispatcher.BeginInvoke(() =>
                    {
                        if (navigationTree != null && navigationTree.Data != null
                        && navigationTree.Data.Length > 0)
                        {
                            // Flattens the children of all top-level nodes into one list. For
                            // example, two nodes with 3 and 2 children give 5 rows. FirstOrDefault
                            // is never null here because the length was checked above.
                            List<NavigationTreeItem> navigationTreeItems = navigationTree.Data.FirstOrDefault().Children.ToList();
                            for (int i = 1; i < navigationTree.Data.Length; i++)
                            {
                                navigationTreeItems.AddRange(navigationTree.Data[i].Children.ToList());
                            }
                            categoryLbx.ItemsSource = navigationTreeItems;
                        }
                    });
                }, (error) =>
                {
                });
        }

        private void LayoutRoot_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Each list row's Grid carries its NavigationTreeItem as DataContext, and its Info
            // supplies the values passed to the next page.
            NavigationTreeItem navigationTreeItem = (sender as Grid).DataContext as NavigationTreeItem;
            DataShare.Write("Nid", navigationTreeItem.Info.Nid);
            DataShare.Write("WordName", navigationTreeItem.Info.WordName);
            DataShare.Write("Url", navigationTreeItem.Info.Url);
            NavigationUtil.Navigate(new Uri("/Views/ItemCategoryView.xaml", UriKind.RelativeOrAbsolute));
        }
    }
}
