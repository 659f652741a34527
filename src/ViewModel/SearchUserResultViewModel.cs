/*
 * Searches users by the keyword left in DataShare under "Keyword", which also becomes the page
 * title, and pages through the results. The constructor starts the first search. Each reply either
 * replaces the list at offset 0 or appends to it, then moves the offset on by 20. isSearching is
 * true from a request's start until its reply or error.
 */
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Services;
using Pelretix.Utils;
using System.Collections.ObjectModel;

namespace Pelretix.ViewModel
{
    public class SearchUserResultViewModel : ViewModel
    {
        string title;
        ObservableCollection<User> users;

        /// <summary>
        /// Offset of the next request; it stays the same after an empty or unparsable reply, so the
        /// next call repeats it.
        /// </summary>
        int offset = 0;
        string name;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public ObservableCollection<User> Users
        {
            get { return users; }
            set
            {
                users = value;
                RaisePropertyChanged(() => Users);
            }
        }

        public bool isSearching = false;

        public SearchUserResultViewModel()
        {
            name = DataShare.Read("Keyword") as string;
            Title = name;
            SearchUser();
        }

        public void SearchUser()
        {
            APIAgent.CreateInstance()
                .SearchUser(name, offset, DataStore.Read<string>("AccessToken"), () =>
                {
                    isSearching = true;
                    //  公共模块发起请求
                    GlobalLoading.Instance.IsLoading = true;
                }, SearchUserReceived, error => {

                    isSearching = false;
                    UIDispatcher.BeginInvoke(() =>
                    {
                        GlobalLoading.Instance.IsLoading = false;
                        ToastHelper.Show(error);
                    });
                    //  公共模块请求失败返回
                });
        }

        void SearchUserReceived(string result)
        {
            isSearching = false;
            {
                Users users = JsonUtil.Parse<Users>(result);
                if (users != null && users.Data != null && users.Data.Length > 0)
                {
                    UIDispatcher.BeginInvoke(() =>
                    {

                        // Example: the first reply becomes the list and offset goes from 0 to 20;
                        // a second reply is appended and offset reaches 40.
                        if (offset == 0)
                        {
                            Users = new ObservableCollection<User>(users.Data);
                        }
                        else
                        {
                            foreach (User f in users.Data)
                            {
                                Users.Add(f);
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
    }
}
