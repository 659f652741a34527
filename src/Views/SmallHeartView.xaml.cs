/*
 * Infinite scroll for the liked list: reaching the list bottom asks the view model for the next
 * batch, unless a load is already running.
 */
using System.Windows;
using Pelretix.ViewModel;
using Microsoft.Phone.Controls;
using Pelretix.Extensions;

namespace Pelretix.Views
{
    public partial class SmallHeartView : PhoneApplicationPage
    {
        public SmallHeartView()
        {
            InitializeComponent();
            lbx.RegisterScrollBottomHandler((s, e) =>
            {
                if (!SmallHeartViewModel.isGetNew)
                {
                    SmallHeartViewModel.LikeGetLikedList();
                }
            });
        }
        private SmallHeartViewModel SmallHeartViewModel
        {
            get
            {
                return DataContext as SmallHeartViewModel;
            }
        }
    }
}
