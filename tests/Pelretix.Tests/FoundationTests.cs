/*
 * Tests the app's lower layers on their own, without the API server. It covers DataStore and
 * DataShare reads and writes, WebRequestHelper GET and POST and the multipart upload against a
 * Listener, CacheStore files, StringUtil escaping, and the age text of TwitterCreateTime2String.
 * The constructor clears the default proxy, so requests go straight to the loopback Listener. The
 * local Call helper returns what reached requestReceived or requestFailed as a pair, with the
 * other side null.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Pelretix.API;
using Pelretix.Cache;
using Pelretix.Converters;
using Pelretix.Data;
using Pelretix.Utils;
using Xunit;

namespace Pelretix.Tests;

public class FoundationTests
{
    public FoundationTests()
    {
        // A JobTest run earlier may have left DefaultWebProxy on its server. Test parallelism is
        // disabled for the assembly, so this setting holds for the whole test.
        System.Net.WebRequest.DefaultWebProxy = null;
    }

    /// <summary>
    /// The started callback must run before the request method returns, since sent is checked right
    /// after the call. The answer then has ten seconds to arrive.
    /// </summary>
    private static (string received, string failed) Call(Action<Action, Action<string>, Action<string>> request)
    {
        var done = new TaskCompletionSource<(string, string)>();
        bool sent = false;
        request(() => sent = true, r => done.SetResult((r, null)), e => done.SetResult((null, e)));
        Assert.True(sent);
        Assert.True(done.Task.Wait(10000));
        return done.Task.Result;
    }

    [Fact]
    public void DataStoreReadsDefaultForMissingAndNullAfterSignOut()
    {
        // A key never written reads as default(T): null for string, 0 for int.
        Assert.Null(DataStore.Read<string>("NoSuchKey"));
        Assert.Equal(0, DataStore.Read<int>("NoSuchKey"));
        DataStore.Write("SignedOutKey", "42");
        Assert.Equal("42", DataStore.Read<string>("SignedOutKey"));
        // Writing null makes the next read give null, not the earlier value.
        DataStore.Write<string>("SignedOutKey", null);
        Assert.Null(DataStore.Read<string>("SignedOutKey"));

        Assert.Null(DataShare.Read("NoSuchKey"));
        DataShare.Write("SharedKey", 7);
        Assert.Equal(7, DataShare.Read("SharedKey"));
    }

    [Fact]
    public void GetAppendsParametersAndPostSendsThemAsForm()
    {
        using var listener = new Listener();
        // The b value is already escaped. The echoes below show it sent as given, with no second
        // escaping.
        var parameters = new Dictionary<string, string> { { "a", "1" }, { "b", "x%26y" } };
        var get = Call((s, r, f) => WebRequestHelper.DoGetRequest(listener.Url + "get", parameters, s, r, f));
        // The Listener echoes method, content type, query and body. A GET has no content type,
        // hence the two spaces, and its body after the bar is empty.
        Assert.Equal("GET  ?a=1&b=x%26y|", get.received);
        var post = Call((s, r, f) => WebRequestHelper.DoPostRequest(listener.Url + "post", parameters, s, r, f));
        // POST moves the same pairs into a form-encoded body and leaves the query empty.
        Assert.Equal("POST application/x-www-form-urlencoded |a=1&b=x%26y", post.received);
    }

    [Fact]
    public void FailedRequestsReachRequestFailed()
    {
        using var listener = new Listener();
        var parameters = new Dictionary<string, string>();
        // A 500 reply reaches requestFailed with a message and does not reach requestReceived.
        var error = Call((s, r, f) => WebRequestHelper.DoGetRequest(listener.Url + "fail", parameters, s, r, f));
        Assert.Null(error.received);
        Assert.False(string.IsNullOrEmpty(error.failed));
        // A port just found free has no listener, so the connection is refused, and that failure
        // also reaches requestFailed.
        var refused = Call((s, r, f) => WebRequestHelper.DoPostRequest("http://127.0.0.1:" + Listener.FreePort() + "/", parameters, s, r, f));
        Assert.False(string.IsNullOrEmpty(refused.failed));
    }

    [Fact]
    public void MultipartUploadSendsFieldsAndFileParts()
    {
        using var listener = new Listener();
        var done = new TaskCompletionSource<string>();
        var parameters = new Dictionary<string, object>
        {
            { "access_token", "t1" },
            { "attach[]", new UploadFileRequest.FileParameter(Encoding.UTF8.GetBytes("PNGDATA"), "nofilename") }
        };
        new UploadFileRequest.HttpMultipartFormRequest().AsyncHttpRequest(listener.Url, parameters, done.SetResult);
        Assert.True(done.Task.Wait(10000));
        string reply = done.Task.Result;
        // The Listener echoes the Content-Type, so the boundary is the text after boundary= up to
        // the next space.
        string boundary = reply.Split("boundary=")[1].Split(' ')[0];
        // A string value becomes a plain form-data part. The FileParameter part also names its
        // file, and the last part is followed by the boundary closed with two dashes.
        Assert.Contains("--" + boundary + "\r\nContent-Disposition: form-data; name=\"access_token\"\r\n\r\nt1\r\n", reply);
        Assert.Contains("name=\"attach[]\"; filename=\"nofilename\"", reply);
        Assert.Contains("\r\n\r\nPNGDATA\r\n--" + boundary + "--\r\n", reply);

        var failed = new TaskCompletionSource<string>();
        // On a 500 reply the upload's single callback gets null.
        new UploadFileRequest.HttpMultipartFormRequest().AsyncHttpRequest(listener.Url + "fail", parameters, failed.SetResult);
        Assert.True(failed.Task.Wait(10000));
        Assert.Null(failed.Task.Result);
    }

    [Fact]
    public void CacheStoreKeepsEachUrlInItsOwnFile()
    {
        // A new GUID in the query makes this a URL that has never been cached.
        string url = "http://img.example/a/b.jpg?size=" + Guid.NewGuid();
        Assert.False(CacheStore.FileExists(url));
        CacheStore.SaveNetToIsoStore(url, new MemoryStream(new byte[] { 1, 2, 3 }));
        Assert.True(CacheStore.FileExists(url));
        // The URL with one more character maps to a different file, so the query counts toward the
        // file's identity.
        Assert.False(CacheStore.FileExists(url + "0"));
        using var stream = CacheStore.StreamFileFromIsoStore(url);
        var copy = new MemoryStream();
        stream.CopyTo(copy);
        Assert.Equal(new byte[] { 1, 2, 3 }, copy.ToArray());
    }

    [Fact]
    public void SpecialCharactersAreAllEscaped()
    {
        // Each of & + % / ? = becomes its %XX code with capital hex digits.
        Assert.Equal("a%26b%2Bc%25d%2Fe%3Ff%3Dg", StringUtil.ConvertSpecialChar("a&b+c%d/e?f=g"));
    }

    /// <summary>
    /// Numbers are an age in seconds. Under 60 shows just now and 60 shows one minute. 7199 shows
    /// one hour, because 7199/3600 is 1.99 and is cut down. 172800 is exactly two days. Text that
    /// is not a number is shown unchanged.
    /// </summary>
    [Theory]
    [InlineData("1", "刚刚")]
    [InlineData("59", "刚刚")]
    [InlineData("60", "1分钟前")]
    [InlineData("7199", "1小时前")]
    [InlineData("172800", "2天前")]
    [InlineData("2012-01-01", "2012-01-01")]
    public void CreateTimeShowsTheAgeInSeconds(string value, string shown)
    {
        Assert.Equal(shown, new TwitterCreateTime2String().Convert(value, null, null, null));
    }
}
