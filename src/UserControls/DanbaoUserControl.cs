/*
 * Lays out one post entry by hand on a fixed-width Canvas, with each child placed at absolute
 * coordinates. AddChildView takes a Twitter item and stacks, top to bottom: an avatar and
 * nickname, an optional creation time, a like count with a heart icon, a background strip holding
 * the cached goods picture, then goods title or post text, and a price button when goods exist.
 * The picture height hh comes from the source picture's aspect ratio scaled to 320 wide. Every
 * vertical position below the picture is offset by hh, and the canvas height ends at hh + 250.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Pelretix.Cache;
using Pelretix.Converters;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;
using Microsoft.Phone.Tasks;

namespace Pelretix.UserControls
{
    public class DanbaoUserControl : Canvas
    {
        /// <summary>
        /// Reassigned on each AddChildView call, so it holds the like-count block from the latest
        /// call.
        /// </summary>
        public TextBlock heartNum;
        /// <summary>
        /// Set at the end of AddChildView to the same value given to Height, so callers can read
        /// the entry's height.
        /// </summary>
        public int h ;

        public DanbaoUserControl()
        {
            // All x coordinates used below, such as the right-aligned like count near 460, assume
            // this 480 width.
            Width = 480;
            Loaded += new RoutedEventHandler(DanbaoUserControl_Loaded);
        }

        void DanbaoUserControl_Loaded(object sender, RoutedEventArgs args)
        {          
            
        }

        public void AddChildView(Twitter twitter)
        {         
            Image header = new Image();
            MetroInMotion.SetTilt(header, 3);
            // An empty or null avatar address falls back to the bundled profile icon.
            if (!string.IsNullOrEmpty(twitter.Author.AvatarC))
            {  
                header.Source = new BitmapImage(new Uri(twitter.Author.AvatarC, UriKind.RelativeOrAbsolute));  
            }
            else
            {
                header.Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));                
            }
            header.Width = 48;
            header.Height = 48;
            // The nickname is stored before navigating so the profile page can be opened for this
            // author.
            header.Tap += (sender, e) =>
            {
                DataShare.Write("NickName", twitter.Author.NickName);
                NavigationUtil.Navigate(new Uri("/Views/HerView.xaml", UriKind.RelativeOrAbsolute));
            };
            // Covers an avatar address that is set but fails to load, replacing it with the same
            // bundled icon.
            header.ImageFailed += (sender, e) =>
            {                
                header.Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));
            };
            SetLeft(header, 12);
            SetTop(header, 5);
            this.Children.Add(header);

            TextBlock nickName = new TextBlock();
            nickName.Text = twitter.Author.NickName;
            nickName.Height = 30;
            nickName.FontSize = 23;
            nickName.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 104, 153));
            SetLeft(nickName, 70);
            SetTop(nickName, 0);
            this.Children.Add(nickName);
    

            // The time line sits at top 30, under the nickname at top 0, and is left out when no
            // time is given.
            if (!string.IsNullOrEmpty(twitter.TwitterCreateTime))
            {
                TextBlock twitterCreateTime = new TextBlock();
                twitterCreateTime.Text = new TwitterCreateTime2String().Convert(twitter.TwitterCreateTime, null, null, null) as string;
                SetLeft(twitterCreateTime, 70);
                SetTop(twitterCreateTime, 30);
                this.Children.Add(twitterCreateTime);
            }
            // CountLike must not be null, because its Length is used below to place the count and
            // the heart.
            string heartnumString = twitter.CountLike;            
            heartNum = new TextBlock();
            heartNum.Text = heartnumString;
            heartNum.FontSize = 18;            
            heartNum.Foreground = new SolidColorBrush(Color.FromArgb(255, 153, 153, 153));
            // Shifts the count left as its text grows, e.g. "12" has length 2, getLength gives 36,
            // so left = 460 - 36 - 5 = 419.
            SetLeft(heartNum, 460 - getLength(heartnumString.Length) - 5);
            SetTop(heartNum, 30);
            this.Children.Add(heartNum);

            Grid heartGrid = new Grid();
            BitmapImage heartImageSource = new BitmapImage();
            heartGrid.Height = 15;
            heartGrid.Width = 21;
            heartImageSource.UriSource =new Uri("/Resource/ico_like_gray.png", UriKind.Relative) ;
            heartGrid.Background = new ImageBrush() { ImageSource = heartImageSource };
            // Keeps the heart just left of the count: for "12" it sits at 430 - 36 = 394.
            SetLeft(heartGrid, 430 - getLength(heartnumString.Length));
            SetTop(heartGrid, 37);
            this.Children.Add(heartGrid);            

            StackPanel backgroundPanel = new StackPanel();
            BitmapImage backgroundImageSource = new BitmapImage();
            backgroundImageSource.UriSource = new Uri("/Resource/bg_item.png", UriKind.Relative);
            backgroundPanel.Background = new ImageBrush() { ImageSource = backgroundImageSource };

            Image goodsImage = new Image();
            int w = twitter.PicNwidth;
            int h = twitter.PicNheight;
            // The picture is drawn 320 wide, so hh is the matching height, e.g. 640x480 gives 240.
            int hh = getHeight(w, h);
            // The strip spans 70 to hh + 90 and the picture 80 to hh + 80, leaving 10 pixels of
            // strip above and below.
            backgroundPanel.Height = hh + 20;
            backgroundPanel.Width = 430;            
            SetLeft(backgroundPanel, 12);
            SetTop(backgroundPanel, 70);
            this.Children.Add(backgroundPanel);
           
            goodsImage.Width = 320;
            goodsImage.Height  = hh ;
            SetLeft(goodsImage, 68);
            SetTop(goodsImage,80);
            goodsImage.Source = ImageCacher.GetCacheImage(twitter.JPicUrl) as BitmapImage;
            this.Children.Add(goodsImage);

            // Goods title wins over post text, and both go to hh + 100, 10 below the strip. With
            // no goods and empty content, no text is added.
            if (twitter.Goods != null)
            {              
                TextBlock goodsTitleTextblock = new TextBlock();
                goodsTitleTextblock.Text = twitter.Goods.GoodsTitle;
                goodsTitleTextblock.TextAlignment = TextAlignment.Left;
                goodsTitleTextblock.TextWrapping = TextWrapping.Wrap;
                goodsTitleTextblock.Width = 450;
                goodsTitleTextblock.Foreground = new SolidColorBrush(Color.FromArgb(255, 136, 136, 136));
                SetLeft(goodsTitleTextblock, 12);
                SetTop(goodsTitleTextblock, hh + 100);
                this.Children.Add(goodsTitleTextblock);
            }
            else if (!string.IsNullOrEmpty(twitter.Content))
            {
                TextBlock goodsTitleTextblock = new TextBlock();
                goodsTitleTextblock.Text = twitter.Content;
                goodsTitleTextblock.TextAlignment = TextAlignment.Left;
                goodsTitleTextblock.TextWrapping = TextWrapping.Wrap;                
                goodsTitleTextblock.Width = 450;
                goodsTitleTextblock.Foreground = new SolidColorBrush(Color.FromArgb(255,136, 136, 136));
                SetLeft(goodsTitleTextblock, 12);
                SetTop(goodsTitleTextblock, hh + 100);
                this.Children.Add(goodsTitleTextblock);
            }    
            if (twitter.Goods != null)
            {
                Button goodsPrice = new Button();
                goodsPrice.Height = 84;
                var conStr = "￥" + twitter.Goods.GoodsPrice;
                goodsPrice.Width = 246;            
            
                BitmapImage imageSource = new BitmapImage();         
                imageSource.UriSource = new Uri("/Resource/btn_view.png", UriKind.Relative);
                goodsPrice.Background = new ImageBrush() { ImageSource = imageSource };            
                goodsPrice.Content = conStr;
                // The large right padding moves the right-aligned price text into the part of the
                // button image left of the 145-pixel edge.
                goodsPrice.Padding = new Thickness(0, 0, 145, 8);
                goodsPrice.FontSize =23;
                goodsPrice.HorizontalContentAlignment = HorizontalAlignment.Right;
                goodsPrice.VerticalContentAlignment = VerticalAlignment.Center;
                goodsPrice.BorderThickness = new Thickness(0);
            
                SetLeft(goodsPrice, 232);
                SetTop(goodsPrice, hh + 160);
                goodsPrice.Click+=(sender, e) =>
                {
                    WebBrowserTask task_web = new WebBrowserTask();
                    // GoodsUrl must be an absolute address, since the Uri constructor throws on
                    // relative text when UriKind.Absolute is given.
                    task_web.Uri = new Uri(twitter.Goods.GoodsUrl, UriKind.Absolute);
                    task_web.Show();
                };
                this.Children.Add(goodsPrice);
            }
            // The price button runs from hh + 160 to hh + 244, so hh + 250 leaves a 6-pixel gap
            // beneath it. The text block above it has no fixed height, so long wrapped text can
            // run past hh + 160.
            this.h = hh + 250;
            this.Height = this.h; //范围要根据不同内容计算
            this.UpdateLayout();
        }

        /// <summary>
        /// Scales height to a 320-pixel width: ratio = w / h, result = 320 / ratio truncated. A
        /// source width of 0 makes the ratio 0 and the division infinite before the cast.
        /// </summary>
        private int getHeight(int w, int h)
        {
            double ratio = (double)w / h;
            int height = (int)(320 / ratio);
            return height;
        }

        /// <summary>
        /// Gives an approximate pixel width of the like-count text for 0 to 6 characters, 16 to 18
        /// per character, or 20 for empty text. Any other length leaves it at 0.
        /// </summary>
        private int getLength(int length)
        {
            int lengths = 0;
            switch (length)
            {
                case 0:
                    lengths = 20;
                    break;
                case 1:
                    lengths = length * 18;
                    break;
                case 2:
                    lengths = length * 18;
                    break;
                case 3:
                    lengths = length * 17;
                    break;
                case 4:
                    lengths = length * 17;
                    break;
                case 5:
                    lengths = length * 16;
                    break;
                case 6:
                    lengths = length * 16;
                    break;
            }
            return lengths;
        }
    }
}
