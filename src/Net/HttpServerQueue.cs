/*
 * A first-in, first-out queue of HttpTask objects plus an optional CallBack.
 * HttpServerQueueManager runs the tasks in order and then invokes CallBack. Dequeue on an empty
 * queue throws, as Queue<T> does.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace CyneLor.Net
{
    public class HttpServerQueue
    {
        public System.Action CallBack;
        private Queue<HttpTask> taskQueue = new Queue<HttpTask>();
        public HttpServerQueue(System.Action _CallBack = null)
        {
            CallBack = _CallBack;
        }

        public int Count
        {
            get
            {
                return taskQueue.Count;
            }
        }

        public HttpTask Dequeue()
        {
            return taskQueue.Dequeue();
        }

        public void Enqueue(HttpTask task)
        {
            taskQueue.Enqueue(task);
        }
    }
}
