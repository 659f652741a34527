/*
 * Lets the signed-in user edit their nickname and "about me" text, and replace their avatar with a
 * camera shot or a library photo, then sends the changes to the server when the app-bar button is
 * tapped. A camera shot is rotated and shrunk into a JPEG before upload, and a library photo is
 * used as the chooser returns it. The page keeps the pending photo in the `stream` field until it
 * is uploaded or discarded. Info and avatar requests run side by side, and two flags make sure
 * only the last successful answer shows the success notice.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Pelretix.API;
using Pelretix.Model;
using Pelretix.Utils;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Controls;
using GalaSoft.MvvmLight.Messaging;
using Pelretix.Services;
using Coding4Fun.Phone.Controls;
using Pelretix.Data;

namespace Pelretix.Views
{
    public partial class SettingMeView : PhoneApplicationPage
    {
        /// <summary>
        /// Birthday from the date picker as "yyyy-MM-dd", e.g. 3 March 1990 becomes "1990-03-03".
        /// </summary>
        private string time_value;
        private CameraCaptureTask cct;
        private PhotoChooserTask pct;
        /// <summary>
        /// Pending avatar photo that has not been uploaded yet; null means there is no new photo to
        /// send.
        /// </summary>
        private Stream stream;
        private byte[] b;
        /// <summary>
        /// The two flags below are set before each request starts and cleared when its success
        /// answer arrives. Each answer handler checks the other flag under `lock (this)`, so the
        /// notice fires once, after both requests are done.
        /// </summary>
        private bool needUpdateInfoCallBack;
        private bool needUpdateAvatarCallBack;
        // 构造函数
        public SettingMeView()
        {
            this.InitializeComponent();
            cct = new CameraCaptureTask();
            pct = new PhotoChooserTask();
            cct.Completed += new EventHandler<PhotoResult>(cct_Completed);
            pct.Completed += new EventHandler<PhotoResult>(pct_Completed);
            // Asks the chooser for a 100×100 result, matching the size camera shots are scaled to.
            pct.PixelHeight = 100;
            pct.PixelWidth = 100;
            nickname.Text = DataShare.Read("NickName") as string;
            // A missing AboutMe value shows as an empty box rather than null.
            xuanyan.Text = DataShare.Read("AboutMe") == null ? "" : DataShare.Read("AboutMe") as string;
            if (DataShare.Read("AvatarA") != null)
            {
                avatar.Source = new BitmapImage(new Uri(DataShare.Read("AvatarA") as string, UriKind.RelativeOrAbsolute)); 
                // If the stored avatar address can't be loaded, the bundled default icon is shown
                // instead.
                avatar.ImageFailed +=  delegate(object sender, System.Windows.ExceptionRoutedEventArgs e)
                {//图片显示失败触发的事件
                    avatar.Source = new BitmapImage(new Uri("/Resource/profile_icon.png", UriKind.RelativeOrAbsolute));
                };
            }
            InitApplicationBar();
        }
        private void InitApplicationBar()
        {
            ApplicationBar appBar = new ApplicationBar();
            this.ApplicationBar = appBar;
            appBar.Opacity = 0.8;
            appBar.BackgroundColor = new Color() { A = 255, R = 255, G = 102, B = 153 };
            #region 图标文字按钮1
            //添加上传按钮
            ApplicationBarIconButton up = new ApplicationBarIconButton(new Uri("/Resource/commit.png", UriKind.Relative));
            up.Text = "完成";
            appBar.Buttons.Add(up);
            up.Click += delegate(object sender, EventArgs e)
            {
                // Only sends the profile edit when either text box differs from the stored value.
                // An unchanged profile with a new photo uploads just the avatar.
                if (nickname.Text != DataStore.Read<string>("NickName")
                    || xuanyan.Text != DataStore.Read<string>("AboutMe"))
                {
                    // Moving focus to the page takes it off the text boxes, which closes the
                    // keyboard.
                    this.Focus();
                    needUpdateInfoCallBack = true;
                    AccountEdit();
                }
                // A photo is pending only after a chooser or camera result and until the upload
                // code empties the field.
                if (stream != null)
                {
                    this.Focus();
                    needUpdateAvatarCallBack = true;
                    AccountUploadAvatar();
                }
            };
            #endregion

        }
        //生日修改
        private void datePicker_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            DateTime value = e.NewDateTime.Value;
            time_value = value.ToString("yyyy-MM-dd");

        }
        //图片加载完成后显示头像
        private void bitmap_ImageOpened(object sender, RoutedEventArgs e)
        {
            BitmapImage img = sender as BitmapImage;
            avatar.Source = img;
        }
        //账户：修改基本资料
        private void AccountEdit()
        {
            // The first callback runs when the request starts, the second gets the raw response,
            // and the third gets an error message. UI work in the error path is marshaled through
            // UIDispatcher.
            APIAgent.CreateInstance().AccountEdit(nickname.Text, xuanyan.Text, DataStore.Read<string>("AccessToken"),
                () =>
                {
                    GlobalLoading.Instance.IsLoading = true;
                },
                AccountEditReceived,
                (error) =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                });
        }
        private void AccountEditReceived(string result)
        {
            Pelretix.Model.ErrorMsg errorMsg = JsonUtil.Parse<Pelretix.Model.ErrorMsg>(result);
            // Success is recognised only by this exact server message. Any other response,
            // including a parse failure, goes to the error branch.
            if ((errorMsg != null) && (errorMsg.Message != null) && (errorMsg.Message.Equals("修改成功")))
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    // The new values are saved only after the server accepts them, so the
                    // comparison in the done button uses the last accepted profile.
                    DataStore.Write<string>("NickName", this.nickname.Text);
                    DataStore.Write<string>("AboutMe", this.xuanyan.Text);
                });
                // the two answers come on their own threads: one of them, the last, shows the notice
                lock (this)
                {
                    needUpdateInfoCallBack = false;
                    if (!needUpdateAvatarCallBack)
                    {
                        UpdateOk();
                    }
                }
            }
            else
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    // Unparsable responses and error codes not listed below close the loading
                    // indicator without any toast.
                    if (errorMsg == null || errorMsg.Error == null)
                    {
                        return;
                    }
                    if (errorMsg.Error.Equals("invalid_nickname"))
                    {
                        ToastHelper.Show("昵称有非法字符");
                    }
                    else if (errorMsg.Error.Equals("invalid_birthday"))
                    {
                        ToastHelper.Show("无效的生日日期");
                    }
                    else if (errorMsg.Error.Equals("invalid_about_me"))
                    {
                        ToastHelper.Show("美丽宣言有非法字符");
                    }else if(errorMsg.Error.Equals("nickname_not_available")){
                        ToastHelper.Show("昵称已被使用");
                    }
                });
            }
            // Runs after both branches, so the loading indicator is cleared whatever the outcome.
            UIDispatcher.BeginInvoke(() =>
            {
                GlobalLoading.Instance.IsLoading = false;
            });
        }

        private void AccountUploadAvatar()
        {
            if (stream != null)
            {
                // Rewinds first, because in the camera path the JPEG was just written and the
                // position sits at its end.
                stream.Position=0;
                b = new byte[stream.Length];
                stream.Read(b, 0, b.Length);
                // Closing and clearing the field means a second tap on the done button does not
                // resend the same photo.
                stream.Close();
                stream = null;
            }

            APIAgent.CreateInstance().AccountUploadAvatar(b, DataStore.Read<string>("AccessToken"),
                () =>
                {
                    GlobalLoading.Instance.IsLoading = true;
                },
                AccountUploadAvatarReceived,
                (error) =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                });
        }
        //头像的返回
        private void AccountUploadAvatarReceived(string result)
        {
            UploadResponse upload = JsonUtil.Parse<UploadResponse>(result);
            // The server reports success with Code "1". Otherwise the avatar flag stays set, so a
            // successful info edit will not show the notice either.
            if (upload == null || upload.Code != "1")
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false;
                    ToastHelper.Show("头像上传失败，请稍后重试");
                });
                return;
            }
            lock (this)
            {
                needUpdateAvatarCallBack = false;
                if (!needUpdateInfoCallBack)
                {
                    UpdateOk();
                }
            }
            UIDispatcher.BeginInvoke(() =>
                {
                    GlobalLoading.Instance.IsLoading = false;
                });
        }

        //修改资料成功
        private void UpdateOk()
        {
            UIDispatcher.BeginInvoke(() =>
            {
                    ToastHelper.Show("修改成功");
                    // Tells MainView recipients to reload the profile data shown there.
                    Messenger.Default.Send<string, MainView>("refreshProfileStats");
            });
        }

        //拍照选择页面
        void ShowTakePhotoDialog()
        {
            AboutPrompt popUpAT = new AboutPrompt();
            popUpAT.Title = "请选择";
            StackPanel sp = new StackPanel();
            sp.Orientation = System.Windows.Controls.Orientation.Vertical;
            Button btn = new Button();
            btn.Content = "拍摄照片";
            btn.Click += delegate(object sender, RoutedEventArgs e)
            {
                cct.Show();
            };
            sp.Children.Add(btn);
            Button btn2 = new Button();
            btn2.Content = "相册选择";
            btn2.Click += delegate(object sender, RoutedEventArgs e)
            {
                // Sets the crop size again before each show, in case the values were changed
                // elsewhere.
                pct.PixelWidth = 100;
                pct.PixelHeight = 100;
                pct.Show();
            };
            sp.Children.Add(btn2);

            popUpAT.Body = sp;
            popUpAT.VersionNumber = null;
            popUpAT.Show();
        }
        
        //图片的预处理：压缩 缩放 转化
        private void prepareStream(Stream stream, int max_width, int max_height)
        {
            // Decodes the camera photo, then closes the source stream, since the pixels are now
            // held in memory.
            BitmapImage bitmap = new BitmapImage();
            bitmap.SetSource(stream);
            stream.Close();

            WriteableBitmap wb = new WriteableBitmap(bitmap);
            bitmap = null;
            // Camera shots are always turned 90° clockwise before scaling.
            wb = GetRotatedWriteableBitmap(wb,90);
            int width = wb.PixelWidth;
            int height = wb.PixelHeight;
            MemoryStream mem_stream = new MemoryStream();
            // Encodes the rotated image at full quality. This JPEG is either kept as is or decoded
            // again at the smaller size.
            wb.SaveJpeg(mem_stream, width, height, 0, 100);
            //如果图片小于设置的图片最大宽度和最大高度就不进行缩放
            if (max_width > width && max_height > height)
            {
                avatar.Source = wb;
            }
            else
            {
                int new_width, new_height;
                // Fits the image inside max_width × max_height and keeps the aspect ratio. For
                // example, a rotated 480×640 shot gives 4.8 against 6.4, so the height becomes 100
                // and the width 480*100/640 = 75.
                if (((double)width / max_width) > ((double)height / max_height))
                {
                    new_width = max_width;
                    new_height = height * max_width / width;
                }
                else
                { 
                    new_height = max_height;
                    new_width = width * max_height / height;
                }

                mem_stream.Position = 0;
                WriteableBitmap scaled_bitmap = Microsoft.Phone.PictureDecoder.DecodeJpeg(mem_stream, new_width, new_height);
                mem_stream.Close();
                
                wb = null;
                MemoryStream fp = new MemoryStream();
                // The scaled image is saved at quality 80, and this smaller JPEG is what gets
                // uploaded.
                scaled_bitmap.SaveJpeg(fp, new_width, new_height, 0, 80);
                mem_stream = fp;
                avatar.Source = scaled_bitmap;
            }
            // Hands the result to the page as the pending avatar, and AccountUploadAvatar rewinds
            // it before reading.
            this.stream = mem_stream;
        }
        #region 图片旋转

        /// <summary>
        /// Rotates clockwise by remapping every pixel index. Only 90, 180 and 270 are handled, and
        /// any other angle returns null. At 90°, source pixel (x, y) goes to row x, column H-1-y of
        /// the H×W output. In a 3×2 image, (0,0) lands at index 1, the top-right corner of the 2×3
        /// result.
        /// </summary>
        public static WriteableBitmap GetRotatedWriteableBitmap(WriteableBitmap image, int angle)
        {
            WriteableBitmap rotatedBitmap = null;
            if (angle == 90)
            {
                rotatedBitmap = new WriteableBitmap(image.PixelHeight, image.PixelWidth);
                for (int y = 0; y < image.PixelHeight; y += 1)
                {
                    for (int x = 0; x < image.PixelWidth; x += 1)
                    {
                        rotatedBitmap.Pixels[rotatedBitmap.PixelWidth * x + (rotatedBitmap.PixelWidth - 1 - y)] = image.Pixels[image.PixelWidth * y + x];
                    }
                }
            }
            else if (angle == 180)
            {
                rotatedBitmap = new WriteableBitmap(image.PixelWidth, image.PixelHeight);
                for (int y = 0; y < image.PixelHeight; y += 1)
                {
                    for (int x = 0; x < image.PixelWidth; x += 1)
                    {
                        rotatedBitmap.Pixels[rotatedBitmap.PixelWidth * (rotatedBitmap.PixelHeight - 1 - y) + (rotatedBitmap.PixelWidth - 1 - x)] = image.Pixels[image.PixelWidth * y + x];
                    }
                }
            }
            else if (angle == 270)
            {
                rotatedBitmap = new WriteableBitmap(image.PixelHeight, image.PixelWidth);
                for (int y = 0; y < image.PixelHeight; y += 1)
                {
                    for (int x = 0; x < image.PixelWidth; x += 1)
                    {
                        rotatedBitmap.Pixels[rotatedBitmap.PixelWidth * (rotatedBitmap.PixelHeight - 1 - x) + y] = image.Pixels[image.PixelWidth * y + x];
                    }
                }
            }
            return rotatedBitmap;
        }
        #endregion

        //调用相册返回结果
        private void pct_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                // Closes any photo picked earlier before replacing it with the new one.
                if (stream != null)
                {
                    stream.Close();
                }
                // The chosen photo is kept as is, without rotation or scaling, and uploaded in
                // that form.
                stream = e.ChosenPhoto;

                BitmapImage bitmap = new BitmapImage();
                bitmap.SetSource(stream);
                avatar.Source = bitmap;
            }
            else
            {
                // A cancelled chooser or camera also drops any photo picked earlier.
                stream = null;
            }
        }
        //调用拍照返回的结果
        private void cct_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                prepareStream(e.ChosenPhoto, 100, 100); //图片的转化
            }
            else
            {
                stream = null;
            }
        }


        // 离开页面时关闭未上传的照片流
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only back navigation discards the pending photo. Other navigations keep it, so it is
            // still there when the page is shown again.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back && stream != null)
            {
                stream.Close();
                stream = null;
            }
            base.OnNavigatedFrom(e);
        }

        //头像改变
        private void avatar_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            ShowTakePhotoDialog();
        }
    }
}
