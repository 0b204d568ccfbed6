/*
 * Runs the HTTP helpers from a single persistent MonoBehaviour and adds request sharing, a texture
 * cache and blocking variants. Asynchronous calls start HttpServer coroutines on this object. A
 * file or texture download already in flight for a URL is not started again; the later caller's
 * callback is chained onto the first one's, so all of them fire once with the same result. Loaded
 * textures are kept in a TexturePool and served from it without a request, while the Sync methods
 * block on HttpWebRequest and install a process-wide certificate callback each time they run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Net;
using UnityEngine.Networking;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace CyneLor.Three.Net
{
    public class HttpServerManager : MonoBehaviour
    {
        private const string TAG = "CyneLor.Three.Net.HttpServerManager";

        private static HttpServerManager instance;
        /// <summary>
        /// One HttpServer serves every coroutine; it holds only fixed settings, so the coroutines
        /// share it.
        /// </summary>
        private HttpServer httpServer = new HttpServer();

        /// <summary>
        /// Maps each URL with a download in flight to the combined callbacks of everyone waiting on
        /// it; the entry is removed when that download reports.
        /// </summary>
        private Dictionary<string, Action<byte[]>> nowDownloadFileHttpServers = new Dictionary<string, Action<byte[]>>();
        private Dictionary<string, Action<Texture2D>> nowTextureFileHttpServers = new Dictionary<string, Action<Texture2D>>();

        private TexturePool texturePool = new TexturePool();

        public HttpServerManager()
        {

        }
        public static HttpServerManager Instance
        {
            get
            {
                // The first access builds a GameObject, adds this component, keeps it across scene
                // loads and initialises the texture pool; later accesses reuse it.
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
		/// Destroys the object found by name and clears the field, so the next Instance access
		/// builds a fresh manager with a new pool and no pending requests; Unity defers the actual
		/// destroy to the end of the frame.
		/// </summary>
		public static void DeleteOld()
        {
            Destroy(GameObject.Find("HttpServerManager"));
            instance = null;
        }

        public void GetText(string url, Action<string> actionResult, int resendInterval = 0)
        {
            // An empty URL returns without calling actionResult, so a caller waiting on it never
            // hears back.
            if (url == string.Empty)
                return;
            StartCoroutine(httpServer._GetText(url, actionResult, resendInterval));
        }

        public void DownloadFile(string url, string downloadFilePathAndName, Action<byte[]> actionResult = null, int resendInterval = 0)
        {
            // Requests are matched by URL only, so a second call for a running URL joins that
            // download even if it names a different target file.
            bool isRequestAlreadyInPool = nowDownloadFileHttpServers.ContainsKey(url);
            Logger.debug(TAG, "Download file with url: {0} and current http server pool size: {1} and whether already in request pool: {2}.", url, nowDownloadFileHttpServers.Count, isRequestAlreadyInPool);
            if (!isRequestAlreadyInPool)
            {
                nowDownloadFileHttpServers.Add(url, actionResult);
                Action<byte[]> func = (byte[] data) =>
                {
                    // The dictionary is read when the download finishes, not when it starts, so
                    // callbacks chained in by later calls are included, and removing the entry
                    // afterwards lets a new call start a fresh download.
                    nowDownloadFileHttpServers[url]?.Invoke(data);
                    nowDownloadFileHttpServers.Remove(url);
                };
                StartCoroutine(httpServer._DownloadFile(url, downloadFilePathAndName, func, resendInterval));
            }
            else
            {
                if (nowDownloadFileHttpServers.TryGetValue(url, out Action<byte[]> action))
                {
                    // Delegates are immutable, so += builds a new combined delegate that must be
                    // stored back into the dictionary.
                    action += actionResult;
                    nowDownloadFileHttpServers[url] = action;
                }
            }
        }

        public void GetTexture(string url, Action<Texture2D> actionResult, int resendInterval = 0)
        {
            if (texturePool.HasTexture(url))
            {
                // A cached texture reaches the callback before this method returns, and every
                // caller gets the same Texture2D object.
                actionResult(texturePool.GetTexture(url));
                return;
            }
            bool isRequestAlreadyInPool = nowTextureFileHttpServers.ContainsKey(url);
            Logger.debug(TAG, "Get texture with url: {0} and current http server pool size: {1} and whether already in request pool: {2}.", url, nowTextureFileHttpServers.Count, 
                isRequestAlreadyInPool);
            if (!isRequestAlreadyInPool)
            {
                nowTextureFileHttpServers.Add(url, actionResult);
                Action<Texture2D> func = (Texture2D data) =>
                {
                    if (data != null)
                    {
                        // Only successful loads are cached, and they are cached before the
                        // callbacks run, so a callback that asks for the texture again is served
                        // from the pool.
                        texturePool.AddTexture(url, data);
                    }
                    nowTextureFileHttpServers[url](data);
                    nowTextureFileHttpServers.Remove(url);
                };
                StartCoroutine(httpServer._GetTexture(url, func, resendInterval));
            }
            else
            {
                if (nowTextureFileHttpServers.TryGetValue(url, out Action<Texture2D> action))
                {
                    action += actionResult;
                    nowTextureFileHttpServers[url] = action;
                }
            }
        }

        public void Post(string serverURL, List<IMultipartFormSection> lstformData, Action<string> actionResult, int resendInterval = 0)
        {
            StartCoroutine(httpServer._PostText(serverURL, lstformData, actionResult, resendInterval));
        }

        /// <summary>
        /// Blocking form POST with a 30-second timeout.
        /// </summary>
        public string SyncPostText(string url, Dictionary<string, string> stringDict)
        {
            return SyncPostText(url, stringDict, 30);
        }

        /// <summary>
        /// Sends stringDict as a form-urlencoded body on the calling thread and returns the
        /// response text, or a fixed error JSON when anything throws, whatever the cause.
        /// </summary>
        public string SyncPostText(string url, Dictionary<string, string> stringDict, int timeOut)
        {
            string postResult = string.Empty;
            try
            {
                Logger.debug(TAG, "Sync post text from url: {0}.", url);

                HttpWebRequest myReq;
                myReq = (HttpWebRequest)WebRequest.Create(url);
                // Sets ServicePointManager's global callback, which affects every HttpWebRequest
                // in the process, not just this one.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
                myReq.Method = "POST";
                // timeOut is in seconds, and HttpWebRequest expects milliseconds.
                myReq.Timeout = timeOut * 1000;
                myReq.ContentType = "application/x-www-form-urlencoded";
                if (ThreeD.Instance.accessToken.Length > 0)
                {
                    myReq.PreAuthenticate = true;
                    myReq.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
                    myReq.Headers.Add("Authorization", "Bearer " + ThreeD.Instance.accessToken);
                }
                StringBuilder builder = new StringBuilder();

                //拼接
                int i = 0;
                // Values are escaped with Uri.EscapeDataString but keys are written as given; e.g.
                // a = "x y" and b = "1" give a=x%20y&b=1.
                foreach (var item in stringDict)
                {
                    if (i > 0)
                    {
                        builder.AppendFormat("&{0}={1}", item.Key,Uri.EscapeDataString(item.Value));
                    }
                    else
                    {
                        builder.AppendFormat("{0}={1}", item.Key, Uri.EscapeDataString(item.Value));
                    }
                    i++;
                }

                Logger.debug(TAG, "Sync post text from url: {0} with data: {1}.", url, builder.ToString());
                byte[] data = Encoding.ASCII.GetBytes(builder.ToString());
                using (Stream s = myReq.GetRequestStream())
                {
                    s.Write(data, 0, data.Length);
                }
                HttpWebResponse httpResp = (HttpWebResponse)myReq.GetResponse();
                using (StreamReader sr = new StreamReader(httpResp.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    postResult = sr.ReadToEnd();
                }
                httpResp.Close();
                myReq.Abort();
            }
            catch (Exception e)
            {
                Logger.exception(TAG, "Sync post text from url: {0} with error.", e, url);
                postResult = "{\"error\":\"SyncPostText Error\",\"message\":\"timeout\"}";
            }

            Logger.debug(TAG, "Sync post text from url: {0} with result: {1}.", url, postResult);
            return postResult;
        }

        /// <summary>
        /// Accepts a certificate with no policy errors and rejects a name mismatch or a missing
        /// certificate outright. For any other error, each chain status other than
        /// RevocationStatusUnknown triggers a rebuild of the chain with online revocation checks
        /// over the whole chain, a one-minute fetch timeout and unknown revocation results ignored.
        /// The first failed rebuild rejects the certificate, and if every status is unknown
        /// revocation the certificate is accepted.
        /// </summary>
        public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            bool isOk = true;
            if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != SslPolicyErrors.None)
            {
                return false;
            }
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                for (int i = 0; i < chain.ChainStatus.Length; i++)
                {
                    if (chain.ChainStatus[i].Status == X509ChainStatusFlags.RevocationStatusUnknown)
                    {
                        continue;
                    }
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                        | X509VerificationFlags.IgnoreEndRevocationUnknown
                        | X509VerificationFlags.IgnoreRootRevocationUnknown;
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
        /// Blocking GET with a 30-second timeout.
        /// </summary>
        public string SyncGetText(string url)
        {
            return SyncGetText(url, 30);
        }

        /// <summary>
        /// Returns the response body, or a fixed error JSON when the request or the read throws;
        /// the finally block closes the reader and logs whichever text was produced.
        /// </summary>
        public string SyncGetText(string url, int timeOut)
        {
            Logger.debug(TAG, "Sync get text from url: {0}.", url);

            string text = null;
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
            req.Method = "GET";
            // Expect100Continue is turned off on the request's ServicePoint, which is shared by
            // requests to the same host.
            req.ServicePoint.Expect100Continue = false;
            req.Timeout = timeOut * 1000;
            if (ThreeD.Instance.accessToken.Length > 0)
            {
                req.PreAuthenticate = true;
                req.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
                req.Headers.Add("Authorization", "Bearer " + ThreeD.Instance.accessToken);
            }
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(req.GetResponse().GetResponseStream());
                text = sr.ReadToEnd();
                return text;
            }
            catch (Exception e)
            {
                Logger.exception(TAG, "Sync get text from url: {0} with error.", e, url);
                text = "{\"error\":\"SyncGetText Error\",\"message\":\"timeout\"}";
                return text;
            }
            finally
            {
                if (sr != null)
                    sr.Close();
                sr = null;
                req = null;
                Logger.debug(TAG, "Sync get text from url: {0} with result: {1}.", url, text);
            }
        }
    }
}
