/*
 * Stores the FavoritePresenter handed to PostConstructor in a privately set property; it starts no
 * requests and OnDestroy has nothing to release.
 */
using Karma;
using Karma.Metadata;
using CyneLor.Presenters;

namespace CyneLor.Controllers
{
    [Controller]
    public class FavoriteController : IController
    {
        public const string TAG = "CyneLor.Controllers.FavoriteController";
        public FavoritePresenter presenter { get; private set; }

        public void OnDestroy()
        {
        }

        public void PostConstructor(FavoritePresenter presenter)
        {
            this.presenter = presenter;
        }
    }
}
