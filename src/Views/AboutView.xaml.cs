/*
 * Page code-behind that loads its XAML layout, then fills the tbxVersion text block with a fixed
 * version label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Pelretix.Views
{
    public partial class AboutView : PhoneApplicationPage
    {
        public AboutView()
        {
            InitializeComponent();
            tbxVersion.Text = "V1.0.2";
        }
    }
}
