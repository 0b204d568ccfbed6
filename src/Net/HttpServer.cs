/*
 * Wraps UnityWebRequest in coroutines that fetch text, post multipart forms, or download a file or
 * texture to disk, and each one reports through a callback. Every request carries the bearer
 * header held by HttpServerManager, when one is set, plus a language cookie taken from
 * LanguageManager. The text methods try at most maxResendCount times, waiting resendInterval
 * seconds between tries, and pass a 401 on an authorized request to the manager's token-invalid
 * hooks. The download methods skip the network when the target file already exists, then read the
 * file back from disk to produce bytes or a Texture2D.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using UnityEngine.Networking;
using System.Collections.Generic;
using CyneLor.Localization;


namespace CyneLor.Net
{
    public class HttpServer
    {

        private const string TAG = "CyneLor.Net.HttpServer";

        /// <summary>
        /// Both timeouts are in seconds, as UnityWebRequest.timeout expects: the small one for text
        /// requests, the big one for file and texture downloads.
        /// </summary>
        int smallTimeout = 20;
        int bigTimeout = 120;
        /// <summary>
        /// This limit includes the first send. With 3, each loop sends at most three requests.
        /// </summary>
        int maxResendCount = 3;

        public HttpServer()
        {
        }

        /// <summary>
        /// Returns whether a header was actually added. The text methods use that to tell whether a
        /// 401 means the stored token is no longer accepted. An empty stored header leaves the
        /// request anonymous and returns false.
        /// </summary>
        private bool SetAuthorizationHeader(UnityWebRequest request)
        {
            if (!string.IsNullOrEmpty(HttpServerManager.Instance.AuthorizationHeader))
            {
                request.SetRequestHeader("Authorization", HttpServerManager.Instance.AuthorizationHeader);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Sets the cookie to zh-CN or en from the current language. Any other language sends no
        /// Cookie header.
        /// </summary>
        void SetUserLanguageCookie(UnityEngine.Networking.UnityWebRequest request)
        {
            Language language = LanguageManager.Instance.CurrentLanguage;
            if (language == Language.Chinese)
            {
                request.SetRequestHeader("Cookie", "userLanguage=zh-CN; ");
            }
            else if (language == Language.English)
            {
                request.SetRequestHeader("Cookie", "userLanguage=en; ");
            }

        }

        /// <summary>
        /// GETs url into a string and passes it to actionResult. The one exception is a 401 handed
        /// to OnAccessTokenInvalidWhenGetText, which then takes the callback over. With
        /// resendInterval 0, the first failure ends the loop with a JSON error string. With a
        /// positive value, it waits and retries until the attempt limit.
        /// </summary>
        public IEnumerator _GetText(string url, System.Action<string> actionResult, int resendInterval = 0)
        {
            string result = null;
            int sendCount = 0;

            while (true)
            {
                ++sendCount;
                // Reached only when resendInterval is nonzero and every attempt failed. result is
                // still null here, so the callback receives null.
                if (sendCount > maxResendCount)
                {
                    break;
                }
                Logger.debug(TAG, "Get text from url: {0} for the {1}th time.", url, sendCount);
                using (UnityWebRequest uwr = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET))
                {
                    DownloadHandlerBuffer downloadHandler = new DownloadHandlerBuffer();
                    //设置认证请求头
                    bool haveSetAuthorizationHeader = SetAuthorizationHeader(uwr);

                    SetUserLanguageCookie(uwr);
                    uwr.timeout = smallTimeout;
                    uwr.downloadHandler = downloadHandler;

                    yield return uwr.SendWebRequest();
                    // Checked only when a header was sent, so an anonymous 401 takes the normal
                    // error path. Without a hook the callback gets null; with one, the hook gets
                    // url, callback and interval, and this coroutine ends without calling back.
                    if (haveSetAuthorizationHeader && uwr.responseCode == 401)
                    {
                        //AccessToken失效了
                        if (HttpServerManager.Instance.OnAccessTokenInvalidWhenGetText == null)
                        {
                            if (actionResult != null)
                            {
                                actionResult(result);
                            }
                        }
                        else
                        {
                            HttpServerManager.Instance.OnAccessTokenInvalidWhenGetText(url, actionResult, resendInterval);
                        }
                        yield break;
                    }
                    string netError = uwr.error;
                    if (netError != null)
                    {
                        Logger.error(TAG, "Get text from url: {0} with error: {1}.", url, netError);
                    }
                    // A non-empty body counts as a result even when error is set. An HTTP error
                    // reply such as a 500 with a JSON message is therefore returned to the caller
                    // instead of being retried.
                    if (netError == null || (downloadHandler.text != string.Empty && downloadHandler.text != null))
                    {
                        result = downloadHandler.text;
                        break;
                    }
                    if (resendInterval == 0)
                    {
                        // Wraps the network error in a JSON object with error and message keys, so
                        // callers can parse it the same way as a server reply.
                        result = "{\"error\":\"Net Error\",\"message\":\"" + netError + "\"}";
                        break;
                    }
                }
                yield return new WaitForSeconds(resendInterval);
            }
            Logger.debug(TAG, "Get text from url: {0} with result: {1}.", url, result);
            if (actionResult != null)
            {
                actionResult(result);
            }
        }

        /// <summary>
        /// Downloads url straight to downloadFilePathAndName and hands back the file's bytes. An
        /// existing file counts as a finished download and is read without any request.
        /// </summary>
        public IEnumerator _DownloadFile(string url, string downloadFilePathAndName, System.Action<byte[]> actionResult, int resendInterval = 0)
        {
            string netError = null;
            if (!File.Exists(downloadFilePathAndName))
            {
                int sendCount = 0;
                while (true)
                {
                    ++sendCount;
                    if (sendCount > maxResendCount)
                    {
                        break;
                    }
                    Logger.debug(TAG, "Download file from url: {0} for the {1}th time.", url, sendCount);
                    using (UnityWebRequest uwr = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET))
                    {
                        SetAuthorizationHeader(uwr);

                        SetUserLanguageCookie(uwr);

                        DownloadHandlerFile downloadHandler = new DownloadHandlerFile(downloadFilePathAndName);
                        // If the request is aborted, the partly written file is removed. Otherwise
                        // the File.Exists check below would take it for a complete download.
                        downloadHandler.removeFileOnAbort = true;

                        uwr.timeout = bigTimeout;
                        uwr.downloadHandler = downloadHandler;
                        yield return uwr.SendWebRequest();

                        netError = uwr.error;
                        if (netError != null)
                        {
                            Logger.error(TAG, "Download file from url: {0} with error: {1}.", url, netError);
                        }
                        // No body check here: success or a zero interval ends the loop, and
                        // anything else retries after the wait.
                        if (netError == null || resendInterval == 0)
                        {
                            break;
                        }
                    }
                    yield return new WaitForSeconds(resendInterval);
                }
            }
            // netError holds the last attempt's error. When it is set, the file is deleted and
            // null is reported, so a failed download is not kept. With no callback the file is
            // neither read nor checked.
            if (File.Exists(downloadFilePathAndName))
            {
                if (actionResult != null)
                {
                    // The bytes come from a local WWW load, because DownloadHandlerFile writes to
                    // disk instead of buffering in memory.
                    string fileUrl = "file:///" + downloadFilePathAndName;
                    Logger.debug(TAG, "Download file from url: {0} with result: {1}.", url, downloadFilePathAndName);
                    WWW www = new WWW(fileUrl);
                    yield return www;
                    if (netError != null || www.error != null)
                    {
                        Logger.error(TAG, "Download file from url: {0} with local error: {1} and file: {2} will be deleted.", url, www.error, downloadFilePathAndName);
                        File.Delete(downloadFilePathAndName);
                        actionResult(null);
                    }
                    else
                    {
                        actionResult(www.bytes);
                    }
                    www.Dispose();
                }
            }
            else if (actionResult != null)
            {
                actionResult(null);
            }
        }

        /// <summary>
        /// Follows the same download-then-read flow as _DownloadFile, but getSaveNameByUrl chooses
        /// the cache path from the URL, and the result is a decoded Texture2D.
        /// </summary>
        public IEnumerator _GetTexture(string url, System.Action<Texture2D> actionResult, int resendInterval = 0)
        {
            string downloadFilePathAndName = getSaveNameByUrl(url);

            string netError = null;
            if (!File.Exists(downloadFilePathAndName))
            {
                int sendCount = 0;
                while (true)
                {
                    ++sendCount;
                    if (sendCount > maxResendCount)
                    {
                        break;
                    }
                    Logger.debug(TAG, "Get texture from url: {0} for the {1}th time.", url, sendCount);
                    using (UnityWebRequest uwr = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET))
                    {
                        SetAuthorizationHeader(uwr);

                        SetUserLanguageCookie(uwr);

                        DownloadHandlerFile downloadHandler = new DownloadHandlerFile(downloadFilePathAndName);
                        downloadHandler.removeFileOnAbort = true;

                        uwr.timeout = bigTimeout;
                        uwr.downloadHandler = downloadHandler;

                        yield return uwr.SendWebRequest();

                        netError = uwr.error;
                        if (netError != null)
                        {
                            Logger.error(TAG, "Get texture from url: {0} with error: {1}.", url, netError);
                        }
                        if (netError == null || resendInterval == 0)
                        {
                            break;
                        }
                    }
                    yield return new WaitForSeconds(resendInterval);
                }

            }

            if (File.Exists(downloadFilePathAndName))
            {
                string fileUrl = "file:///" + downloadFilePathAndName;
                Logger.debug(TAG, "Get texture from url: {0} with result: {1}.", url, downloadFilePathAndName);
                WWW www = new WWW(fileUrl);
                yield return www;
                if (actionResult != null)
                {
                    Texture2D texture = www.texture;
                    // An 8x8 texture is treated as a failed decode, since Unity returns an 8x8
                    // placeholder for data it cannot read. A real 8x8 image is rejected in the
                    // same way.
                    if (netError != null || www.error != null || (texture.width == 8 && texture.height == 8))
                    {
                        Logger.error(TAG, "Get texture from url: {0} with local error: {1}, texture width: {2} and height: {3} and file: {4} will be deleted.", url, www.error, texture.width, texture.height, downloadFilePathAndName);
                        // The rejected texture is destroyed before null is reported so it does not
                        // stay in memory.
                        GameObject.Destroy(texture);
                        File.Delete(downloadFilePathAndName);
                        actionResult(null);
                    }
                    else
                    {
                        actionResult(texture);
                    }
                }
                www.Dispose();
            }
            else if (actionResult != null)
            {
                actionResult(null);
            }
        }

        //解析Url获取文件存储本地地址
        public static string getSaveNameByUrl(string url)
        {
            url = url.Replace(" ", string.Empty);
            Uri uri = new Uri(url);

            int layerCount = 4;
            // Short paths use every segment, including the leading "/" root segment, which only
            // adds an extra separator.
            if (uri.Segments.Length < 4)
                layerCount = uri.Segments.Length;

            string path = UnityEngine.Application.persistentDataPath + "/";
            string basePath = Path.GetFullPath(path);
            for (int i = 0; i < layerCount - 1; i++)
            {
                path += uri.Segments[uri.Segments.Length - (layerCount - i)];
                // Each folder is checked before it is created, and the final path is checked once
                // more, so nothing under this method lies outside the data folder.
                EnsureInsideFolder(basePath, path, url);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }

            string savePath = path + uri.Segments[uri.Segments.Length - 1];
            EnsureInsideFolder(basePath, savePath, url);
            return savePath;
        }

        /// <summary>
        /// Resolves candidate to an absolute path and throws ArgumentException unless it starts
        /// with basePath, compared ordinally. basePath ends with a separator, so a sibling folder
        /// whose name merely begins with the same text fails the check.
        /// </summary>
        private static void EnsureInsideFolder(string basePath, string candidate, string url)
        {
            string fullPath = Path.GetFullPath(candidate);
            if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
            {
                throw new ArgumentException("Url maps outside of the data folder: " + url);
            }
        }

        /// <summary>
        /// Follows the same retry, 401 and result rules as _GetText for a multipart POST. needToken
        /// false sends no Authorization header, and that also disables the 401 hook.
        /// </summary>
        public IEnumerator _PostText(string serverURL, List<IMultipartFormSection> lstformData, System.Action<string> actionResult, int resendInterval = 0, bool needToken = true)
        {
            string result = null;
            int sendCount = 0;
            while (true)
            {
                ++sendCount;
                if (sendCount > maxResendCount)
                {
                    break;
                }
                Logger.debug(TAG, "Post text from url: {0} for the {1}th time.", serverURL, sendCount);

                // A new request is built from the same form sections on every attempt, because the
                // using block disposes the previous one.
                using (UnityWebRequest uwr = UnityWebRequest.Post(serverURL, lstformData))
                {
                    bool haveSetAuthorizationHeader = needToken && SetAuthorizationHeader(uwr);

                    SetUserLanguageCookie(uwr);

                    DownloadHandlerBuffer downloadHandler = new DownloadHandlerBuffer();
                    uwr.timeout = smallTimeout;
                    uwr.downloadHandler = downloadHandler;

                    yield return uwr.SendWebRequest();

                    Debug.LogFormat("isHttpError: {0}, isNetworkError: {1}, error: {2}, HTTP Response Code: {3}",uwr.isHttpError,uwr.isNetworkError,uwr.error,uwr.responseCode);

                    if (haveSetAuthorizationHeader && uwr.responseCode == 401)
                    {
                        //AccessToken失效了
                        if (HttpServerManager.Instance.OnAccessTokenInvalidWhenPostText == null)
                        {
                            if (actionResult != null)
                            {
                                actionResult(result);
                            }
                        }
                        else
                        {
                            HttpServerManager.Instance.OnAccessTokenInvalidWhenPostText(serverURL, lstformData, actionResult, resendInterval);
                        }
                        yield break;
                    }

                    string netError = uwr.error;
                    if (netError != null)
                    {
                        Logger.error(TAG, "Post text from url: {0} with error: {1}.", serverURL, netError);
                    }
                    if (netError == null || (downloadHandler.text != string.Empty && downloadHandler.text != null))
                    {
                        result = downloadHandler.text;
                        break;
                    }
                    if (resendInterval == 0)
                    {
                        result = "{\"error\":\"Net Error\",\"message\":\"" + netError + "\"}";
                        break;
                    }
                }
                yield return new WaitForSeconds(resendInterval);
            }

            Logger.debug(TAG, "Post text from url: {0} with result: {1}.", serverURL, result);
            if (actionResult != null)
            {
                actionResult(result);
            }
        }

    }
}
