/*
 * Shows a three-column photo wall in which each picture goes into whichever column is currently
 * shortest, so the columns stay close in height. Add records every panel's top offset in its Tag,
 * and the running column heights live in firstOffSet, secondOffSet and thirdOffSet until Clear
 * resets them. Once the control has loaded, changes to the vertical scroll bar's value raise
 * ScrollToBottom near the end of the list. They also run CheckImageIsShow, which loads images for
 * panels near the viewport and empties panels far from it. A tap on a panel stores the post's id
 * and opens the post view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pelretix.Cache;
using Pelretix.Data;
using Pelretix.Extensions;
using Pelretix.Model;
using Pelretix.Utils;

namespace Pelretix.UserControls
{
    public partial class PhotoWall : UserControl
    {
        /// <summary>
        /// Raised by VerticalScrollBar_ValueChanged while the value stays within 5 of the maximum.
        /// It can fire on each value change inside that zone, so a subscriber may get it several
        /// times for one scroll.
        /// </summary>
        public EventHandler ScrollToBottom;
        /// <summary>
        /// A panel keeps its image only while its top offset is less than this many pixels from the
        /// scroll viewer's vertical offset.
        /// </summary>
        private const int PHOTO_WALL_SHOW_HEIGHT = 600;
        /// <summary>
        /// Column width in pixels. Panel heights are scaled from the picture's aspect ratio to this
        /// width.
        /// </summary>
        private const int WIDTH = 138;

        private int xIndex = 0;
        /// <summary>
        /// Running height of each column, panel heights plus 12 spacing each, which doubles as the
        /// top offset for the next panel placed there.
        /// </summary>
        private int firstOffSet;
        private int secondOffSet;
        private int thirdOffSet;

        #region 启动时的行为

        public PhotoWall()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The scroll bar lives inside the scroll viewer's template, so it is looked up only after
        /// loading.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitScrollEventHandler();
        }

        #endregion

        #region 滚动事件处理
        /// <summary>
        /// Subscribes to the vertical scroll bar among the scroll viewer's visual children. If none
        /// is found, neither the bottom event nor lazy image loading runs.
        /// </summary>
        private void InitScrollEventHandler()
        {
            var scrollbars = scrollViewer.GetVisualChildCollection<System.Windows.Controls.Primitives.ScrollBar>();
            var verticalBar = scrollbars.FirstOrDefault(x => x.Orientation == Orientation.Vertical);
            if (verticalBar != null) verticalBar.ValueChanged += VerticalScrollBar_ValueChanged;
        }

        private void VerticalScrollBar_ValueChanged(object sender, RoutedEventArgs e)
        {
            var verticalBar = (System.Windows.Controls.Primitives.ScrollBar)sender;
            var value = verticalBar.GetValue(System.Windows.Controls.Primitives.RangeBase.ValueProperty);
            var maximum = verticalBar.GetValue(System.Windows.Controls.Primitives.RangeBase.MaximumProperty);
            if (value != null && maximum != null)
            {
                var valueDouble = (double)value;
                // The 5-pixel margin raises the event slightly before the exact end, e.g. maximum
                // 2000 triggers from value 1995.
                var maximumDouble = (double)maximum - 5;
                if (valueDouble >= maximumDouble)
                {
                    if (ScrollToBottom != null)
                    {
                        ScrollToBottom(this, EventArgs.Empty);
                    }
                }
            }

            // Runs on every scroll change, not only at the bottom, so images track the visible
            // area.
            CheckImageIsShow();
        }
        #endregion

        #region 检查图片是否显示
        /// <summary>
        /// Each column gets the same pass: a panel whose Tag offset is within
        /// PHOTO_WALL_SHOW_HEIGHT of the vertical offset gets a fresh image if empty, and any other
        /// panel loses its image.
        /// </summary>
        private void CheckImageIsShow()
        {
            #region firstColumn
            if (firstColumn != null && firstColumn.Children != null && firstColumn.Children.Count > 0)
            {
                foreach (Panel child in firstColumn.Children)
                {
                    // Tag holds the panel's top offset from Add. E.g. a panel at 1000 is kept at
                    // offset 500 (distance 500) but emptied at offset 1700 (distance 700).
                    if (Math.Abs(double.Parse(child.Tag.ToString()) - scrollViewer.VerticalOffset) < PHOTO_WALL_SHOW_HEIGHT)
                    {
                        // Only empty panels get a new image, so repeated scroll events do not
                        // stack images in one panel.
                        if (child.Children == null || child.Children.Count <= 0)
                        {
                            Image img = new Image();
                            img.Source = ImageCacher.GetCacheImage((child.DataContext as Twitter).JPicUrl) as System.Windows.Media.Imaging.BitmapImage;
                            child.Children.Add(img);
                        }
                    }
                    else
                    {
                        // Clearing far panels keeps only images near the viewport in the visual
                        // tree. The panel's fixed Height keeps the column layout unchanged.
                        if (child.Children != null && child.Children.Count > 0)
                        {
                            child.Children.Clear();
                        }
                    }
                }
            }
            #endregion

            #region secondColumn
            if (secondColumn != null && secondColumn.Children != null && secondColumn.Children.Count > 0)
            {
                foreach (Panel child in secondColumn.Children)
                {
                    if (Math.Abs(double.Parse(child.Tag.ToString()) - scrollViewer.VerticalOffset) < PHOTO_WALL_SHOW_HEIGHT)
                    {
                        if (child.Children == null || child.Children.Count <= 0)
                        {
                            Image img = new Image();
                            img.Source = ImageCacher.GetCacheImage((child.DataContext as Twitter).JPicUrl) as System.Windows.Media.Imaging.BitmapImage;
                            child.Children.Add(img);
                        }
                    }
                    else
                    {
                        if (child.Children != null && child.Children.Count > 0)
                        {
                            child.Children.Clear();
                        }
                    }
                }
            }
            #endregion

            #region thirdColumn
            if (thirdColumn != null && thirdColumn.Children != null && thirdColumn.Children.Count > 0)
            {
                foreach (Panel child in thirdColumn.Children)
                {
                    if (Math.Abs(double.Parse(child.Tag.ToString()) - scrollViewer.VerticalOffset) < PHOTO_WALL_SHOW_HEIGHT)
                    {
                        if (child.Children == null || child.Children.Count <= 0)
                        {
                            Image img = new Image();
                            img.Source = ImageCacher.GetCacheImage((child.DataContext as Twitter).JPicUrl) as System.Windows.Media.Imaging.BitmapImage;
                            child.Children.Add(img);
                        }
                    }
                    else
                    {
                        if (child.Children != null && child.Children.Count > 0)
                        {
                            child.Children.Clear();
                            // Only third-column panels have their background reset when emptied.
                            // It gets the same colour the panel was created with.
                            child.Background =new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0xFF, 0xFA, 0xFA));
                                                                                  
                        }
                    }
                }
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Null or empty lists are ignored. Items are placed in list order, each into the shortest
        /// column at that moment.
        /// </summary>
        public void Add(List<Twitter> twitters)
        {
            if (twitters != null && twitters.Count > 0)
            {
                Panel panel;
                foreach (var twitter in twitters)
                {
                    panel = CreateImagePanel(twitter);
                    // Ties go to the earliest column, since first, then second, then third are
                    // compared with the minimum. E.g. offsets 200, 150, 150 give minimum 150,
                    // which matches second first.
                    if (Min(firstOffSet, secondOffSet, thirdOffSet) == firstOffSet)
                    {
                        firstColumn.Children.Add(panel);
                        // The offset is stored before it grows, so Tag is this panel's top
                        // position within its column.
                        panel.Tag = firstOffSet;
                        // Adds the truncated panel height plus the 12-pixel bottom margin, e.g. a
                        // 103.5-high panel advances the column by 115.
                        firstOffSet += (int)panel.Height + 12;
                    }
                    else if (Min(firstOffSet, secondOffSet, thirdOffSet) == secondOffSet)
                    {
                        secondColumn.Children.Add(panel);
                        panel.Tag = secondOffSet;
                        secondOffSet += (int)panel.Height + 12;
                    }
                    else if (Min(firstOffSet, secondOffSet, thirdOffSet) == thirdOffSet)
                    {
                        thirdColumn.Children.Add(panel);
                        panel.Tag = thirdOffSet;
                        thirdOffSet += (int)panel.Height + 12;
                    }
                }
            }
        }

        /// <summary>
        /// Offsets must go back to zero with the children, or new panels would get Tags that no
        /// longer match their position.
        /// </summary>
        public void Clear()
        {
            firstColumn.Children.Clear();
            secondColumn.Children.Clear();
            thirdColumn.Children.Clear();
            xIndex = 0;
            firstOffSet = secondOffSet = thirdOffSet = 0;
        }

        /// <summary>
        /// Builds one tappable picture panel whose data context is the post, which CheckImageIsShow
        /// reads to reload the image.
        /// </summary>
        private Panel CreateImagePanel(Twitter twitter)
        {
            Panel panel = new StackPanel();
            MetroInMotion.SetTilt(panel, 3);
            panel.DataContext = twitter;
            panel.Width = WIDTH;
            // Height keeps the picture's aspect ratio at WIDTH, e.g. 400x300 gives 300 * 138 / 400
            // = 103.5. PicHeight and PicWidth must parse as numbers, or double.Parse throws.
            panel.Height = (double.Parse(twitter.PicHeight) * WIDTH) / double.Parse(twitter.PicWidth);
            panel.Margin = new Thickness(0, 0, 0, 12);
            panel.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0xFF, 0xFA, 0xFA));
          
            Image img = new Image();
            img.Source = ImageCacher.GetCacheImage(twitter.JPicUrl) as System.Windows.Media.Imaging.BitmapImage;
          
            panel.Children.Add(img);
            // The post id is stored before navigating so the post view can pick it up.
            panel.Tap += (sender, e) =>
            {
                DataShare.Write("TwitterId", twitter.TwitterId);
                NavigationUtil.Navigate(new Uri("/Views/DanbaoView.xaml", UriKind.RelativeOrAbsolute));
            };
            return panel;
        }




        /// <summary>
        /// Returns the smallest of the three values: the smaller of a and b, unless c is less than
        /// or equal to it.
        /// </summary>
        private int Min(int a, int b, int c)
        {
            var minTemp = a < b ? a : b;
            return minTemp >= c ? c : minTemp;
        }






    }
}
