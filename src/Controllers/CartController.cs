/*
 * Stores the CartPresenter handed to PostConstructor in a privately set property; it starts no
 * requests and OnDestroy has nothing to release.
 */
using Karma;
using Karma.Metadata;
using CyneLor.Presenters;

namespace CyneLor.Controllers
{
    [Controller]
    public class CartController : IController
    {
        public const string TAG = "CyneLor.Controllers.CartController";
        public CartPresenter presenter { get; private set; }

        public void OnDestroy()
        {
        }

        public void PostConstructor(CartPresenter presenter)
        {
            this.presenter = presenter;
        }
    }
}
