/*
 * A pooled list cell for an accessory. SetData first recycles the cell, then stores the model,
 * starts a thumbnail download and wires the click to the enclosing ProductDetailPresenter.
 * OnRecycle raises a generation counter, so a download started for earlier data is discarded if it
 * finishes after the cell has been reused.
 */
using CyneLor.Data;
using CyneLor.Net;
using UnityEngine;
using UnityEngine.UI;

namespace CyneLor.Presenters
{
    /// <summary>
    /// 辅料列表项视图
    /// </summary>
    public class AccessoryListItemView : NSUListView.IUListItemView
    {
        public const string TAG = "CyneLor.Presenters.AccessoryListItemView";

        public Button button;
        public Image image;

        /// <summary>
        /// Generation number of the current data, raised on every recycle.
        /// </summary>
        private int _counter;

        private ProductDetailPresenter _presenter;
        private ProductDetailPresenter presenter
        {
            get
            {
                // The presenter is found in the parent hierarchy on first use and cached. The
                // lookup repeats on each access while none is found.
                if (_presenter == null)
                {
                    _presenter = GetComponentInParent<ProductDetailPresenter>();
                }
                return _presenter;
            }
        }

        /// <summary>
        /// 当前的数据
        /// </summary>
        public AccessoryModel data { get; private set; }

        /// <summary>
        /// 设置数据
        /// </summary>
        public override void SetData(object data)
        {
            // Recycling first clears the old sprite and listeners, so a reused cell does not end
            // up with two click handlers.
            OnRecycle();

            this.data = (AccessoryModel) data;

            // 缩略图
            {
                // Captures the generation at request time. For example, data set at counter 4 and
                // reused (counter 5) before the download returns: the callback sees 4 != 5 and
                // drops the texture.
                var counter = _counter;
                HttpServerManager.Instance.GetTexture(this.data.thumbUrl, delegate (Texture2D tex)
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
                },
                3);
            }
            
            // 点击的回调
            button.onClick.AddListener(delegate
            {
                // The cell passes itself, so the presenter reads the clicked model from data.
                presenter.OnClickAccessoryListItem(this);
            });
        }

        /// <summary>
        /// 视图对象进入到对象池的回调方法
        /// </summary>
        public void OnRecycle()
        {
            _counter++;

            image.sprite = null;

            // Removing the listeners stops a pooled cell from calling the presenter.
            button.onClick.RemoveAllListeners();
            data = null;
        }

        public override Vector2 GetItemSize(object data)
        {
            // The size is whatever the base list item view returns.
            return base.GetItemSize(data);
        }
    } // end of class AccessoryListItemView
} // end of namespace CyneLor.Presenters
