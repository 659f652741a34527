/*
 * Builds, in code rather than XAML, the on-screen box for one private message as a three-row grid:
 * a header with avatar and nickname, an image for the top edge of the box, and a stack holding the
 * message text, the formatted time and a bottom-edge image. Assigning DataSource fires the change
 * callback, which hands the new message to AddChild. AddChild clears the grid and rebuilds every
 * row, so each assignment replaces the previous layout. Messages whose FromUserId equals the
 * UserId held in DataStore are right-aligned and use one set of edge images; every other message
 * is left-aligned and uses another set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Converters;

namespace Pelretix.UserControls
{
    /// <summary>
    /// Grid subclass whose rows and children are all created in code, so every size, margin and
    /// image path lives in the constructor and AddChild.
    /// </summary>
    public class TalkBoxDateTemplate : Grid
    {
        /// <summary>
        /// Registered with OnDataSourceChanged, so assigning or binding a PrivateMessage triggers a
        /// rebuild of the visual tree.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty
            = DependencyProperty.Register("DataSource", typeof(PrivateMessage),
                typeof(TalkBoxDateTemplate), new PropertyMetadata(OnDataSourceChanged));

        public PrivateMessage DataSource
        {
            set
            {
                SetValue(DataSourceProperty, value);
            }
            get
            {
                return (PrivateMessage)GetValue(DataSourceProperty);
            }
        }

        /// <summary>
        /// Rebuilds only when the new value is non-null and is a different object by reference from
        /// the old one. Setting DataSource back to null leaves the last built layout on screen.
        /// </summary>
        protected static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue && e.NewValue != null)
            {
                TalkBoxDateTemplate item = d as TalkBoxDateTemplate;
                item.AddChild(e.NewValue as PrivateMessage);
            }
        }

        /// <summary>
        /// Adds the three Auto-height rows that AddChild addresses by index 0, 1 and 2. Auto sizes
        /// each row to its content, so a long wrapped message makes row 2 taller instead of being
        /// held to a fixed height.
        /// </summary>
        public TalkBoxDateTemplate()
        {
            RowDefinition nameRow = new RowDefinition() { Height = GridLength.Auto };
            RowDefinition arrowRow = new RowDefinition() { Height = GridLength.Auto };
            RowDefinition messageRow = new RowDefinition() { Height = GridLength.Auto };
            this.RowDefinitions.Add(nameRow);
            this.RowDefinitions.Add(arrowRow);
            this.RowDefinitions.Add(messageRow);
        }

        private void TalkBoxDateTemplate_Loaded(object sender, RoutedEventArgs e)
        {
            PrivateMessage msg = this.DataContext as PrivateMessage;
            AddChild(msg);
        }

        /// <summary>
        /// Clear runs first so that repeated calls replace the elements in rows 0 to 2 rather than
        /// piling new ones on top of old ones. The sender test compares the stored UserId with
        /// FromUserId using ordinal, case-sensitive string equality. The second block tests the
        /// negation of the same comparison, so for a given stored id exactly one of the two layouts
        /// is built.
        /// </summary>
        private void AddChild(PrivateMessage message)
        {
            this.Children.Clear();
            //是自己发的私信
            if (DataStore.Read<string>("UserId").Equals(message.FromUserId))
            {
                // Header row, right-aligned. The avatar is added before the name, so inside the
                // panel the avatar sits to the left of the nickname.
                StackPanel contentbox = new StackPanel()
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right
                };
                TextBlock name = new TextBlock() {
                    TextAlignment=TextAlignment.Right,
                    FontSize=25,
                        Foreground=new SolidColorBrush(Color.FromArgb(255,255,20,147)),
                        Text=message.FromNickname,
                };
                name.TextAlignment = TextAlignment.Right;
                name.Margin = new Thickness(5, 10, 20, 0);
                Image avatar = new Image();
                // A null or empty FromAvatar falls back to the bundled profile icon.
                // RelativeOrAbsolute lets the field be either a full web address or an
                // app-relative path.
                if (string.IsNullOrEmpty(message.FromAvatar))
                {
                    avatar.Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    avatar.Source = new BitmapImage(new Uri(message.FromAvatar, UriKind.RelativeOrAbsolute));
                }
                // If the avatar image fails to load or decode, it is replaced with the same
                // bundled icon, so a bad address still shows a picture.
                avatar.ImageFailed += (sender, e) =>
                {
                    avatar.Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));
                };
                avatar.Height=50;
                avatar.Width=50;
                avatar.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                avatar.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                avatar.Margin = new Thickness(0,10,10,0);
                contentbox.Children.Add(avatar);
                contentbox.Children.Add(name);
                // Grid.Row is attached through SetValue because the element is created in code;
                // row 0 is the header.
                contentbox.SetValue(Grid.RowProperty, 0);
                this.Children.Add(contentbox);
                
                // Row 1 holds the top edge of the box. The right-hand variant is 15 high and
                // right-aligned so that it lines up above the right-aligned message stack.
                BitmapImage who_img = new BitmapImage();
                who_img.UriSource=new Uri("/Resource/box_right_top.png", UriKind.Relative);

                Image whoImage = new Image()
                {
                    VerticalAlignment=System.Windows.VerticalAlignment.Top,
                    HorizontalAlignment=System.Windows.HorizontalAlignment.Right,
                    Source=who_img,
                    Height = 15,
                    Margin = new Thickness(0, 5, 2, 0)
                };

                whoImage.SetValue(Grid.RowProperty, 1);
                this.Children.Add(whoImage);

                // Row 2 is a vertical stack. Its background brush paints the middle box image
                // behind the text and the time, and the bottom image is added last to close the
                // box underneath.
                StackPanel messageStack = new StackPanel()
                {
                    Width=300,
                    Margin=new Thickness(0,0,10,0),
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    Orientation = Orientation.Vertical
                };
                
                BitmapImage message_background = new BitmapImage();
                message_background.UriSource = new Uri("/Resource/box_mid.png", UriKind.Relative);
                messageStack.Background = new ImageBrush() { ImageSource=message_background };

                TextBlock content_text = new TextBlock() { 
                    Width=300,
                    FontSize=25,
                    TextWrapping=TextWrapping.Wrap,
                    Foreground = new SolidColorBrush() {
                        Color=Color.FromArgb(255,0,0,0)
                    }
                };
                content_text.Margin = new Thickness(10, 0, 0, 0);
                content_text.Text= message.MessageContent;
                messageStack.Children.Add(content_text);
                
                // The converter is called directly rather than through a binding, with null target
                // type, parameter and culture. The as-cast gives null if it returns anything other
                // than a string.
                TextBlock time_text = new TextBlock() { 
                    Text=new TwitterCreateTime2String().Convert(message.MessageTime,null,null,null) as string,
                    TextAlignment=TextAlignment.Left,
                    Foreground=new SolidColorBrush() {Color=Color.FromArgb(255,0,0,0) },
                    Height=25,
                    Margin=new Thickness(10,0,0,0),
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                };
                messageStack.Children.Add(time_text);

                BitmapImage messageBottom = new BitmapImage();
                messageBottom.UriSource = new Uri("/Resource/box_bottom.png", UriKind.Relative);
                Image messageImg = new Image();
                messageImg.Source = messageBottom;
                messageStack.Children.Add(messageImg);
                messageStack.SetValue(Grid.RowProperty, 2);

                this.Children.Add(messageStack);
            }
            // Layout for messages from any other sender. It mirrors the block above but is
            // left-aligned, uses box_top.png at 300 wide for row 1, and uses a 310-wide stack with
            // a left margin of 10 for row 2.
            if (!DataStore.Read<string>("UserId").Equals(message.FromUserId))
            {
                StackPanel contentbox = new StackPanel()
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                };
                TextBlock name = new TextBlock()
                {
                    TextAlignment = TextAlignment.Left,
                    FontSize = 25,
                    Margin=new Thickness(5,0,0,0),
                    Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 20, 147)),
                    Text = message.FromNickname,
                };
                // The avatar fallback rules are the same as in the first block: the bundled icon
                // is used when the address is empty or when the image fails to load.
                Image avatar = new Image();
                if (string.IsNullOrEmpty(message.FromAvatar))
                {
                    avatar.Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    avatar.Source = new BitmapImage(new Uri(message.FromAvatar, UriKind.RelativeOrAbsolute));
                }
                avatar.ImageFailed += (sender, e) =>
                {
                    avatar.Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));
                };
                avatar.Height = 50;
                avatar.Width = 50;
                avatar.Margin = new Thickness(10, 0, 0, 0);
                avatar.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                avatar.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                
                contentbox.Children.Add(avatar);
                contentbox.Children.Add(name);
                contentbox.SetValue(Grid.RowProperty, 0);
                this.Children.Add(contentbox);

                BitmapImage other_img = new BitmapImage();
                other_img.UriSource = new Uri("/Resource/box_top.png", UriKind.Relative);

                Image otherImage = new Image()
                {
                    Width=300,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Source = other_img,
                    Margin = new Thickness(0,5,0,0)
                };
                otherImage.SetValue(Grid.RowProperty, 1);
                this.Children.Add(otherImage);

                StackPanel messageStack = new StackPanel()
                {
                    Width=310,
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Orientation = Orientation.Vertical
                };

                BitmapImage message_background = new BitmapImage();
                message_background.UriSource = new Uri("/Resource/box_mid.png", UriKind.Relative);
                messageStack.Background = new ImageBrush() { ImageSource = message_background };

                TextBlock content_text = new TextBlock()
                {
                    Width=300,
                    FontSize = 25,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = new SolidColorBrush()
                    {
                        Color = Color.FromArgb(255, 0, 0, 0)
                    }
                };
                content_text.Margin = new Thickness(10, 0, 0, 0);
                content_text.Text = message.MessageContent;
                messageStack.Children.Add(content_text);

                TextBlock time_text = new TextBlock()
                {
                    Text = new TwitterCreateTime2String().Convert(message.MessageTime, null, null, null) as string,
                    TextAlignment = TextAlignment.Left,
                    Foreground = new SolidColorBrush() { Color = Color.FromArgb(255, 0, 0, 0) },
                    Height = 25,
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                };
                messageStack.Children.Add(time_text);

                BitmapImage messageBottom = new BitmapImage();
                messageBottom.UriSource = new Uri("/Resource/box_bottom.png", UriKind.Relative);
                Image messageImg = new Image();
                messageImg.Source = messageBottom;
                messageStack.Children.Add(messageImg);
                messageStack.SetValue(Grid.RowProperty, 2);

                this.Children.Add(messageStack);
            }
        }
    }
}
