/*
 * Defines deferred requests for HttpServerQueueManager. Each subclass stores its arguments when
 * constructed, and its Run returns the matching HttpServer coroutine, which sends the request and
 * calls back once started. Because tasks inherit from HttpServer, each one carries its own server
 * object with the same retry and header rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace CyneLor.Net
{
    public class HttpTask : HttpServer
    {
        /// <summary>
        /// Only HttpPostTextTask passes this on. The text and file tasks always send the stored
        /// header if there is one.
        /// </summary>
        protected bool needToken = true;
        public HttpTask()
        {
        }

        /// <summary>
        /// The base Run just yields once, so a plain HttpTask only uses one frame of the queue.
        /// </summary>
        public virtual IEnumerator Run()
        {
            yield return null;
        }
    }

    public class HttpTextTask : HttpTask
    {
        Action<string> CallBack;
        string url;
        int resendInterval;
        public HttpTextTask(string _url, Action<string> _callBack, int _resendInterval = 0)
        {
            url = _url;
            CallBack = _callBack;
            resendInterval = _resendInterval;
        }

        public override IEnumerator Run()
        {
            // Returns the coroutine without starting it; the queue manager's StartCoroutine runs
            // it.
            return _GetText(url, CallBack, resendInterval);
        }
    }

    public class HttpPostTextTask : HttpTask
    {
        Action<string> CallBack;
        string url;
        List<IMultipartFormSection> formData;
        int resendInterval;
        public HttpPostTextTask(string _url, List<IMultipartFormSection> _formData, Action<string> _callBack,bool _needToken = true, int _resendInterval = 0)
        {
            url = _url;
            CallBack = _callBack;
            formData = _formData;
            needToken = _needToken;
            resendInterval = _resendInterval;
        }

        public override IEnumerator Run()
        {
            return _PostText(url, formData, CallBack, resendInterval, needToken);
        }


    }

    public class HttpFileTask : HttpTask
    {
        Action<byte[]> callBack;
        string url;
        string downloadFilePathAndName;
        int resendInterval;
        public HttpFileTask(string _url, Action<byte[]> _callBack, string _downloadFilePathAndName, int _resendInterval = 0)
        {
            url = _url;
            callBack = _callBack;
            downloadFilePathAndName = _downloadFilePathAndName;
            resendInterval = _resendInterval;
        }

        public override IEnumerator Run()
        {
            return _DownloadFile(url, downloadFilePathAndName, callBack, resendInterval);
        }
    }
}
