/*
 * A pooled list cell for a product on the home list. SetData recycles the cell, fills the name and
 * price labels, downloads the thumbnail and wires the click to the parent HomeGroundMorePresenter.
 * OnRecycle empties the labels and raises a generation counter, so a thumbnail that arrives after
 * reuse is discarded.
 */
using CyneLor.Data;
using CyneLor.Net;
using UnityEngine;
using UnityEngine.UI;

namespace CyneLor.Presenters
{
    /// <summary>
    /// 最新产品列表项视图
    /// </summary>
    public class LatestProductListItemView : NSUListView.IUListItemView
    {
        public const string TAG = "CyneLor.Presenters.LatestProductListItemView";

        public Button button;
        public Image image;
        public Text productName;
        public Text productPrice;
        /// <summary>
        /// The generation of the current data, raised on every recycle.
        /// </summary>
        private int _counter;

        /// <summary>
        /// 当前的数据
        /// </summary>
        public ProductModel data { get; private set; }

        /// <summary>
        /// 设置数据
        /// </summary>
        public override void SetData(object data)
        {
            OnRecycle();

            this.data = (ProductModel) data;

            // 缩略图
            {
                // Captured at request time. A reply whose generation differs from _counter belongs
                // to earlier data and is dropped.
                var counter = _counter;
                HttpServerManager.Instance.GetTexture(
                    this.data.thumbUrl,
                    delegate (Texture2D tex)
                    {
                        if (counter != _counter)
                        {
                            return;
                        }
                        // A failed download or a destroyed image leaves the sprite empty.
                        if (tex == null || image == null)
                        {
                            return;
                        }

                        image.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    }, 3);
            }

            productName.text = this.data.name;
            // String concatenation of the unit and the price, e.g. priceUnit "$" and price 120
            // display "$120".
            productPrice.text = this.data.priceUnit + this.data.price;

            // 点击的回调
            button.onClick.AddListener(delegate
            {
                // The presenter is looked up from the hierarchy on each click. It is the home list
                // presenter, not the product detail one.
                var presenter = GetComponentInParent<HomeGroundMorePresenter>();
                presenter.OnClickLatestProductListItem(this);
            });
        }

        /// <summary>
        /// 视图对象进入到对象池的回调方法
        /// </summary>
        public void OnRecycle()
        {
            _counter++;
            image.sprite = null;
            button.onClick.RemoveAllListeners();
            data = null;
            // The labels are emptied so that a pooled cell shows nothing stale before new data
            // arrives.
            productName.text = string.Empty;
            productPrice.text = string.Empty;
        }

        public override Vector2 GetItemSize(object data)
        {
            return base.GetItemSize(data);
        }
    } // end of class LatestProductListItemView
} // end of namespace CyneLor.Presenters
