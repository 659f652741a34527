/*
 * Pages through the liked items of the user whose id is found in DataShare under "UserId". The
 * title depends on whether that user is the one stored in DataStore. The constructor sets the
 * title and loads page 0. Each non-empty reply replaces the list on page 0 or appends to it, then
 * advances the page by one. isGetNew marks a request in flight, and the loading indicator is
 * cleared after each reply.
 */
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Services;
using Pelretix.Utils;
using System;
using System.Collections.ObjectModel;

namespace Pelretix.ViewModel
{
    public class SmallHeartViewModel : ViewModel
    {
        ObservableCollection<LikedItem> likedData;
        string title;
        int page = 0;
        string userId;

        public ObservableCollection<LikedItem> LikedData
        {
            get { return likedData; }
            set
            {
                likedData = value;
                RaisePropertyChanged(() => LikedData);
            }
        }



        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        public bool isGetNew = false;
        public SmallHeartViewModel()
        {
            userId = DataShare.Read("UserId") as string;

            // The DataShare id must be a non-null string, since Equals is called on it; a match
            // with the DataStore id picks the own-list title, and anything else picks the other
            // one.
            if (userId.Equals(DataStore.Read<string>("UserId")))
            {
                Title = "我的小红心";
            }
            else
            {
                Title = "她的小红心";
            }

            LikeGetLikedList();
        }


        public void LikeGetLikedList()
        {
            APIAgent.CreateInstance()
                .LikeGetLikedList(userId, page, DataStore.Read<string>("AccessToken"), () =>
                {
                    isGetNew = true;
                    //  公共模块发起请求
                    GlobalLoading.Instance.IsLoading = true;
                }, LikeGetLikedListReceived, error =>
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

        void LikeGetLikedListReceived(string result)
        {
            isGetNew = false;
            {

                LikedData lld = JsonUtil.Parse<LikedData>(result);
                if (lld != null && lld.Data != null && lld.Data.Length > 0)
                {
                    UIDispatcher.BeginInvoke(() =>
                    {

                        // Example: page 0 with items becomes a new list and page becomes 1; the
                        // next reply is appended and page becomes 2. An empty reply changes
                        // neither.
                        if (page == 0)
                        {
                            LikedData = new ObservableCollection<LikedItem>(lld.Data);
                        }
                        else
                        {
                            foreach (LikedItem item in lld.Data)
                            {
                                LikedData.Add(item);
                            }
                        }
                        page++;
                    });
                }
            }

            UIDispatcher.BeginInvoke(() =>
            {

                GlobalLoading.Instance.IsLoading = false;


            });
            //  公共模块请求返回
        }





    }
}
