using CyneLor;
using CyneLor.Services;
using Karma;
using UnityEngine;
using Zenject;

namespace LorneTor.AppMain
{
    /// <summary>
    /// The start of the client: builds the root container and the router over the root canvas,
    /// then opens the start page.
    /// </summary>
    public class App : MVCPresenter, ICApp
    {
        public const string TAG = "LorneTor.AppMain.App";

        /// <summary>
        /// HomeGround for the standalone client, BlankPage when React Native embeds it.
        /// </summary>
        [SerializeField]
        public string startPage = "HomeGround";

        public DiContainer container { get; private set; }

        public IRouter router { get; private set; }

        void Start()
        {
            container = new DiContainer();
            container.BindInstance<ICApp>(this);
            container.BindInstance(new AccessTokenService());
            router = new Router(container, GameObject.Find("/App/RootCanvas").transform);
            Logger.debug(TAG, "start page: " + startPage);
            router.GoTo(startPage, null, null, null, false);
        }

        public override void OnPresenterDestroy()
        {
        }
    }
}
