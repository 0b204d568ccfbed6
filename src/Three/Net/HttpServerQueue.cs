/*
 * A FIFO of HttpTask items plus a public CallBack action that the constructor can preset and
 * owners may replace later, as UserProductData.DecodeByUrl does.
 */
using System;
using System.Collections.Generic;

namespace CyneLor.Three.Net
{
    public class HttpServerQueue
    {
        public Action CallBack;

        private Queue<HttpTask> taskQueue = new Queue<HttpTask>();
        public HttpServerQueue(Action _CallBack = null)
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
            // Throws InvalidOperationException when the queue is empty, so check Count first.
            return taskQueue.Dequeue();
        }

        public void Enqueue(HttpTask task)
        {
            taskQueue.Enqueue(task);
        }
    }
}
