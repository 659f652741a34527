/*
 * Turns an image url into something an Image can bind to. It reads from the local cache when a
 * copy exists; otherwise it returns a BitmapImage that shows the placeholder and is filled in
 * later. On a miss, work goes to the thread pool, where CacheImage keeps one ImageRequest per url
 * in pendingRequest, so later callers for the same url add their weak image reference to that
 * request instead of downloading again. When the response arrives, OpenReadCompleted removes the
 * request, saves the stream with CacheStore under the url, and hands every image still alive a
 * stream of its own on the saved file. pendingRequest is only touched under its own lock, and a
 * request's lock is taken inside it.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Threading;
using System.Collections.Generic;
using Pelretix.Utils;

namespace Pelretix.Cache
{
    public class ImageCacher
    {
        /// <summary>
        /// Passes the Uri's OriginalString to the string overload, so uri must not be null.
        /// </summary>
        public static object GetCacheImage(Uri uri, string defaultUri)
        {
            return GetCacheImage(uri.OriginalString, defaultUri);
        }

        public static object GetCacheImage(string url, string defaultUri = null)
        {
            if (String.IsNullOrEmpty(url) || url.StartsWith("http://") == false)
            {
                return defaultUri;
            }

            if(url.EndsWith(".gif"))
            {
                return url;
            }

            var img = new BitmapImage();

            // 如果文件已经缓存到本地，则减少网络请求，直接显示；若没有缓存到，则从网络请求，并放到缓存队列里
            if (CacheStore.FileExists(url))
            {
                Stream str = CacheStore.StreamFileFromIsoStore(url);
                // The stream is opened here, but SetSource runs later through
                // UIDispatcher.BeginInvoke, so the returned image may still be empty when the
                // caller gets it; the stream is closed once the image has read it.
                UIDispatcher.BeginInvoke(() => { using (str) img.SetSource(str); });
            }
            else
            {
                // 在没有获取到之前，以defaultUri填充; 若defaultUri为空，则显示一个空的ImageSource
                if (String.IsNullOrEmpty(defaultUri) == false)
                {
                    img.UriSource = new Uri(defaultUri, UriKind.RelativeOrAbsolute);
                }

                // The download is queued instead of run here, so the caller gets the placeholder
                // image back at once, and CacheImageAsync queues once more before CacheImage runs.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    // Only a weak reference is passed on, and CacheImage drops the work if the
                    // image has already been collected.
                    WeakReference wr = new WeakReference(img);
                    CacheImageAsync(url, wr);
                });
            }

            return img;
        }

        public static void CacheImageAsync(string url, WeakReference image)
        {
            // The url and image are packed into one pair because the thread pool callback takes a
            // single state object.
            KeyValuePair<string, WeakReference> cacheItem = new KeyValuePair<string, WeakReference>(url, image);

            ThreadPool.QueueUserWorkItem(state => CacheImage(cacheItem));
        }

        private static void CacheImage(object input)
        {
            KeyValuePair<string, WeakReference> cacheItem = (KeyValuePair<string, WeakReference>)input;
            string url = cacheItem.Key;
            WeakReference image = cacheItem.Value;

            if (String.IsNullOrEmpty(url) || image == null || image.Target == null)
            {
                return;
            }

            // The url doubles as the cache key passed to CacheStore when the response is saved.
            string cacheKey = url;
            
            lock (pendingRequest)
            {
                // 处理请求队列，如果请求队列中已经存在该请求，则增加请求引用数合并请求；
                // 否则加入到请求队列，并发起请求
                if (pendingRequest.ContainsKey(url))
                {
                    // An existing request for the same url gets this image added to its list, and
                    // if an earlier attempt failed and cleared Started, this caller restarts it.
                    lock (pendingRequest[url])
                    {
                        pendingRequest[url].SourceRefs.Add(image);
                        if(!pendingRequest[url].Started)
                        {
                            pendingRequest[url].Start();
                        }
                    }
                }
                else
                {
                    ImageRequest req = new ImageRequest(url, cacheKey);
                    req.Completed += OpenReadCompleted;
                    req.SourceRefs.Add(image);
                    pendingRequest.Add(url, req);

                    try
                    {
                        // If Start throws, the entry is removed so a later call can try again from
                        // scratch.
                        req.Start();
                    }
                    catch (Exception)
                    {
                        pendingRequest.Remove(url);
                    }
                }
            }
        }

        public static void OpenReadCompleted(object sender, EventArgs e)
        {
            ResponseEventArgs args = e as ResponseEventArgs;
            if(args == null)
                return;

            var req = sender as ImageRequest;
            if (req == null)
                return;

            // On error the request stays in pendingRequest with Started cleared and keeps its
            // image list, so the next CacheImage for that url restarts the same request.
            if (args.IsError)
            {
                if (args.Response != null)
                {
                    args.Response.Close();
                }
                lock (pendingRequest)
                {
                    req.Failed();
                }
                return;
            }

            lock (pendingRequest)
            {
                // A request that was already removed is ignored, so a second completion for it
                // does nothing.
                if (!pendingRequest.ContainsKey(req.Url)) return;

                pendingRequest.Remove(req.Url);

                // The response is saved first and then read back from the cache, so images are
                // filled only when the save left a file; every live target gets a stream of its
                // own through UIDispatcher, and collected targets are skipped.
                CacheStore.SaveNetToIsoStore(req.cacheKey, args.Response);
                if (CacheStore.FileExists(req.cacheKey))
                {
                    foreach (var imgRef in req.SourceRefs)
                    {
                        var target = imgRef.Target as BitmapImage;
                        if (target != null)
                        {
                            Stream str = CacheStore.StreamFileFromIsoStore(req.cacheKey);
                            UIDispatcher.BeginInvoke(() => { using (str) target.SetSource(str); });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each url to its one outstanding request and is guarded by locking the dictionary
        /// itself.
        /// </summary>
        private static readonly Dictionary<string, ImageRequest> pendingRequest = new Dictionary<string, ImageRequest>();

        internal class ImageRequest
        {
            public ImageRequest(string url, string cacheKey)
            {
                this.Url = url;
                this.cacheKey = cacheKey;
                SourceRefs = new List<WeakReference>();
            }

            public string Url { get; private set; }
            public IList<WeakReference> SourceRefs { get; private set; }

            private bool started;
            private WebClient wc;
            private HttpWebRequest webRequest;
            public string cacheKey;

            /// <summary>
            /// Start does nothing while started is true, so several callers in CacheImage can call
            /// it without sending a second HTTP request.
            /// </summary>
            public void Start()
            {
                lock (this)
                {
                    if (this.started) return;
                    this.started = true;
                    webRequest = (HttpWebRequest)WebRequest.CreateHttp(Url);
                    webRequest.BeginGetResponse(new AsyncCallback(OnGetResponseCompleted), this);
                }
            }

            /// <summary>
            /// Runs on the response thread and raises Completed with the body stream on success, or
            /// with IsError and the error response's stream (or null) for a WebException; any other
            /// exception ends without raising Completed.
            /// </summary>
            private static void OnGetResponseCompleted(IAsyncResult ar)
            {
                ImageRequest req = (ImageRequest)ar.AsyncState;
                if (req.Completed == null)
                    return;

                HttpWebResponse response = null;
                try
                {
                    response = (HttpWebResponse)req.webRequest.EndGetResponse(ar);
                    req.Completed(req, new ResponseEventArgs() {Response = response.GetResponseStream(), IsError = false});
                }
                catch (Exception e)
                {
                    if (e is WebException)
                    {
                        response = (HttpWebResponse)((WebException) e).Response;
                        req.Completed(req, new ResponseEventArgs() {Response = response != null ? response.GetResponseStream() : null, IsError = true});
                    }
                }
            }

            /// <summary>
            /// Clears started so the next Start sends a fresh request.
            /// </summary>
            public void Failed()
            {
                lock (this)
                {
                    this.started = false;
                }
            }

            public bool Started
            {
                get { return started; }
            }

            /// <summary>
            /// Acts only while started and only on the wc field, ignoring any exception from
            /// CancelAsync.
            /// </summary>
            public void Cancel()
            {
                WebClient tempWC;
                lock (this)
                {
                    if (!started) return;
                    tempWC = this.wc; this.wc = null;
                    if (tempWC != null)
                    {
                        try
                        {
                            tempWC.CancelAsync();
                        }
                        catch (Exception) { } // ignore we're no longer interested in the response
                    }
                }
            }

            public EventHandler Completed;
        }
    }

    /// <summary>
    /// Carries the response stream to Completed handlers; Response can be null when IsError is
    /// true.
    /// </summary>
    public class ResponseEventArgs : EventArgs
    {
        public Stream Response;
        public bool IsError;

    }
}
