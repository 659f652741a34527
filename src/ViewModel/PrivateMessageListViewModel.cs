/*
 * Holds the paged list of private message conversations and lets one be deleted by sender. The
 * constructor loads page 0 at once. Each non-empty reply replaces the list on page 0 or appends to
 * it on later pages, and then advances the page by one. A delete calls the API and, on reply,
 * removes the matching entry on the UI dispatcher.
 */
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Services;
using Pelretix.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Pelretix.ViewModel
{
    public class PrivateMessageListViewModel : ViewModel
    {
        ObservableCollection<PrivateMessage> messages;
        /// <summary>
        /// Page index for the next request; it rises by 1 only after a non-empty page is merged, so
        /// an empty reply leads the next call to request the same page again.
        /// </summary>
        int page = 0;

        public ObservableCollection<PrivateMessage> Messages
        {
            get { return messages; }
            set
            {
                messages = value;
                RaisePropertyChanged(() => Messages);
            }
        }
        /// <summary>
        /// True from a list request's start callback until its reply or error arrives.
        /// </summary>
        public bool isGetNew = false;
        string fromUserId = null;
        public PrivateMessageListViewModel()
        {
            GetPrivateMsgList();
        }

        public void GetPrivateMsgList()
        {
            APIAgent.CreateInstance()
                .PrivateMsgList(page, DataStore.Read<string>("AccessToken"), () =>
                {
                    isGetNew = true;
                    //  公共模块发起请求
                    GlobalLoading.Instance.IsLoading = true;
                }, PrivateMsgListReceived, error =>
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

        void PrivateMsgListReceived(string result)
        {
            isGetNew = false;
            {
                PrivateMessages messages = JsonUtil.Parse<PrivateMessages>(result);
                if (messages != null && messages.PrivateMsg != null && messages.PrivateMsg.Length > 0)
                {
                    UIDispatcher.BeginInvoke(() =>
                    {

                        if (page == 0)
                        {
                            Messages = new ObservableCollection<PrivateMessage>(messages.PrivateMsg);
                        }
                        else
                        {
                            foreach (PrivateMessage message in messages.PrivateMsg)
                            {
                                Messages.Add(message);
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
        public void PrivateMsgDeleteMsg(string fromUserId)
        {
            this.fromUserId = fromUserId;
            APIAgent.CreateInstance()
                .PrivateMsgDeleteMsg(fromUserId, DataStore.Read<string>("AccessToken"), () =>
                {
                    //  公共模块发起请求
                }, result => PrivateMsgDeleteMsgReceived(result, fromUserId), error =>
                {
                    UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
                    //  公共模块请求失败返回
                });
        }

        void PrivateMsgDeleteMsgReceived(string result, string fromUserId)
        {
            // Any reply that reaches this handler is shown as a success, and the first message
            // from that sender is removed.
            UIDispatcher.BeginInvoke(()=>{

                ToastHelper.Show("删除成功");
                foreach (PrivateMessage pm in Messages)
                {

                    if (pm.FromUserId == fromUserId)
                    {
                        Messages.Remove(pm);
                        // The loop stops right after Remove, because continuing a foreach over a
                        // changed collection would throw; this also means only the first matching
                        // entry is removed.
                        break;
                    }
                   
                }

            });
            
        }
    }
}
