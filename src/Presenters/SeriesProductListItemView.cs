/*
 * Pooled product cell inside a series item, showing name, price and thumbnail and opening the
 * product's detail page when tapped. OnInitialize and OnRecycle both increment the counter. A
 * thumbnail download started for earlier data is therefore dropped when its callback compares its
 * captured value.
 */
using System.Collections.Generic;
using CyneLor.Data;
using UnityEngine;
using UnityEngine.UI;
using CyneLor.Net;

namespace CyneLor.Presenters
{
    public class SeriesProductListItemView : MonoBehaviour
    {
        public const string TAG = "CyneLor.Presenters.SeriesProductListItemView";

        public Button button;
        public Image image;
        public Text productName;
        public Text price;

        private int _counter = 0;

        public void OnRecycle ()
        {
            _counter++;

            image.sprite = null;
            productName.text = string.Empty;
            price.text = string.Empty;

            button.onClick.RemoveAllListeners ();
        }

        public void OnInitialize (ProductModel data)
        {
            _counter++;
            productName.text = data.name;
            if (string.IsNullOrEmpty (data.priceUnit)) {
                Logger.warn (TAG, "缺失货币单位，将使用默认货币单位￥");
                this.price.text = "￥" + data.price;
            } else {
                // The unit is prepended with no space: a unit of "$" and a price of 12 show "$12".
                this.price.text = data.priceUnit + data.price;
            }

            int counter = _counter;
            HttpServerManager.Instance.GetTexture (data.thumbUrl, (tex) => {
                if (counter != _counter) {
                    return;
                }
                if (tex == null || image == null) {
                    return;
                }
                image.sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100);
            });

            button.onClick.AddListener (() => {
                // Looking the presenter up at click time finds the one above the cell's current
                // parent, which matters because pooled cells are reparented. When none is found,
                // the tap does nothing.
                HomeGroundPresenter presenter = GetComponentInParent<HomeGroundPresenter> ();
                if (presenter != null) {
                    Dictionary<string,object> parameters = new Dictionary<string, object> ();
                    parameters.Add ("product_id", data.id);
                    parameters.Add ("is_open", 1);
                    presenter.router.GoTo ("ProductDetail", parameters);
                }
            });
        }
    }
}
