/*
 * Lets the user pick or take one photo, write a caption and publish both, optionally forwarding to
 * linked Weibo and Qzone accounts. The camera and chooser tasks feed prepareStream, which rotates
 * camera shots, shrinks large images, shows a preview and keeps the JPEG bytes. The confirm button
 * then runs PictureUpload, and a successful upload passes its picture id to TwitterAdd, whose
 * success navigates back. ConnectStats runs on every Loaded and sets the binding states and
 * default share flags that the two share buttons then toggle or use to open the binding page.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Coding4Fun.Phone.Controls;
using Pelretix.Utils;
using Pelretix.Model;
using Pelretix.API;
using Pelretix.Data;

namespace Pelretix.Views
{
    public partial class NewShareView : PhoneApplicationPage
    {
        private const string WEIBO_BIND_URL = "http://api.example/2.0/connect/auth?type=weibo";
        private const string QZONE_BIND_URL = "http://api.example/2.0/connect/auth?type=qzone";

        /// <summary>
        /// Created once in the constructor with their Completed handlers attached, so every photo
        /// the dialog produces comes back through prepareStream.
        /// </summary>
        private CameraCaptureTask cct;
        private PhotoChooserTask pct;

        /// <summary>
        /// Binding states from ConnectStats; only the value 1 counts as linked. q_share and w_share
        /// are the user's choice to forward to each linked account.
        /// </summary>
        private int qq_State = 0;
        private int weibo_State = 0;
        private bool q_share = false;
        private bool w_share = false;
        /// <summary>
        /// Guards the confirm button against starting a second publish while one is in flight.
        /// </summary>
        private bool isShare_now = false;
        /// <summary>
        /// JPEG data of the chosen photo, kept by prepareStream and sent by PictureUpload.
        /// </summary>
        private byte[] bytes;

        public NewShareView()
        {
            InitializeComponent();
            InitApplicationBar();
            cct = new CameraCaptureTask();
            pct = new PhotoChooserTask();
            cct.Completed += cct_Completed;
            pct.Completed += pct_Completed;
        }
        
        private void InitApplicationBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.Opacity = 0.8;
            ApplicationBar.IsVisible = true;
            ApplicationBar.BackgroundColor = new System.Windows.Media.Color { A = 255, R = 255, G = 102, B = 153 };
            ApplicationBarIconButton button1 = new ApplicationBarIconButton(new Uri("/Resource/commit.png", UriKind.Relative));
            button1.Text = "确定";
            ApplicationBar.Buttons.Add(button1);
            button1.Click += (sender, e) =>
                {
                    // A missing preview means no photo has been chosen yet, so the photo dialog
                    // opens instead of publishing.
                    if (pic.Background == null)
                    {
                        ShowTakePhotoDialog();
                    }
                    else if (string.IsNullOrEmpty(textBox1.Text.Trim()))
                    {
                        ToastHelper.Show("还没写分享语呢");
                        return;
                    }
                    else if (!isShare_now)
                    {
                        // Takes focus off the caption box before the upload starts.
                        Focus();
                        PictureUpload();
                        // Marks the publish as in flight; the flag stays set until an upload or
                        // publish reply clears it.
                        isShare_now = true;
                    }

                };
        }

        private void PictureUpload()
        {
            isShare_now = true;
            Services.GlobalLoading.Instance.IsLoading = true;
            APIAgent.CreateInstance().PictureUpload(bytes,Data.DataStore.Read<string>("AccessToken"), () =>
            {
                
            }, PictureUploadReceived, error =>
            {
                isShare_now = false;
                UIDispatcher.BeginInvoke(() =>
                {
                    Services.GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show(error);
                });
            });
        }

        private void PictureUploadReceived(string result)
        {
            // Cleared before the code is checked; on success TwitterAdd's start callback sets it
            // again for the publish step.
            isShare_now = false;
            UploadResponse response = JsonUtil.Parse<UploadResponse>(result);
            UIDispatcher.BeginInvoke(() =>
            {
                Services.GlobalLoading.Instance.IsLoading = false;
                // Only code "1" carries a picture id and continues to TwitterAdd. "0", "-1" and
                // "-2" each have their own message, and any other code or a failed parse shows the
                // general retry message.
                if (response != null && response.Code=="1")
                {
                    TwitterAdd(response.PictureId);
                    return;
                }
                else if (response != null && response.Code == "0")
                {
                    ToastHelper.Show("上传失败");
                    return;
                }
                else if (response != null && response.Code == "-1")
                {
                    ToastHelper.Show("图片太大");
                    return;
                }
                else if (response != null && response.Code == "-2")
                {
                    ToastHelper.Show("存储失败");
                    return;
                }
                else
                {
                    ToastHelper.Show("图片上传失败，请稍后重试");
                }
            });
        }

        private void TwitterAdd(string pid)
        {
            string share;
            // Both flags send "weibo,qzone" and q_share alone sends "qzone"; every other
            // combination falls to the last branch.
            if (q_share && w_share)
            {
                share = "weibo,qzone";
            }
            else if (q_share && !w_share)
            {
                share = "qzone";
            }
            else
            {
                share = "weibo";
            }
            APIAgent.CreateInstance().TwitterAdd(textBox1.Text.Trim(),Data.DataStore.Read<string>("UserId"),pid,share, Data.DataStore.Read<string>("AccessToken"), () =>
            {
                isShare_now = true;
            }, TwitterAddReceived, error =>
            {
                isShare_now = false;
                UIDispatcher.BeginInvoke(() =>
                {
                    ToastHelper.Show(error);
                });
            });
        }

        private void TwitterAddReceived(string result)
        {
            isShare_now = false;
            ErrorMsg msg = JsonUtil.Parse<ErrorMsg>(result);
            UIDispatcher.BeginInvoke(() =>
            {
                // Success is recognised only when the returned message equals the exact success
                // text. Otherwise the server's message is shown, or the fallback text if there is
                // none, and the page stays open.
                if (msg == null || !"发布成功".Equals(msg.Message))
                {
                    ToastHelper.Show(msg != null && msg.Message != null ? msg.Message : "发布失败，请稍后重试");
                    return;
                }
                ToastHelper.Show("发布成功");
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            });
        }

        /// <summary>
        /// Called from Loaded, so the binding states are read again each time the page is shown,
        /// including after a return from the binding page.
        /// </summary>
        private void ConnectStats()
        {
            APIAgent.CreateInstance().ConnectStatus(Data.DataStore.Read<string>("AccessToken"), () =>
            {
                
            }, ConnectStatsReceived, error =>
            {
                UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
            });
        }

        private void ConnectStatsReceived(string result)
        {
            // The response is parsed on the callback thread, while share flags and icons change
            // only through the dispatcher.
            var status = JsonUtil.Parse<ConnectStats>(result);
            if (status != null && status.Status!=null)
            {
                // int.Parse has no fallback here, so a non-numeric status string throws instead of
                // leaving the state at 0.
                weibo_State = int.Parse(status.Status.Weibo);
                qq_State = int.Parse(status.Status.Qzone);
                UIDispatcher.BeginInvoke(() =>
                {
                    // A linked account starts with sharing on and the active icon; an unlinked one
                    // keeps its flag false.
                    if (weibo_State == 1)
                    {
                        w_share = true;
                        BitmapImage b = new BitmapImage();
                        b.UriSource = new Uri("/Resource/ico_share_sina.png",UriKind.Relative);
                        share_weibo.Background = new ImageBrush() { ImageSource = b };
                    }
                    if (qq_State == 1)
                    {
                        q_share = true;
                        BitmapImage b = new BitmapImage();
                        b.UriSource = new Uri("/Resource/ico_share_qzone.png", UriKind.Relative);
                        share_qzone.Background = new ImageBrush() { ImageSource = b };
                    }
                });
            }
        }
        
        /// <summary>
        /// For a linked Weibo account each tap flips w_share and switches between the active and
        /// disabled icons. For an unlinked one it opens the web login page in binding mode with the
        /// Weibo bind address.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (weibo_State == 1)
            {
                if (w_share)
                {
                    w_share = false;
                    BitmapImage b = new BitmapImage();
                    b.UriSource = new Uri("/Resource/ico_share_sina_disable.png",UriKind.Relative);
                    share_weibo.Background = new ImageBrush() { ImageSource = b };
                }
                else
                {
                    w_share = true;
                    BitmapImage b = new BitmapImage();
                    b.UriSource = new Uri("/Resource/ico_share_sina.png",UriKind.Relative);
                    share_weibo.Background = new ImageBrush() { ImageSource = b };
                }
            }
            else
            {
                string relativeUri = "/Views/WebLoginRegisterView.xaml?bind=true&url=" + WEIBO_BIND_URL;
                NavigationService.Navigate(new Uri(relativeUri, UriKind.Relative));
            }
        }

        /// <summary>
        /// The Qzone counterpart of button1_Click, toggling q_share or opening the Qzone binding
        /// page.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            if (qq_State == 1)
            {
                if (q_share)
                {
                    q_share = false;
                    BitmapImage b = new BitmapImage();
                    b.UriSource = new Uri("/Resource/ico_share_qzone_disable.png",UriKind.Relative);
                    share_qzone.Background = new ImageBrush() { ImageSource = b };
                }
                else
                {
                    q_share = true;
                    BitmapImage b = new BitmapImage();
                    b.UriSource = new Uri("/Resource/ico_share_qzone.png",UriKind.Relative);
                    share_qzone.Background = new ImageBrush() { ImageSource = b };
                }
            }
            else
            {
                string relativeUri = "/Views/WebLoginRegisterView.xaml?bind=true&url=" + QZONE_BIND_URL;
                NavigationService.Navigate(new Uri(relativeUri, UriKind.Relative));
            }
        }

        private void ShowTakePhotoDialog()
        {
            // An AboutPrompt is used as a simple choice dialog, with two buttons in its body that
            // start the camera or photo chooser task.
            AboutPrompt about = new AboutPrompt();
            about.Title = "请选择";
            StackPanel panel = new StackPanel();
            panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            Button button1 = new Button();
            button1.Content = "拍摄照片";
            button1.Click += (sender, e) =>
                {
                    cct.Show();
                };
            panel.Children.Add(button1);
            Button button2 = new Button();
            button2.Content = "相册选择";
            button2.Click += (sender, e) =>
                {
                    pct.Show();
                };
            panel.Children.Add(button2);
            about.Body = panel;
            about.VersionNumber = "";
            about.Show();
        }

        private void cct_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                // Only camera shots are rotated; both sources are limited to 336 by 560 pixels.
                prepareStream(e.ChosenPhoto, 336, 560, true);
            }
        }

        private void pct_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                prepareStream(e.ChosenPhoto, 336, 560, false);
            }
        }

        /// <summary>
        /// Decodes the stream into a WriteableBitmap and re-encodes it as JPEG at quality 100. An
        /// image is kept at full size only when both sides are strictly smaller than the limits.
        /// Otherwise it is scaled so that one side reaches its limit and the aspect ratio is kept.
        /// The result becomes the preview background and the upload bytes.
        /// </summary>
        private void prepareStream(Stream stream, int max_width, int max_height, bool rotate)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.SetSource(stream);
            // The source stream is closed once the bitmap holds its pixels; everything after this
            // works on the WriteableBitmap copy.
            stream.Close();
            WriteableBitmap wb = new WriteableBitmap(bitmap);
            bitmap = null;
            // 将图片矫正为正常方向
            if (rotate)
            {
                wb = GetRotatedWriteableBitmap(wb, 90);
            }
            int w = wb.PixelWidth;
            int h = wb.PixelHeight;
            MemoryStream ms = new MemoryStream();
            wb.SaveJpeg(ms, w, h, 0, 100);
            if (max_width > w && max_height > h)
            {
                pic.Background = new ImageBrush() { ImageSource = wb };
            }
            else
            {
                int width, height;
                // Compares w/h against max_width/max_height by cross-multiplying in long so large
                // photos cannot overflow int. Example: w=1200 and h=1600 give 672000 against
                // 537600, so width is 336 and height is 1600*336/1200 = 448, which stays within
                // 560.
                if ((long)w * max_height > (long)h * max_width)
                {
                    width = max_width;
                    height = h * max_width / w;
                }
                else
                {
                    height = max_height;
                    width = w * max_height / h;
                }
                // 缩小图片
                ms.Position = 0;
                WriteableBitmap image = Microsoft.Phone.PictureDecoder.DecodeJpeg(ms, width, height);
                ms.Close();
                wb = null;
                // 保存上传
                MemoryStream msNew = new MemoryStream();
                image.SaveJpeg(msNew, width, height, 0, 100);
                ms = msNew;
                pic.Background = new ImageBrush() { ImageSource = image };
            }
            bytes = Utils.StringUtil.StreamToByte(ms);
            ms.Close();
        }

        /// <summary>
        /// Rotates clockwise by 90, 180 or 270 degrees by copying each source pixel to its mapped
        /// index in a new bitmap. The 90 and 270 cases swap width and height, and any other angle
        /// returns null.
        /// </summary>
        public static WriteableBitmap GetRotatedWriteableBitmap(WriteableBitmap image, int angle)
        {
            WriteableBitmap dst = null;
            if (angle == 90)
            {
                dst = new WriteableBitmap(image.PixelHeight, image.PixelWidth);
                for (int srcY = 0; srcY < image.PixelHeight; srcY++)
                {
                    for (int srcX = 0; srcX < image.PixelWidth; srcX++)
                    {
                        // At 90 degrees source row srcY becomes destination column dstW-1-srcY and
                        // source column srcX becomes destination row srcX. For a 4-wide, 3-high
                        // source, pixel (0,0) lands at row 0, column 2 of the 3-wide result, the
                        // top-right corner.
                        dst.Pixels[dst.PixelWidth * srcX + (dst.PixelWidth - 1 - srcY)] =
                            image.Pixels[image.PixelWidth * srcY + srcX];
                    }
                }
            }
            else if (angle == 180)
            {
                dst = new WriteableBitmap(image.PixelWidth, image.PixelHeight);
                for (int srcY = 0; srcY < image.PixelHeight; srcY++)
                {
                    for (int srcX = 0; srcX < image.PixelWidth; srcX++)
                    {
                        dst.Pixels[dst.PixelWidth * (dst.PixelHeight - 1 - srcY) + (dst.PixelWidth - 1 - srcX)] =
                            image.Pixels[image.PixelWidth * srcY + srcX];
                    }
                }
            }
            else if (angle == 270)
            {
                dst = new WriteableBitmap(image.PixelHeight, image.PixelWidth);
                for (int srcY = 0; srcY < image.PixelHeight; srcY++)
                {
                    for (int srcX = 0; srcX < image.PixelWidth; srcX++)
                    {
                        // At 270 degrees source column srcX becomes destination row dstH-1-srcX,
                        // so the source's top-left pixel ends up at the bottom-left.
                        dst.Pixels[dst.PixelWidth * (dst.PixelHeight - 1 - srcX) + srcY] =
                            image.Pixels[image.PixelWidth * srcY + srcX];
                    }
                }
            }
            return dst;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The photo dialog opens by itself only while no picture bytes have been prepared.
            if (bytes == null || bytes.Length == 0)
            {
                ShowTakePhotoDialog();
            }
            ConnectStats();
        }
    }
}
