/*
 * Sets up the account screen. The home, message and cart buttons route directly through the
 * router, the logout button calls the controller's DoLogout, and the presenter is then handed to
 * the controller. The profile Image and Text fields are public and are never written in this
 * class.
 */
using Zenject;
using Karma.Metadata;
using UnityEngine;
using Karma;
using UnityEngine.UI;
using CyneLor.Controllers;
using CyneLor;


namespace CyneLor.Presenters
{
    [Presenter("Mine", "master", ScreenOrientation.Portrait)]
    public class MinePresenter : MVCPresenter
    {
        public const string TAG = "CyneLor.Presenters.MinePresenter";
        public const string view = "Mine";

        public Button homeButton;
        public Button messageButton;
        public Button cartButton;
        public Button logoutButton;

        public Image headIcon;
        public Text name;
        public Text category;
        public Text email;
        public Text telephone;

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
        public MineController controller
        {
            get;
            private set;
        }
        #endregion

        public override void OnPresenterDestroy()
        {
        }


        [Inject]
        public void PostConstructor(Karma.IRouter router, ICApp app, DiContainer container, MineController controller)
        {
            this.router = router;
            this.app = (Karma.MVCPresenter)app;
            this.container = container;
            this.controller = controller;

            homeButton.onClick.AddListener(()=>{
                router.GoTo("HomeGround");
            });
            messageButton.onClick.AddListener(()=>{
                router.GoTo("Message");
            });
            cartButton.onClick.AddListener(()=>{
                router.GoTo("Cart");
            });
            // Logout goes to the controller rather than the router, so what happens next is up to
            // DoLogout.
            logoutButton.onClick.AddListener(()=>{
                controller.DoLogout();
            });

            // Runs after all four button listeners are attached.
            controller.PostConstructor(this);
        }
    }
}
