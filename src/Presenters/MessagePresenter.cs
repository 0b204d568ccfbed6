/*
 * Sets up the message screen. After storing the injected router, app, container and controller, it
 * routes the home, cart and account buttons straight to their screens, then hands itself to
 * MessageController.
 */
using Karma.Metadata;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using CyneLor.Controllers;
using CyneLor;


namespace CyneLor.Presenters
{
    [Presenter("Message", "master", ScreenOrientation.Portrait)]
    public class MessagePresenter : Karma.MVCPresenter
    {
        public const string TAG = "CyneLor.Presenters.MessagePresenter";
        public const string view = "Message";

        public Button homeButton;
        public Button cartButton;
        public Button accountButton;

        #region properties
        public Karma.IRouter router
        {
            get;
            private set;
        }
        public Karma.MVCPresenter app
        {
            get;
            private set;
        }
        public DiContainer container
        {
            get;
            private set;
        }
        public CyneLor.Controllers.MessageController controller
        {
            get;
            private set;
        }
        #endregion

        public override void OnPresenterDestroy()
        {
        }

        /// <summary>
        /// The injected ICApp is cast to MVCPresenter, so it must be one, or the cast throws.
        /// </summary>
        [Inject]
        public void PostConstructor(Karma.IRouter router, ICApp app, DiContainer container, CyneLor.Controllers.MessageController controller)
        {
            this.router = router;
            this.app = (Karma.MVCPresenter)app;
            this.container = container;
            this.controller = controller;
            homeButton.onClick.AddListener(()=>{
                router.GoTo("HomeGround");
            });
            cartButton.onClick.AddListener(()=>{
                router.GoTo("Cart");
            });
            accountButton.onClick.AddListener(()=>{
                router.GoTo("Mine");
            });

            // Called last, once all three button listeners are attached.
            controller.PostConstructor(this);
        }
    }
}
