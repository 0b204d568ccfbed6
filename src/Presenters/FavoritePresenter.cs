/*
 * Presenter for the "Favorite" route, set up the same way as CartPresenter. Zenject fills the four
 * properties, the three navigation buttons get route handlers, and only then does the controller
 * receive the presenter. Because the controller call comes last, the controller can rely on
 * router, app and container being set. OnPresenterDestroy does nothing.
 */
using UnityEngine;
using Karma;
using LorneTor.AppMain;
using Zenject;
using Karma.Metadata;
using CyneLor.Controllers;
using UnityEngine.UI;

namespace CyneLor.Presenters
{
    [Presenter ("Favorite", "master", ScreenOrientation.Landscape)]
    public class FavoritePresenter : MVCPresenter
    {
        public const string TAG = "CyneLor.Presenters.FavoritePresenter";

        public const string view = "Favorite";

        public IRouter router{ get; private set;}

        public MVCPresenter app{ get; private set;}

        public DiContainer container{ get; private set;}

        public FavoriteController controller{ get; private set;}

        public Button homeButton;
        public Button messageButton;
        public Button accountButton;

        public override void OnPresenterDestroy ()
        {
        }

        [Inject]
        public void PostConstructor (IRouter router, ICApp app,
                                     DiContainer container, FavoriteController controller)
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
