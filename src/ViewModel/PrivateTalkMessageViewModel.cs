/*
 * Shows one private conversation with the user whose id and nickname are read from DataShare when
 * the view model is built, and sends new messages in it. Pages of messages are requested by page
 * number. Each reply gets sender avatars and nicknames filled in from the user info it carries and
 * is merged on the UI dispatcher. A successful send resets the page to 0 and reloads, so the
 * conversation is rebuilt from the server.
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
    public class PrivateTalkMessageViewModel : ViewModel
    {
        ObservableCollection<PrivateMessage> messages;
        public string herUserId;
        string herNickName;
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

        public bool isGetNew = false;
        
        public PrivateTalkMessageViewModel()
        {
            // Starts with an empty collection, so bindings have a list before the first reply
            // arrives.
            Messages = new ObservableCollection<PrivateMessage>();
            herUserId = DataShare.Read("UserId") as string;
            herNickName = DataShare.Read("NickName") as string;            
            PrivateMsgTalkList();
        }

        public void PrivateMsgTalkList()
        {
            APIAgent.CreateInstance()
                .PrivateMsgTalkList(herUserId, page, DataStore.Read<string>("AccessToken"), () =>
                {
                    isGetNew = true;
                    UIDispatcher.BeginInvoke(() =>
                        {
                            GlobalLoading.Instance.IsLoading = true;
                    //  公共模块发起请求
                        });
                }, PrivateMsgTalkListReceived, error =>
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

        void PrivateMsgTalkListReceived(string result)
        {
            isGetNew = false;
            {

                MsgTalkList msgTalkList = JsonUtil.Parse<MsgTalkList>(result);
                if (msgTalkList != null && msgTalkList.TalkMsg != null && msgTalkList.TalkMsg.Length > 0)
                {
                    UIDispatcher.BeginInvoke(() =>
                        {
                            

                            // Page 0 starts a fresh collection; later pages add to the existing
                            // one.
                            if (page == 0)
                            {
                                Messages = new ObservableCollection<PrivateMessage>();
                                
                            }
                            foreach (PrivateMessage pm in msgTalkList.TalkMsg)
                            {
                                // A sender matching UserInfo[0] gets that entry's avatar and
                                // nickname and anyone else gets UserInfo[1]'s, so the reply must
                                // carry two user entries whenever a message comes from someone
                                // other than the first.
                                pm.FromAvatar = pm.FromUserId.Equals(msgTalkList.UserInfo[0].UserId) ? msgTalkList.UserInfo[0].Avatar : msgTalkList.UserInfo[1].Avatar;
                                pm.FromNickname = pm.FromUserId.Equals(msgTalkList.UserInfo[0].UserId) ? msgTalkList.UserInfo[0].NickName : msgTalkList.UserInfo[1].NickName;
                                // Every message goes in at index 0, so a batch ends up reversed
                                // and later pages sit above earlier ones. Example: page 0
                                // returning [a, b] gives [b, a]; page 1 returning [c, d] then
                                // gives [d, c, b, a].
                                Messages.Insert(0, pm);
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

        public void PrivateMsgSend(PrivateMessage message)
        {
            APIAgent.CreateInstance()
                .PrivateMsgSend(message.ToUserId,message.MessageContent,DataStore.Read<string>("AccessToken"),()=>{
                    //  公共模块发起请求
                },(result)=>{
                    // The page must be 0 before the reload, so the reply handler replaces the
                    // collection instead of stacking the latest messages on top of it.
                    page = 0;
                    PrivateMsgTalkList();
                    
                    UIDispatcher.BeginInvoke(() =>
                    {
                        ToastHelper.Show("发送成功");
                    });
                    //  公共模块请求返回
                },(error)=>{
                    //  公共模块请求失败返回
                    UIDispatcher.BeginInvoke(() => ToastHelper.Show(error));
                });
        }
    }
}
