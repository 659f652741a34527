/*
 * Backs the guarantee page. It reads a shared Twitter item, sizes the item's picture to a 320-wide
 * column, and opens the item's goods link in the phone browser.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using Pelretix.Model;
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Services;
using Pelretix.Utils;
using Pelretix.ViewModel;

namespace Pelretix.ViewModel
{
    public class DanbaoViewModel : ViewModel
    {
        private const int DEVICE_WIDTH = 480;

        private Twitter twitter;
        public Twitter Twitter
        {
            get { return twitter; }
            set
            {
                twitter = value;
                RaisePropertyChanged(() => Twitter);
            }
        }

        private double goodsPicHeight;
        public double GoodsPicHeight
        {
            get { return goodsPicHeight; }
            set
            {
                goodsPicHeight = value;
                RaisePropertyChanged(() => GoodsPicHeight);
            }
        }

        public double GoodsPicBackHeight
        {
            // Picture height plus 10 on each side, e.g. 400 gives 420.
            get { return GoodsPicHeight + 10 + 10; }
        }

        public ICommand GotoTaobao { get; set; }

        public DanbaoViewModel()
        {
            // The constructor dereferences this object on the next line, so an earlier page must
            // have stored a Twitter item under "Twitter" in DataShare.
            Twitter = DataShare.Read("Twitter") as Twitter;
            // Keeps the aspect ratio at width 320, e.g. a 480x600 picture gives 600*320/480 = 400.
            GoodsPicHeight = (Twitter.PicNheight * 320) / Twitter.PicNwidth;
            GotoTaobao = new DelegateCommand(DoGotoTaobao);
        }

        void DoGotoTaobao()
        {
            // GoodsUrl must be an absolute URI, or the Uri constructor throws.
            var webBrowserTask = new Microsoft.Phone.Tasks.WebBrowserTask
            {
                Uri = new Uri(Twitter.Goods.GoodsUrl, UriKind.Absolute)
            };
            webBrowserTask.Show();
        }
    }
}
