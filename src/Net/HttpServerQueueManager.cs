/*
 * Runs an HttpServerQueue on a persistent GameObject that is created on first access. It starts
 * each task's Run coroutine and waits for it to finish before taking the next, so tasks in one
 * queue never overlap.
 */
using UnityEngine;
using System.Collections;

namespace CyneLor.Net
{
    public class HttpServerQueueManager : MonoBehaviour
    {
        private static HttpServerQueueManager instance;
        public HttpServerQueueManager()
        {

        }


        public static HttpServerQueueManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("HttpServerQueueManager");
                    instance = go.AddComponent<HttpServerQueueManager>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        public void StartHttpServerQueue(HttpServerQueue httpServerQueue)
        {
            StartCoroutine(_StartHttpServerQueue(httpServerQueue));
        }

        public IEnumerator _StartHttpServerQueue(HttpServerQueue httpServerQueue)
        {
            // Count is checked again on every pass, so tasks added while another runs are also
            // executed before CallBack. For an empty queue, CallBack runs at once, inside
            // StartHttpServerQueue.
            while (httpServerQueue.Count > 0)
            {
                HttpTask httpTask = httpServerQueue.Dequeue();
                yield return StartCoroutine(httpTask.Run());
            }
            if (httpServerQueue.CallBack != null)
                httpServerQueue.CallBack();
        }
    }
}
