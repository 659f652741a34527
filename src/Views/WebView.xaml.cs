/*
 * A phone page that builds its XAML components and passes navigation straight to the base page
 * without reading any query parameters.
 */
using Microsoft.Phone.Controls;

using System.Windows;
using System.Windows.Controls;

namespace Pelretix.Views
{
    public partial class WebView : PhoneApplicationPage
    {
        public WebView()
        {
            InitializeComponent();
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }
        
    }
}
