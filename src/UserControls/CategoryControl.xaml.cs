/*
 * Handles a tap on a category tile: the bound Navigation item's Nid and WordName are written to
 * DataShare, then the app navigates to the sub-category view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Pelretix.Model;
using Pelretix.Utils;
using Pelretix.Data;

namespace Pelretix.UserControls
{
    public partial class CategoryControl : UserControl
    {
        public CategoryControl()
        {
            InitializeComponent();
        }

        private void LayoutRoot_Tap(object sender, GestureEventArgs e)
        {
            var navigation = DataContext as Model.Navigation;

            // Both values are written before the navigation call so they are already stored when
            // the next page starts.
            DataShare.Write("Nid", navigation.Nid);
            DataShare.Write("WordName", navigation.WordName);
            NavigationUtil.Navigate(new Uri("/Views/SubCategoryView.xaml",UriKind.RelativeOrAbsolute));
        }
    }
}
