/*
 * A pooled list cell for a component. It mirrors the accessory cell: SetData recycles, stores the
 * model, downloads the thumbnail and routes clicks to the cached ProductDetailPresenter. The
 * generation counter set by OnRecycle makes late downloads for replaced data drop themselves.
 */
using CyneLor.Data;
using CyneLor.Net;
using UnityEngine;
using UnityEngine.UI;

namespace CyneLor.Presenters
{
    /// <summary>
    /// 部件列表项视图
    /// </summary>
    public class ComponentListItemView : NSUListView.IUListItemView
    {
        public const string TAG = "CyneLor.Presenters.ComponentListItemView";

        public Button button;
        public Image image;

        /// <summary>
        /// Raised on every recycle, so it identifies which data a pending download belongs to.
        /// </summary>
        private int _counter;

        private ProductDetailPresenter _presenter;
        private ProductDetailPresenter presenter
        {
            get
            {
                if (_presenter == null)
                {
                    // Cached after the first successful lookup up the hierarchy.
                    _presenter = GetComponentInParent<ProductDetailPresenter>();
                }
                return _presenter;
            }
        }

        /// <summary>
        /// 当前的数据
        /// </summary>
        public ComponentModel data { get; private set; }

        /// <summary>
        /// 设置数据
        /// </summary>
        public override void SetData(object data)
        {
            // Must run before new data is stored, because it nulls data and clears the click
            // listeners.
            OnRecycle();

            this.data = (ComponentModel) data;

            // 缩略图
            {
                // The generation is captured here. If the cell is reused before the texture
                // arrives, the stored value no longer matches _counter and the result is ignored.
                var counter = _counter;
                HttpServerManager.Instance.GetTexture(this.data.thumbUrl, delegate (Texture2D tex)
                {
                    if (counter != _counter)
                    {
                        return;
                    }
                    // No sprite is set when the download fails or the image has been destroyed.
                    if (tex == null || image == null)
                    {
                        return;
                    }
                    image.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                },
                3);
            }

            // 点击的回调
            button.onClick.AddListener(delegate
            {
                // The click hands over this cell; the presenter takes the ComponentModel from its
                // data property.
                presenter.OnClickComponentListItem(this);
            });
        }

        /// <summary>
        /// 视图对象进入到对象池的回调方法
        /// </summary>
        public void OnRecycle()
        {
            _counter++;

            image.sprite = null;

            // Clears the handler added by the previous SetData so that clicks do not stack up
            // across reuses.
            button.onClick.RemoveAllListeners();
            data = null;
        }

        public override Vector2 GetItemSize(object data)
        {
            return base.GetItemSize(data);
        }
    } // end of class ComponentListItemView
} // end of namespace CyneLor.Presenters
