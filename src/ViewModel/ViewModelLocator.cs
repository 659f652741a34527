/*
 * Each property builds a new instance on every read, with no caching or shared state between
 * reads.
 */
namespace Pelretix.ViewModel
{
    /// <summary>
    /// This class creates the view models of the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        public DanbaoViewModel DanbaoViewModel
        {
            get { return new DanbaoViewModel(); }
        }

        /// <summary>
        /// Several of these constructors read DataShare and start a request, so each read of such a
        /// property sends a new request using whatever DataShare holds at that moment.
        /// </summary>
        public PrivateMessageListViewModel PrivateMessageListViewModel
        {
            get { return new PrivateMessageListViewModel(); }
        }

        public PrivateTalkMessageViewModel PrivateTalkMessageViewModel
        {
            get { return new PrivateTalkMessageViewModel(); }
        }

        public SmallHeartViewModel SmallHeartViewModel
        {
            get { return new SmallHeartViewModel(); }
        }
        public FollowingListViewModel FollowingListViewModel
        {
            get { return new FollowingListViewModel(); }
        }
        public FansViewModel FansViewModel
        {
            get { return new FansViewModel(); }
        }

        public SearchUserResultViewModel SearchUserResultViewModel
        {
            get { return new SearchUserResultViewModel(); } 
        }
    }
}
