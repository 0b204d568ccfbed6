/*
 * List item that shows a recommended product's thumbnail, name and price, and passes taps to the
 * enclosing HomeMinePresenter. SetData first resets the item through OnRecycle. It then starts an
 * asynchronous texture download whose callback is ignored if the item has been reset since. The
 * private counter is that guard.
 */
using UnityEngine;
using UnityEngine.UI;
using NSUListView;
using CyneLor.Net;
using CyneLor.Data;

namespace CyneLor.Presenters
{
    public class RecommendProductListItemView : IUListItemView
    {
        public const string TAG = "CyneLor.Presenters.RecommendProductListItemView";

        public ProductModel data { get;private set;}

        public Button button;
        public Image image;
        public Text productName;
        public Text productPrice;

        private HomeMinePresenter _presenter;
        private HomeMinePresenter presenter {
            get {
                if (_presenter == null) {
                    _presenter = GetComponentInParent<HomeMinePresenter> ();
                }
                return _presenter;
            }
        }

        private int _counter = 0;
        public override void SetData (object data)
        {
            OnRecycle ();

            this.data = (ProductModel)data;

            // The local copy holds the counter value at request time, and OnRecycle increments
            // _counter. Example: the request is made at 3 and the item is reused, raising the
            // counter to 4. The late callback then sees 3 ≠ 4 and returns without overwriting the
            // newer image.
            int counter = _counter;
            HttpServerManager.Instance.GetTexture (this.data.thumbUrl, (tex) => {
                if (counter != _counter) {
                    return;
                }
                if (tex == null || image == null) {
                    return;
                }
                image.sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100);
            });

            productName.text = this.data.name;
            // When priceUnit is null or empty, a warning is logged and the price is shown with a
            // fixed "￥" prefix.
            if (string.IsNullOrEmpty (this.data.priceUnit)) {
                Logger.warn (TAG, "缺失货币单位，将使用默认货币单位￥");
                productPrice.text = string.Format ("￥{1}", this.data.priceUnit, this.data.price);
            } else {
                productPrice.text = string.Format ("{0}{1}", this.data.priceUnit, this.data.price);
            }

            button.onClick.AddListener (() => {
                presenter.OnClickRecommendProductListItem (this);
            });
        }

        public void OnRecycle ()
        {
            _counter++;
            image.sprite = null;

            button.onClick.RemoveAllListeners ();

            data = null;
            productName.text = string.Empty;
            productPrice.text = string.Empty;
        }

        public override Vector2 GetItemSize (object data)
        {
            return base.GetItemSize (data);
        }
    }
}
