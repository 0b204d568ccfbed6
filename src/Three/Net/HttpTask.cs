/*
 * Defines queueable tasks whose Run returns the coroutine that the queue manager waits on. Each
 * subclass stores its request arguments when it is built. It passes them to an inherited text
 * fetch, form post or file download method only when Run is called, so nothing is sent until the
 * task is dequeued.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
namespace CyneLor.Three.Net
{
    public class HttpTask : HttpServer
    {
        /// <summary>
        /// Stays true unless a post task is built with _needToken set to false; the other task
        /// types never change it.
        /// </summary>
        protected bool needToken = true;
        public HttpTask() { }
        /// <summary>
        /// 实际执行的协程
        /// </summary>
        public virtual IEnumerator Run()
        {
            // Yields one frame and then finishes, so a task without an override only costs one
            // frame in the queue.
            yield return null;
        }
    }

    public class HttpTextTask : HttpTask
    {
        private Action<string> CallBack;
        private string url;
        private int resendInterval;
        public HttpTextTask(string _url, Action<string> _callBack, int _resendInterval = 0)
        {
            url = _url;
            CallBack = _callBack;
            resendInterval = _resendInterval;
        }
        public override IEnumerator Run() => _GetText(url, CallBack, resendInterval);
    }

    public class HttpPostTextTask : HttpTask
    {
        private Action<string> CallBack;
        private string url;
        private List<IMultipartFormSection> formData;
        private int resendInterval;
        /// <param name="_needToken">true sends the module's access token with the post, false leaves it out</param>
        public HttpPostTextTask(string _url, List<IMultipartFormSection> _formData, Action<string> _callBack, bool _needToken = true, int _resendInterval = 0)
        {
            url = _url;
            CallBack = _callBack;
            formData = _formData;
            needToken = _needToken;
            resendInterval = _resendInterval;
        }
        public override IEnumerator Run() => _PostText(url, formData, CallBack, resendInterval, needToken);
    }
    
    public class HttpFileTask : HttpTask
    {
        private Action<byte[]> callBack;
        private string url;
        private string downloadFilePathAndName;
        private int resendInterval;
        /// <summary>
        /// The callback receives the downloaded bytes, and resendInterval defaults to 0 as in the
        /// other tasks.
        /// </summary>
        public HttpFileTask(string _url, Action<byte[]> _callBack, string _downloadFilePathAndName, int _resendInterval = 0)
        {
            url = _url;
            callBack = _callBack;
            downloadFilePathAndName = _downloadFilePathAndName;
            resendInterval = _resendInterval;
        }
        public override IEnumerator Run() => _DownloadFile(url, downloadFilePathAndName, callBack, resendInterval);
    }
}
