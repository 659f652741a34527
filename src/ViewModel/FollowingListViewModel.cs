/*
 * Keeps a paged, bindable list of users for the id found in DataShare under "UserId", and updates
 * single entries after a follow or unfollow call. GetFollowFollowing sends the current offset with
 * the stored access token. FollowFollowingReceived parses the reply and, on the UI dispatcher,
 * replaces or extends the list and moves the offset on. FollowAdd and FollowDelete each rewrite
 * one user's FollowStatus in place once the API replies.
 */
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Services;
using Pelretix.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Pelretix.ViewModel
{
    public class FollowingListViewModel : ViewModel
    {
        private ObservableCollection<User> followers;
        private string userId;

        /// <summary>
        /// Offset of the next page to request; it grows by 20 only after a non-empty page has been
        /// merged.
        /// </summary>
        public int offset = 0;
        /// <summary>
        /// True from the request's start callback until its reply or error arrives.
        /// </summary>
        public bool isGetNew = false;
        
        public ObservableCollection<User> Followers
        {
            get { return followers; }
            set
            {
                followers = value;
                RaisePropertyChanged(() => Followers);
            }
        }

        public FollowingListViewModel()
        {
            // Read once here, so the id must already be in DataShare when this view model is
            // built.
            userId = DataShare.Read("UserId") as string;
        }

        public void GetFollowFollowing()
        {
            APIAgent.CreateInstance()
                .FollowFollowing(userId, offset, DataStore.Read<string>("AccessToken"), () =>
                {
                    isGetNew = true;
                    GlobalLoading.Instance.IsLoading = true;
                    //  公共模块发起请求
                }, FollowFollowingReceived, error =>
                {
                    isGetNew = false;
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                    //  公共模块请求失败返回
                });
        }

        void FollowFollowingReceived(string result)
        {
            isGetNew = false;
            
            {
                Followers followers = JsonUtil.Parse<Followers>(result);
                // A null parse result or an empty page leaves the list and offset as they are, so
                // the next call repeats that offset; the loading indicator is still cleared below.
                if (followers != null && followers.Users != null && followers.Users.Length > 0)
                {
                    UIDispatcher.BeginInvoke(() =>
                    {                                                               
                                              
                        // Offset 0 replaces the collection and any later offset appends. Example:
                        // a first reply of 20 users becomes the list and offset goes from 0 to 20;
                        // the next reply is appended and offset becomes 40.
                        if (offset == 0)
                        {
                            Followers = new ObservableCollection<User>(followers.Users);
                        }
                        else
                        {
                            foreach (User f in followers.Users)
                            {
                                Followers.Add(f);
                            }
                        }
                        offset += 20;
                    });
                }
            }

            UIDispatcher.BeginInvoke(() =>
                {

                    GlobalLoading.Instance.IsLoading = false;
                });
            //  公共模块请求返回
        }

        //添加关注
        public void FollowAdd(string userId)
        {

            // The userId parameter hides the field of the same name, so the request and the lookup
            // below use the followed user's id, not the list owner's.
            APIAgent.CreateInstance()
                .FollowAdd(userId, DataStore.Read<string>("AccessToken"), () =>
                {

                    //  公共模块发起请求
                }, result =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        ToastHelper.Show("添加关注成功");
                        User user = Followers.FirstOrDefault(c => c.UserId == userId);
                        int i = Followers.IndexOf(user);
                        // Removing and reinserting at the same index raises collection
                        // notifications, so bound controls redraw this row with its new
                        // FollowStatus without moving it; FollowDelete does the same but writes 0.
                        Followers.Remove(user);
                        user.FollowStatus = "1";
                        Followers.Insert(i, user);
                    });

                    //  公共模块请求返回
                }, error =>
                {


                    //  公共模块请求失败返回                               
                });
        }


        //取消关注
        public void FollowDelete(string userId)
        {

            APIAgent.CreateInstance()
                .FollowDelete(userId, DataStore.Read<string>("AccessToken"), () =>
                {

                    //  公共模块发起请求
                }, result =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        ToastHelper.Show("取消关注成功");
                        User user = Followers.FirstOrDefault(c => c.UserId == userId);
                        int i = Followers.IndexOf(user);
                        Followers.Remove(user);
                        user.FollowStatus = "0";
                        Followers.Insert(i, user);
                    });

                }, error =>
                {
                    //  公共模块请求失败返回                                
                });

        }

    }
}
