/*
 * Runs a queue of HTTP tasks one at a time on a single persistent object, then fires the queue's
 * callback once the queue is empty. Instance creates that object on first use, so callers need not
 * place it in a scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


namespace CyneLor.Three.Net
{
    public class HttpServerQueueManager : MonoBehaviour
    {
        private static HttpServerQueueManager instance;
        public static HttpServerQueueManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("HttpServerQueueManager");
                    instance = go.AddComponent<HttpServerQueueManager>();
                    // Keeps the host object across scene loads, so running coroutines are not
                    // stopped when the scene changes.
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }


        public void StartHttpServerQueue(HttpServerQueue httpServerQueue) => StartCoroutine(_StartHttpServerQueue(httpServerQueue));
        public IEnumerator _StartHttpServerQueue(HttpServerQueue httpServerQueue)
        {
            while (httpServerQueue.Count > 0)
            {
                var httpTask = httpServerQueue.Dequeue();
                // Waiting on the nested coroutine is what makes tasks run strictly one after
                // another instead of all at once.
                yield return StartCoroutine(httpTask.Run());
            }
            if (httpServerQueue.CallBack != null)
                httpServerQueue.CallBack();
        }
    }
}
