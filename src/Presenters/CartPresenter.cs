/*
 * Presenter for the "Cart" route that stores its injected dependencies, wires three navigation
 * buttons to routes, and then lets the controller initialise itself. The buttons are fields
 * assigned in the Inspector. If any of them is unassigned, PostConstructor throws before the
 * controller's PostConstructor runs. OnPresenterDestroy is empty, so no listener or controller
 * teardown happens when the screen is destroyed.
 */
using UnityEngine;
using Karma;
using LorneTor.AppMain;
using Zenject;
using Karma.Metadata;
using UnityEngine.UI;
using CyneLor.Controllers;

namespace CyneLor.Presenters
{
    [Presenter ("Cart", "master", ScreenOrientation.Landscape)]
    public class CartPresenter : MVCPresenter
    {
        public const string TAG = "CyneLor.Presenters.CartPresenter";

        public const string view = "Cart";

        public IRouter router{ get; private set;}

        public MVCPresenter app{ get; private set;}

        public DiContainer container{ get; private set;}

        public CartController controller{ get; private set;}

        public Button homeButton;
        public Button messageButton;
        public Button accountButton;

        public override void OnPresenterDestroy ()
        {
        }

        [Inject]
        public void PostConstructor (IRouter router, ICApp app,
                                     DiContainer container, CartController controller)
        {
            this.router = router;
            this.app = (MVCPresenter)app;
            this.container = container;
            this.controller = controller;


            // Add button listener
            homeButton.onClick.AddListener (() => {
                this.router.GoTo ("HomeGround");
            });
            messageButton.onClick.AddListener (() => {
                this.router.GoTo ("Message");
            });
            accountButton.onClick.AddListener (() => {
                this.router.GoTo ("Mine");
            });

            controller.PostConstructor (this);
        }
    }
}
