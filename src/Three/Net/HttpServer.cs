/*
 * Coroutine helpers that fetch text, files and textures with UnityWebRequest and retry on network
 * errors. Each routine must be driven by a MonoBehaviour's StartCoroutine, which HttpServerManager
 * does, and it reports once through its callback, with null or an error JSON string on failure.
 * Files and textures are written to disk and reused whenever the file already exists, so the disk
 * path acts as the cache key; getSaveNameByUrl derives that path for textures. When
 * ThreeD.Instance.accessToken is not empty, requests carry it as a bearer token unless _PostText
 * is told needToken false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace CyneLor.Three.Net
{
    public class HttpServer
    {
        private const string TAG = "CyneLor.Three.Net.HttpServer";

        /// <summary>
        /// Timeouts are in seconds: the small one is used for text requests and the big one for
        /// file and texture downloads.
        /// </summary>
        private int smallTimeout = 20;
        private int bigTimeout = 120; // if not enough time to download the file into local, it will break down.

        /// <summary>
        /// Caps the number of attempts, not retries: with 3, a request is sent at most three times.
        /// </summary>
        private int maxResendCount = 3; // the count we tried to resend the request when there is net error

        public HttpServer()
        {

        }

        /// <summary>
        /// With resendInterval 0 there is one attempt, and a failure builds an error JSON string
        /// and stops. With a positive interval, failures are retried after that many seconds; e.g.
        /// interval 2 and three failures send at 0, 2 and 4 seconds, wait once more, then leave the
        /// loop with result still null.
        /// </summary>
        public IEnumerator _GetText(string url, Action<string> actionResult, int resendInterval = 0)
        {
            string result = null;
            int sendCount = 0;
            while (true)
            {
                sendCount++;
                if (sendCount > maxResendCount)
                    break;
                Logger.debug(TAG, "Get text from url: {0} for the {1}th time.", url, sendCount);
                using (UnityWebRequest uwr = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET))
                {
                    DownloadHandlerBuffer downloadHandler = new DownloadHandlerBuffer();
                    if (ThreeD.Instance.accessToken.Length > 0)
                    {
                        uwr.SetRequestHeader("Authorization", "Bearer " + ThreeD.Instance.accessToken);                        
                    }
                    uwr.timeout = smallTimeout;
                    uwr.downloadHandler = downloadHandler;
                    yield return uwr.SendWebRequest();
                    string netError = uwr.error;
                    if (netError != null)
                        Logger.error(TAG, "Get text from url: {0} with error: {1}.", url, netError);
                    // && binds tighter than ||, so the response counts as a result when there was
                    // no error or when the body is non-empty, which means an error response with a
                    // body is still returned as text.
                    if (netError == null || downloadHandler.text != string.Empty && downloadHandler.text != null)
                    {
                        result = downloadHandler.text;
                        break;
                    }
                    else if (resendInterval == 0)
                    {
                        // With retries off, callers see this JSON with an error member instead of
                        // null.
                        result = "{\"error\":\"Net Error\",\"message\":\"" + netError + "\"}";
                        break;
                    }
                }
                // Reached only after a failed attempt with a positive interval, because every
                // other path breaks out first.
                yield return new WaitForSeconds(resendInterval);
            }

            Logger.debug(TAG, "Get text from url: {0} with result: {1}.", url, result);
            if (actionResult != null)
                actionResult(result);
        }

        /// <summary>
        /// Skips the network entirely when the target file already exists, then reads the file back
        /// through WWW and hands its bytes to the callback.
        /// </summary>
        public IEnumerator _DownloadFile(string url, string downloadFilePathAndName, Action<byte[]> actionResult, int resendInterval = 0)
        {
            string netError = null;
            if (!File.Exists(downloadFilePathAndName))
            {
                int sendCount = 0;
                while (true)
                {
                    sendCount++;
                    if (sendCount > maxResendCount)
                        break;
                    Logger.debug(TAG, "Download file from url: {0} for the {1}th time.", url, sendCount);
                    using (UnityWebRequest uwr = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET))
                    {
                        if (ThreeD.Instance.accessToken.Length > 0)
                        {
                            uwr.SetRequestHeader("Authorization", "Bearer " + ThreeD.Instance.accessToken);
                        }
                        // removeFileOnAbort deletes a partly written file if the request is
                        // aborted, so an interrupted download leaves nothing that a later call
                        // would take as already downloaded.
                        DownloadHandlerFile downloadHandler = new DownloadHandlerFile(downloadFilePathAndName);
                        downloadHandler.removeFileOnAbort = true;
                        uwr.timeout = bigTimeout;
                        uwr.downloadHandler = downloadHandler;
                        yield return uwr.SendWebRequest();
                        netError = uwr.error;
                        if (netError != null)
                            Logger.error(TAG, "Download file from url: {0} with error: {1}.", url, netError);
                        // Unlike _GetText, a body does not count as success here; only a request
                        // without error ends the loop early, apart from the single-attempt case.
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
                if (actionResult != null)
                {
                    // The file is reread from disk through a file URL, because the handler only
                    // writes to the path and holds no bytes.
                    string fileUrl = "file:///" + downloadFilePathAndName;
                    Logger.debug(TAG, "Download file from url: {0} with result: {1}.", url, downloadFilePathAndName);
                    // 让WWW帮我们加载
                    WWW www = new WWW(fileUrl);
                    // 一定要假装等待一下，让WWW加载完后继续，这是Unity协同的写法
                    yield return www;

                    // netError stays null when the file already existed, so a cached file fails
                    // only on a local read error; a file left by a failed request is deleted so
                    // the next call downloads it again.
                    if (netError != null || www.error != null)
                    {
                        Logger.error(TAG, "Download file from url: {0} with local error: {1} and file: {2} will be deleted.", url,
                            www.error, downloadFilePathAndName);
                        File.Delete(downloadFilePathAndName);
                        actionResult(null);
                    }
                    else
                    {
                        actionResult(www.bytes);
                    }
                    // Disposal sits inside the callback check, so without a callback the file is
                    // neither read nor checked.
                    www.Dispose();
                }
            }
            else
            {
                actionResult?.Invoke(null);
            }
        }

        /// <summary>
        /// Same download-then-reload flow as _DownloadFile, but the path comes from
        /// getSaveNameByUrl and the file is decoded into a Texture2D.
        /// </summary>
        public IEnumerator _GetTexture(string url, Action<Texture2D> actionResult, int resendInterval = 0)
        {
            string downloadFilePathAndName = getSaveNameByUrl(url);
            string netError = null;
            if (!File.Exists(downloadFilePathAndName))
            {
                int sendCount = 0;
                while (true)
                {
                    sendCount++;
                    if (sendCount > maxResendCount)
                        break;
                    Logger.debug(TAG, "Get texture from url: {0} for the {1}th time.", url, sendCount);
                    using (UnityWebRequest uwr = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET))
                    {
                        if (ThreeD.Instance.accessToken.Length > 0)
                        {
                            uwr.SetRequestHeader("Authorization", "Bearer " + ThreeD.Instance.accessToken);
                        }
                        DownloadHandlerFile downloadHandler = new DownloadHandlerFile(downloadFilePathAndName);
                        downloadHandler.removeFileOnAbort = true;
                        uwr.timeout = bigTimeout;
                        uwr.downloadHandler = downloadHandler;
                        yield return uwr.SendWebRequest();
                        netError = uwr.error;
                        if (netError != null)
                            Logger.error(TAG, "Get texture from url: {0} with error: {1}.", url, netError);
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
                Logger.debug(TAG, "Get texture from url: {0} with result: {1}.", url,downloadFilePathAndName);
                // 让WWW帮我们加载
                WWW www = new WWW(fileUrl);
                // 一定要假装等待一下，让WWW加载完后继续，这是Unity协同的写法
                yield return www;

                if (actionResult != null)
                {
                    Texture2D texture = www.texture;
                    // A texture of exactly 8 by 8 pixels is rejected along with network or local
                    // read errors; the file is then deleted and the texture destroyed before null
                    // is passed on.
                    if (netError != null || www.error != null || (texture.width == 8 && texture.height == 8))
                    {
                        Logger.error(TAG, "Get texture from url: {0} with local error: {1}, texture width: {2} and height: {3} and file: {4} will be deleted.", url,
                            www.error, texture.width,texture.height,downloadFilePathAndName);
                        File.Delete(downloadFilePathAndName);
                        UnityEngine.Object.Destroy(texture);
                        actionResult(null);
                    }
                    else
                    {
                        actionResult(texture);
                    }
                }
                // Here the WWW object is disposed whether or not a callback was given.
                www.Dispose();
            }
            else
            {
                actionResult?.Invoke(null);
            }
        }

        /// <summary>
        /// Maps a URL to a file under Application.persistentDataPath using at most the last four
        /// path segments, and creates a directory for each of them except the last. Spaces are
        /// removed first, and the host and query take no part in the name.
        /// </summary>
        public static string getSaveNameByUrl(string url)
        {
            url = url.Replace(" ", string.Empty);
            Uri uri = new Uri(url);
            int layerCount = 4;
            if (uri.Segments.Length < 4)
            {
                layerCount = uri.Segments.Length;
            }
            string localPath = Application.persistentDataPath + "/";
            for (int i = 0; i < layerCount - 1; ++i)
            {
                // Example: for a path /a/b/c/d.png the segments are /, a/, b/, c/ and d.png,
                // layerCount is 4, the loop appends a/, b/ and c/, and the file is
                // persistentDataPath/a/b/c/d.png; a longer path such as /x/a/b/c/d.png gives the
                // same result because x/ is dropped.
                localPath += uri.Segments[uri.Segments.Length - (layerCount - i)];
                if (!Directory.Exists(localPath))
                {
                    Directory.CreateDirectory(localPath);
                }
            }
            return localPath + uri.Segments[uri.Segments.Length - 1];
        }

        /// <summary>
        /// Same attempt loop and error JSON as _GetText, but sent as a multipart POST, and the same
        /// form section list is posted on every attempt.
        /// </summary>
        public IEnumerator _PostText(string serverURL, List<IMultipartFormSection> lstformData, Action<string> actionResult, int resendInterval = 0, bool needToken = true)
        {
            string result = null;
            int sendCount = 0;
            while (true)
            {
                sendCount++;
                if (sendCount > maxResendCount)
                    break;
                Logger.debug(TAG, "Post text from url: {0} for the {1}th time.", serverURL, sendCount);
                using (UnityWebRequest uwr = UnityWebRequest.Post(serverURL, lstformData))
                {
                    if (needToken && ThreeD.Instance.accessToken.Length > 0)
                    {
                        uwr.SetRequestHeader("Authorization", "Bearer " + ThreeD.Instance.accessToken);
                    }
                    DownloadHandlerBuffer downloadHandler = new DownloadHandlerBuffer();
                    uwr.timeout = smallTimeout;
                    uwr.downloadHandler = downloadHandler;
                    yield return uwr.SendWebRequest();
                    string netError = uwr.error;
                    if (netError != null)
                        Logger.error(TAG, "Post text from url: {0} with error: {1}.", serverURL, netError);
                    if (netError == null || downloadHandler.text != string.Empty && downloadHandler.text != null)
                    {
                        result = downloadHandler.text;
                        break;
                    }
                    else if (resendInterval == 0)
                    {
                        result = "{\"error\":\"Net Error\",\"message\":\"" + netError + "\"}";
                        break;
                    }
                }
                yield return new WaitForSeconds(resendInterval);
            }

            Logger.debug(TAG, "Post text from url: {0} with result: {1}.", serverURL, result);

            if (actionResult != null)
                actionResult(result);
        }
    }
}
