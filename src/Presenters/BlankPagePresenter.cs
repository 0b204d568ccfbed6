/*
 * Presenter for the "BlankPage" route that stores its injected router, app, container and
 * controller, then passes itself to the controller. Zenject calls PostConstructor after injection,
 * so the controller's own PostConstructor runs only after all four properties are set.
 * OnPresenterDestroy passes teardown on to the controller when one exists.
 */
using UnityEngine;
using Karma;
using LorneTor.AppMain;
using Zenject;
using Karma.Metadata;
using CyneLor.Controllers;

namespace CyneLor.Presenters
{
    [Presenter ("BlankPage", "master", ScreenOrientation.Landscape)]
    public class BlankPagePresenter : MVCPresenter
    {
        public const string TAG = "CyneLor.Presenters.BlankPagePresenter";

        public const string view = "BlankPage";

        public IRouter router{ get; private set;}

        public MVCPresenter app{ get; private set;}

        public DiContainer container{ get; private set;}

        public BlankPageController controller{ get; private set;}

        public override void OnPresenterDestroy ()
        {
            // If injection never ran, controller is still null and there is nothing to pass
            // teardown to.
            if (controller != null) {
                controller.OnDestroy ();
            }
        }

        [Inject]
        public void PostConstructor (IRouter router, ICApp app,
                                     DiContainer container, BlankPageController controller)
        {
            this.router = router;
            // The cast requires the bound ICApp to be an MVCPresenter; any other type throws
            // InvalidCastException here, before the controller is set up.
            this.app = (MVCPresenter)app;
            this.container = container;
            this.controller = controller;
            controller.PostConstructor (this);
        }
    }
}
