/*
 * Minimal controller for the message page. It keeps the presenter passed in at construction and
 * does no other work, loading nothing and releasing nothing on destroy.
 */
using Karma;
using Karma.Metadata;
using CyneLor.Data;
using CyneLor.Net;
using CyneLor.Presenters;
using UnityEngine;

namespace CyneLor.Controllers
{
    [Controller]
    public class MessageController : IController
    {
        public const string TAG = "CyneLor.Controllers.MessageController";

        public MessagePresenter presenter { get; private set; }

        // 析构
        public void OnDestroy()
        {
        }

        // 构造方法
        public void PostConstructor(MessagePresenter presenter)
        {
            this.presenter = presenter;
        }
    }
}
