/*
 * Keeps one persistent GameObject that runs HttpServer coroutines and holds the bearer header
 * those requests read. Downloads and texture fetches are shared per URL. The first call starts the
 * request, and calls for the same URL while it is in flight chain their callbacks onto it. Fetched
 * textures are stored in a TexturePool, so GetTexture for a cached URL needs no request. Blocking
 * SyncGetText and SyncPostText use HttpWebRequest with the same header and turn any exception into
 * a JSON error string.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;
using System.Net;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;

namespace CyneLor.Net
{
    public class HttpServerManager : MonoBehaviour
    {

        private const string TAG = "CyneLor.Net.HttpServerManager";

        private static HttpServerManager instance;
        /// <summary>
        /// An empty string means no token, so requests go out without Authorization.
        /// </summary>
        private string authorizationHeader = string.Empty;
        private HttpServer httpServer = new HttpServer();
        /// <summary>
        /// Maps each in-flight download URL to the combined callbacks of every caller waiting on
        /// it. The entry is removed once the download reports.
        /// </summary>
        private Dictionary<string, System.Action<byte[]>> nowDownloadFileHttpServers = new Dictionary<string, System.Action<byte[]>>();
        private Dictionary<string, System.Action<Texture2D>> nowTextureFileHttpServers = new Dictionary<string, System.Action<Texture2D>>();

        /// <summary>
        /// HttpServer calls this instead of the original callback when an authorized GET returns
        /// 401. It passes the URL, the callback and the resend interval. The POST hook below also
        /// receives the form sections.
        /// </summary>
        public System.Action<string, System.Action<string>,int> OnAccessTokenInvalidWhenGetText;

        public System.Action<string, List<IMultipartFormSection>, System.Action<string>,int> OnAccessTokenInvalidWhenPostText;

        private TexturePool texturePool = new TexturePool();

        public HttpServerManager()
        {
            
        }

        public string AuthorizationHeader
        {
            get
            {
                return authorizationHeader;
            }
        }

        /// <summary>
        /// Stores "Bearer " plus the token; null or empty clears it. Requests read the header when
        /// they are built, so ones already sent are unaffected.
        /// </summary>
        public void UpdateAuthorization(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                authorizationHeader = string.Empty;
            }
            else
            {
                authorizationHeader = "Bearer " + token;
            }
        }


        /// <summary>
        /// On first access this creates the GameObject, adds the component, keeps it across scene
        /// loads and sets up the texture pool.
        /// </summary>
        public static HttpServerManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("HttpServerManager");
                    instance = go.AddComponent<HttpServerManager>();
                    DontDestroyOnLoad(go);
                    instance.texturePool.Init();
                }
                return instance;
            }
        }

        /// <summary>
        /// Destroys the object found by name and clears the reference, which also stops its running
        /// coroutines, so their callbacks never fire. The next Instance read builds a new manager
        /// with no header, empty in-flight maps and an empty texture pool.
        /// </summary>
        public static void DeleteOld()
        {
            Destroy(GameObject.Find("HttpServerManager"));
            instance = null;

        }

        
        /// <summary>
        /// 尝试的下载文本
        /// </summary>
        /// <param name="url"></param>
        /// <param name="actionResult"></param>
        /// <param name="resendInterval"></param>
        public void GetText(string url, System.Action<string> actionResult, int resendInterval = 0)
        {
            StartCoroutine(httpServer._GetText(url, actionResult, resendInterval));
        }

        /// <summary>
        /// 尝试的下载二进制文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="downloadFilePathAndName"></param>
        /// <param name="actionResult"></param>
        /// <param name="resendInterval"></param>
        public void DownloadFile(string url, string downloadFilePathAndName, System.Action<byte[]> actionResult = null, int resendInterval = 0)
        {
            // Requests are matched by url alone. A second call with the same URL but a different
            // target path joins the first download, and its path is ignored.
            bool contain = nowDownloadFileHttpServers.ContainsKey(url);
            Logger.debug(TAG, "Download file with url: {0} and current http server pool size: {1} and whether already in request pool: {2}.", url, nowDownloadFileHttpServers.Count, contain);
            if (!contain)
            {
                nowDownloadFileHttpServers.Add(url, actionResult);
                // The entry is read when the download finishes, not captured now, so callbacks
                // added while it runs are included. Removing it afterwards lets a later call start
                // a new request, which then finds the file on disk.
                System.Action<byte[]> callback = (byte[] data) =>
                {
                    if (nowDownloadFileHttpServers[url] != null)
                    {
                        nowDownloadFileHttpServers[url](data);
                    }
                    nowDownloadFileHttpServers.Remove(url);
                };
                StartCoroutine(httpServer._DownloadFile(url, downloadFilePathAndName, callback, resendInterval));
            }
            else
            {
                System.Action<byte[]> multiCallback;
                if (nowDownloadFileHttpServers.TryGetValue(url, out multiCallback))
                {
                    // += produces a new multicast delegate and leaves the stored one unchanged, so
                    // the result must be written back.
                    multiCallback += actionResult;
                    nowDownloadFileHttpServers[url] = multiCallback;
                }
            }
        }

        /// <summary>
        /// 尝试的获取纹理
        /// </summary>
        /// <param name="url"></param>
        /// <param name="actionResult"></param>
        /// <param name="resendInterval"></param>
        public void GetTexture(string url, System.Action<Texture2D> actionResult, int resendInterval = 0)
        {
            // On a cache hit the callback runs synchronously, before GetTexture returns. On a miss
            // it runs in a later frame.
            if(texturePool.HasTexture(url))
            {                
                actionResult(texturePool.GetTexture(url));
                return;
            }

            bool contain = nowTextureFileHttpServers.ContainsKey(url);
            Logger.debug(TAG, "Get texture with url: {0} and current http server pool size: {1} and whether already in request pool: {2}.", url, nowTextureFileHttpServers.Count, contain);
            if (!contain)
            {
                
                nowTextureFileHttpServers.Add(url, actionResult);
                System.Action<Texture2D> callback = (Texture2D data) =>
                {
                    // Only non-null textures are pooled, and every waiting caller receives that
                    // same Texture2D instance.
                    if(data!=null)
                    {
                        texturePool.AddTexture(url, data);
                    }
                    nowTextureFileHttpServers[url](data);
                    nowTextureFileHttpServers.Remove(url);
                };
                StartCoroutine(httpServer._GetTexture(url, callback, resendInterval));
            }
            else
            {
                System.Action<Texture2D> multiCallback;
                if (nowTextureFileHttpServers.TryGetValue(url, out multiCallback))
                {
                    multiCallback += actionResult;
                    nowTextureFileHttpServers[url] = multiCallback;
                }
            }
        }

        /// <summary>
        /// 尝试的Post数据
        /// </summary>
        /// <param name="serverURL"></param>
        /// <param name="lstformData"></param>
        /// <param name="actionResult"></param>
        /// <param name="resendInterval"></param>
        public void Post(string serverURL, List<IMultipartFormSection> lstformData, System.Action<string> actionResult, int resendInterval = 0)
        {
            StartCoroutine(httpServer._PostText(serverURL, lstformData, actionResult, resendInterval));
        }

        /// <summary>
        /// 尝试的Post数据
        /// </summary>
        /// <param name="url"></param>
        /// <param name="stringDict"></param>
        public string SyncPostText(string url, Dictionary<string, string> stringDict)
        {
            return  SyncPostText(url,stringDict,30);
        }

        /// <summary>
        /// Blocks the calling thread until the reply arrives or timeOut seconds pass, converted
        /// here to milliseconds. Any exception, not only a timeout, yields the error JSON whose
        /// message is timeout.
        /// </summary>
        public string SyncPostText(string url, Dictionary<string, string> stringDict, int timeOut)
        {
            string text = string.Empty;
            try
            {
                Logger.debug(TAG, "Sync post text from url: {0}.", url);
                //构造http请求的对象
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
                //添加https证书
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
                //post
                webrequest.Method = UnityWebRequest.kHttpVerbPOST;
                //超时时间
                webrequest.Timeout = timeOut * 1000;
                webrequest.ContentType = "application/x-www-form-urlencoded";

                //认证
                if (!string.IsNullOrEmpty(AuthorizationHeader))
                {
                    //认证
                    webrequest.PreAuthenticate = true;
                    webrequest.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;

                    webrequest.Headers.Add("Authorization", AuthorizationHeader);

                }

                //拼装数据

                StringBuilder builder = new StringBuilder();
                int i = 0;
                // Keys are written as they are, while values go through Uri.EscapeDataString. i
                // only decides whether a separating & is needed. For example, {a:"1 2", b:"x"}
                // becomes a=1%202&b=x.
                foreach (KeyValuePair<string, string> pair in stringDict)
                {
                    if (i > 0)
                    {
                        builder.AppendFormat("&{0}={1}", pair.Key, Uri.EscapeDataString(pair.Value));
                    }
                    else
                    {
                        builder.AppendFormat("{0}={1}", pair.Key, Uri.EscapeDataString(pair.Value));
                    }
                    i++;
                }
                Logger.debug(TAG, "Sync post text from url: {0} with keys: {1}.", url, string.Join(",", new List<string>(stringDict.Keys).ToArray()));
                // ASCII encoding is enough for the values, because EscapeDataString
                // percent-encodes every non-ASCII character.
                byte[] data = Encoding.ASCII.GetBytes(builder.ToString());

                using (Stream newStream = webrequest.GetRequestStream())
                {
                    newStream.Write(data, 0, data.Length);
                }


                // GetResponse throws WebException for non-success status codes, so a 4xx or 5xx
                // reply goes to the catch block and comes back as the error JSON.
                HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse();
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    text = sr.ReadToEnd();
                }
                response.Close();
                webrequest.Abort();
            }
            catch (System.Exception ex)
            {
                Logger.exception(TAG, "Sync post text from url: {0} with error.", ex,url);
                //超时
                text = "{\"error\":\"SyncPostText Error\",\"message\":\"timeout\"}";
            }
            Logger.debug(TAG, "Sync post text from url: {0} with result: {1}.", url, text);
            return text;
        }

        /// <summary>
        /// Both sync methods install this as the process-wide ServicePointManager callback, so it
        /// applies to every HttpWebRequest. With no policy errors it accepts. A name mismatch or a
        /// missing certificate is rejected. For each chain status other than
        /// RevocationStatusUnknown, it rebuilds the same chain with online revocation checking and
        /// a one-minute timeout, and rejects on the first failed build. A chain with only that
        /// status is accepted.
        /// </summary>
        public bool MyRemoteCertificateValidationCallback(System.Object sender,
        X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            bool isOk = true;
            //证书
            if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
            {
                if ((sslPolicyErrors & (System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch | System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
                {
                    return false;
                }
                for (int i = 0; i < chain.ChainStatus.Length; i++)
                {
                    if (chain.ChainStatus[i].Status == X509ChainStatusFlags.RevocationStatusUnknown) continue;
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

                    bool chainIsValid = chain.Build((X509Certificate2)certificate);
                    if (!chainIsValid)
                    {
                        isOk = false;
                        break;
                    }
                }
            }
            return isOk;
        }

        /// <summary>
        /// 尝试的获取文本
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string SyncGetText(string url)
        {
            return SyncGetText(url,30);
        }

        /// <summary>
        /// 尝试的获取文本
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string SyncGetText(string url, int timeOut)
        {
            // Same header and certificate setup as SyncPostText, but for a GET. Defaults to 30
            // seconds when called through the one-argument overload.
            Logger.debug(TAG, "Sync get text from url: {0}.", url);
            string text = null;

            //构造http请求的对象
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
            //添加https证书
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
            //get
            webrequest.Method = UnityWebRequest.kHttpVerbGET;
            // Expect100Continue is set on the ServicePoint, which requests to the same host share,
            // so it also stays off for their later requests.
            webrequest.ServicePoint.Expect100Continue = false;

            webrequest.Timeout = timeOut * 1000;

            //认证
            if (!string.IsNullOrEmpty(AuthorizationHeader))
            {
                //认证
                webrequest.PreAuthenticate = true;
                webrequest.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;

                webrequest.Headers.Add("Authorization", AuthorizationHeader);

            }

            // Declared outside the try block so finally can close whichever of the two was opened.
            StreamReader reader = null;
            WebResponse response = null;
            //向被请求资源发送请求数据，并获得响应流reader
            try
            {
                response = webrequest.GetResponse();
                reader = new StreamReader(response.GetResponseStream());
                //读取数据指定地址返回的Html文档
                return text = reader.ReadToEnd();
            }
            catch (System.Exception ex)
            {
                Logger.exception(TAG, "Sync get text from url: {0} with error.", ex, url);
                //超时
                return text = "{\"error\":\"SyncGetText Error\",\"message\":\"timeout\"}";
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
                reader = null;
                webrequest = null;

                // Runs after the return value is fixed. text already holds either the body or the
                // error JSON, because both returns assign it first.
                Logger.debug(TAG, "Sync get text from url: {0} with result: {1}.", url, text);
            }
        }

    }
}
