/*
 * Vertical panel that appends one rendered post per call, building every element in code. AddItem
 * stacks a grey header with avatar and nickname, the post content through AtTextBox, an optional
 * picture, an optional framed block for the quoted Source post, and a footer with the source code
 * and formatted creation time. AddItemWithoutSource runs the same steps without the quoted block
 * and then forces a layout pass. Calls only append, so posts accumulate in call order and nothing
 * here removes earlier ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Pelretix.Model;
using System.Windows.Media.Imaging;
using Pelretix.Converters;
using System.Windows.Resources;
using System.Windows.Markup;

namespace Pelretix.UserControls
{
    public class AtmeControl : StackPanel
    {
        /// <summary>
        /// Vertical orientation makes every part added by the Add methods stack below the previous
        /// one.
        /// </summary>
        public AtmeControl()
        {
            this.Orientation = System.Windows.Controls.Orientation.Vertical;
        }

        public void AddItem(Pelretix.Model.Twitter twitter)
        {
            // Header strip is 440 by 48; its 20-pixel top margin is the gap that separates each
            // post from the one above.
            Grid g = new Grid();
            g.Width = 440;
            g.Height = 48;
            g.Background = new SolidColorBrush(Color.FromArgb(255, 221, 221, 221));
            g.Margin = new Thickness(0, 20, 0, 0);

            Image icon = new Image();
            icon.Width = 40;
            icon.Height = 40;
            // A failed avatar load swaps in the bundled profile icon via icon_ImageFailed.
            icon.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(icon_ImageFailed);
            // Author is read without a null check, so it must be set; an empty or null AvatarC
            // uses the bundled icon directly.
            if (!string.IsNullOrEmpty(twitter.Author.AvatarC))
            {
                icon.Source = new BitmapImage(new Uri(twitter.Author.AvatarC, UriKind.RelativeOrAbsolute));
            }
            else
            {
                icon.Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));
            }
            icon.Margin = new Thickness(10, 0, 0, 0);
            icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            g.Children.Add(icon);

            TextBlock tb = new TextBlock();
            tb.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 102, 153));
            tb.Text = twitter.Author.NickName;
            tb.FontSize = 25;
            tb.Height = 40;
            tb.VerticalAlignment = VerticalAlignment.Center;
            // A left margin of 60 clears the avatar at offset 10 and width 40, leaving a 10-pixel
            // gap before the nickname.
            tb.Margin = new Thickness(60, 5, 0, 0);
            g.Children.Add(tb);

            this.Children.Add(g);

            // Plain runs from setTextStr carry no color of their own, so the grey foreground set
            // next applies to them, while tag runs keep their pink shades.
            AtTextBox atb = new AtTextBox();
            atb.setTextStr(twitter.Content);
            atb.Foreground = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
            atb.Width = 440;
            // Shifted 20 pixels left relative to the header; the quoted text below uses the same
            // offset.
            atb.Margin = new Thickness(-20, 10, 0, 0);
            atb.TextAlignment = System.Windows.TextAlignment.Left;
            this.Children.Add(atb);

            // Picture dimensions are parsed with Double.Parse under the current culture only when
            // PicUrl is set; a null or non-numeric PicWidth or PicHeight then throws and stops the
            // item after the parts already added.
            if (!string.IsNullOrEmpty(twitter.PicUrl))
            {
                Image img_content = new Image();
                img_content.Width = Double.Parse(twitter.PicWidth);
                img_content.Height = Double.Parse(twitter.PicHeight);
                // The picture is laid out at the size the post reports, not fitted to the 440
                // column.
                img_content.Source = new BitmapImage(new Uri(twitter.PicUrl, UriKind.RelativeOrAbsolute));
                img_content.Margin = new Thickness(0, 5, 0, 0);
                img_content.VerticalAlignment = VerticalAlignment.Top;
                img_content.HorizontalAlignment = HorizontalAlignment.Left;
                this.Children.Add(img_content);
            }

            // A non-null Source adds a framed quote inside a 440-wide panel: a box_top cap, a
            // middle panel with box_mid stretched behind its contents, and a box_bottom cap.
            if (twitter.Source != null)
            {
                StackPanel spChild = new StackPanel();
                spChild.Tap += delegate { return; };
                spChild.Width = 440;
                BitmapImage top = new BitmapImage();
                // Frame images are package-relative resources, so these paths must match files
                // shipped with the app.
                top.UriSource = new Uri("/Resource/box_top.png", UriKind.Relative);
                Image img_top = new Image();
                img_top.Source = top;
                img_top.Width = 440;
                img_top.Height = 20;
                img_top.Margin = new Thickness(0, 5, 0, 0);
                img_top.VerticalAlignment = VerticalAlignment.Top;
                spChild.Children.Add(img_top);
                StackPanel sp = new StackPanel();
                BitmapImage mid = new BitmapImage();
                mid.UriSource = new Uri("/Resource/box_mid.png", UriKind.Relative);
     
                sp.Background = new ImageBrush { ImageSource = mid };
                sp.Orientation = Orientation.Vertical;
                sp.VerticalAlignment = VerticalAlignment.Top;

                // Quoted text and a fixed 140 by 140 thumbnail are each added only when present,
                // so the middle panel may be empty, and the frame then shows just its two caps.
                if (!string.IsNullOrEmpty(twitter.Source.Content))
                {
                    AtTextBox atb_child = new AtTextBox();
                    atb_child.setTextStr(twitter.Source.Content);
                    atb_child.Foreground = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
                    atb_child.Width = 440;
                    atb_child.Margin = new Thickness(-20, 10, 0, 0);
                    atb_child.TextAlignment = System.Windows.TextAlignment.Left;
                    sp.Children.Add(atb_child);
                }
                if (!string.IsNullOrEmpty(twitter.Source.BPicUrl))
                {
                    Image img = new Image();
                    img.Height = 140;
                    img.Width = 140;
                    img.Source = new BitmapImage(new Uri(twitter.Source.BPicUrl, UriKind.RelativeOrAbsolute));
                    img.Margin = new Thickness(10, 5, 0, 0);
                    img.VerticalAlignment = VerticalAlignment.Top;
                    img.HorizontalAlignment = HorizontalAlignment.Left;
                    sp.Children.Add(img);
                }

                BitmapImage bottom = new BitmapImage();
                bottom.UriSource = new Uri("/Resource/box_bottom.png", UriKind.Relative);
                Grid childBottom = new Grid();
                childBottom.Height = 20;
                childBottom.Width = 440;
                childBottom.Background = new ImageBrush { ImageSource =bottom };
                // Middle goes before bottom, after the top cap added above, so the frame reads top
                // to bottom.
                spChild.Children.Add(sp);
                spChild.Children.Add(childBottom);
                this.Children.Add(spChild);
              
            }

            // Footer row splits the 440 width: 220 for the source code and 440 - 220 = 220 for the
            // creation time, right-aligned.
            StackPanel spm = new StackPanel();
            spm.Width = 440;
            spm.Margin = new Thickness(0, 20, 0, 0);
            spm.Orientation = Orientation.Horizontal;

            TextBlock tbSourceCode = new TextBlock();
            tbSourceCode.Text = twitter.SourceCode;
            tbSourceCode.Width = 220;
            tbSourceCode.HorizontalAlignment = HorizontalAlignment.Left;
            tbSourceCode.Foreground = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
            spm.Children.Add(tbSourceCode);

            TwitterCreateTime2String twitterCT = new TwitterCreateTime2String();
            TextBlock tbCreateTime = new TextBlock();
            tbCreateTime.Width = 440 - tbSourceCode.Width;
            // The converter is called directly rather than through a binding, with null target
            // type, parameter and culture; its result is used only when it is a string.
            tbCreateTime.Text = twitterCT.Convert(twitter.TwitterCreateTime, null, null, null) as string;
            tbCreateTime.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            tbCreateTime.Foreground = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
            tbCreateTime.Margin = new Thickness(0, 0, 0, 0);
            spm.Children.Add(tbCreateTime);

            this.Children.Add(spm);
        }

       

        /// <summary>
        /// Same header, content, picture and footer as AddItem, but ignores Source entirely.
        /// </summary>
        public void AddItemWithoutSource(Pelretix.Model.Twitter twitter)
        {
            Grid g = new Grid();
            g.Width = 440;
            g.Height = 48;
            g.Background = new SolidColorBrush(Color.FromArgb(255, 221, 221, 221));
            g.Margin = new Thickness(0, 20, 0, 0);

            Image icon = new Image();
            icon.Width = 40;
            icon.Height = 40;
            icon.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(icon_ImageFailed);
            if (!string.IsNullOrEmpty(twitter.Author.AvatarC))
            {
                icon.Source = new BitmapImage(new Uri(twitter.Author.AvatarC, UriKind.RelativeOrAbsolute));
            }
            else
            {
                icon.Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));
            }
            icon.Margin = new Thickness(10, 0, 0, 0);
            icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            g.Children.Add(icon);

            TextBlock tb = new TextBlock();
            tb.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 102, 153));
            tb.Text = twitter.Author.NickName;
            tb.FontSize = 25;
            tb.Height = 40;
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.Margin = new Thickness(60, 5, 0, 0);
            g.Children.Add(tb);

            this.Children.Add(g);

            AtTextBox atb = new AtTextBox();
            atb.setTextStr(twitter.Content);
            atb.Foreground = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
            atb.Width = 440;
            atb.Margin = new Thickness(-20, 10, 0, 0);
            atb.TextAlignment = System.Windows.TextAlignment.Left;
            this.Children.Add(atb);

            if (!string.IsNullOrEmpty(twitter.PicUrl))
            {
                Image img_content = new Image();
                img_content.Width = Double.Parse(twitter.PicWidth);
                img_content.Height = Double.Parse(twitter.PicHeight);
                img_content.Source = new BitmapImage(new Uri(twitter.PicUrl, UriKind.RelativeOrAbsolute));
                img_content.Margin = new Thickness(0, 5, 0, 0);
                img_content.VerticalAlignment = VerticalAlignment.Top;
                img_content.HorizontalAlignment = HorizontalAlignment.Left;
                this.Children.Add(img_content);
            }

            {
                // Footer matches AddItem's in sizes and colors; the surrounding braces only scope
                // these locals.
                StackPanel sp = new StackPanel();
                sp.Width = 440;
                sp.Margin = new Thickness(0, 20, 0, 0);
                sp.Orientation = Orientation.Horizontal;

                TextBlock tbSourceCode = new TextBlock();
                tbSourceCode.Text = twitter.SourceCode;
                tbSourceCode.Width = 220;
                tbSourceCode.HorizontalAlignment = HorizontalAlignment.Left;
                tbSourceCode.Foreground = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
                sp.Children.Add(tbSourceCode);

                TwitterCreateTime2String twitterCT = new TwitterCreateTime2String();
                TextBlock tbCreateTime = new TextBlock();
                tbCreateTime.Width = 440 - tbSourceCode.Width;
                tbCreateTime.Text = twitterCT.Convert(twitter.TwitterCreateTime, null, null, null) as string;
                tbCreateTime.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                tbCreateTime.Foreground = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
                tbCreateTime.Margin = new Thickness(0, 0, 0, 0);
                sp.Children.Add(tbCreateTime);

                this.Children.Add(sp);
                // Forces an immediate measure and arrange so the new children have actual sizes
                // when the method returns.
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Shared by every avatar image; the sender is the Image whose load failed, and its source
        /// is replaced with the bundled profile icon.
        /// </summary>
        void icon_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            (sender as Image).Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));
        }
    }
}
