/*
 * Lists the followers of the user whose id was shared as "UserId", loading them page by page from
 * the API. Each request sets the global loading flag. The response is parsed, then applied on the
 * UI thread, where offset moves on by 20 for the next call to GetFollowFollowers. FollowAdd and
 * FollowDelete change a follower's follow status on the server and, on success, refresh that row
 * in Fans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Services;
using Pelretix.Utils;

namespace Pelretix.ViewModel
{
    public class FansViewModel : ViewModel
    {
        private ObservableCollection<User> fans;
        public ObservableCollection<User> Fans
        {
            get { return fans; }
            set
            {
                fans = value;
                RaisePropertyChanged(() => Fans);
            }
        }

        private string title;
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private int offset;
        private string userId;
        /// <summary>
        /// Public flag that the request's first callback sets and that its result or error callback
        /// clears.
        /// </summary>
        public bool isGetNew = false;

        public FansViewModel()
        {
            userId = DataShare.Read("UserId") as string;
            // Compares the shared id with the signed-in user's stored id, to choose a title for
            // one's own followers or for someone else's.
            if (userId.Equals(DataStore.Read<string>("UserId")))
            {
                Title = "我的粉丝";
            }
            else
            {
                Title = "她的粉丝";
            }

            // The first page loads at offset 0, because offset starts at zero.
            GetFollowFollowers();
        }

        public void GetFollowFollowers()
        {
            // The first callback marks a request as running. The last one gets an error text,
            // which it shows as a toast on the UI thread after clearing the loading flag.
            APIAgent.CreateInstance().FollowFollowers(userId, offset, DataStore.Read<string>("AccessToken"),
                () =>
                {
                    isGetNew = true;
                    GlobalLoading.Instance.IsLoading = true;
                },
                FollowFollowersReceived,
                (error) =>
                {
                    isGetNew = false;
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                });
        }

        private void FollowFollowersReceived(string result)
        {
            isGetNew = false;
            // Parsing happens before dispatching, so only the parsed object is handed to the UI
            // thread.
            Followers followers = JsonUtil.Parse<Followers>(result);
            UIDispatcher.BeginInvoke(() =>
            {
                GlobalLoading.Instance.IsLoading = false;
                if (followers != null && followers.Users != null && followers.Users.Length > 0)
                {
                    // Offset 0 replaces the list and later pages append, e.g. the third call
                    // (offset 40) adds to the existing Fans.
                    if (offset == 0)
                    {
                        Fans = new ObservableCollection<User>(followers.Users);
                    }
                    else
                    {
                        foreach (User item in followers.Users)
                        {
                            Fans.Add(item);
                        }
                    }
                }
                // Advances even when the page was empty, so successive calls use 0, 20, 40, and so
                // on.
                offset += 20;
            });
        }

        public void FollowAdd(string userId)
        {
            APIAgent.CreateInstance().FollowAdd(userId, DataStore.Read<string>("AccessToken"),
                () =>
                {
                },
                (result) =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        ToastHelper.Show("添加关注成功");
                        // Here userId is the method parameter, not the field. Removing and
                        // reinserting at the same index makes the collection announce the change,
                        // so bound rows redraw with the new status.
                        User temp = Fans.FirstOrDefault(c => c.UserId == userId);
                        int index = Fans.IndexOf(temp);
                        Fans.Remove(temp);
                        temp.FollowStatus = "1";
                        Fans.Insert(index, temp);
                    });
                },
                (error) =>
                {
                    UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
                });
        }

        public void FollowDelete(string userId)
        {
            APIAgent.CreateInstance().FollowDelete(userId, DataStore.Read<string>("AccessToken"),
                () =>
                {
                },
                (result) =>
                {
                    UIDispatcher.BeginInvoke(() =>
                    {
                        ToastHelper.Show("取消关注成功");
                        User temp = Fans.FirstOrDefault(c => c.UserId == userId);
                        int index = Fans.IndexOf(temp);
                        Fans.Remove(temp);
                        // "0" marks the user as not followed, as "1" in FollowAdd marks followed.
                        temp.FollowStatus = "0";
                        Fans.Insert(index, temp);
                    });
                },
                (error) =>
                {
                    UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
                });
        }
    }
}
