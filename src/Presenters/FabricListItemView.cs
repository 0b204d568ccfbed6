/*
 * A pooled list cell for a fabric. SetData recycles the cell, stores the model and downloads its
 * thumbnail, which becomes the sprite and is also kept as a texture. A click passes the cell to
 * the parent ProductDetailPresenter. The generation counter raised in OnRecycle makes downloads
 * for replaced data drop themselves.
 */
using CyneLor.Data;
using CyneLor.Net;
using UnityEngine;
using UnityEngine.UI;

namespace CyneLor.Presenters
{
    /// <summary>
    /// 面料列表项视图
    /// </summary>
    public class FabricListItemView : NSUListView.IUListItemView
    {
        public const string TAG = "CyneLor.Presenters.FabricListItemView";

        public Button button;

        public Image image;

        /// <summary>
        /// The downloaded thumbnail, kept so that it can accompany the fabric change. It stays null
        /// if the download fails or is discarded.
        /// </summary>
        public Texture2D thumbTexture { get; private set; }
        private int _counter;

        /// <summary>
        /// 当前的数据
        /// </summary>
        public FabricModel data { get; private set; }

        /// <summary>
        /// 设置数据
        /// </summary>
        public override void SetData(object data)
        {
            OnRecycle();
            this.data = (FabricModel)data;

            // 缩略图
            {
                // The generation is captured per request. For example, a request made at 2 whose
                // reply arrives after reuse (counter 3) is ignored.
                var counter = _counter;
                HttpServerManager.Instance.GetTexture(this.data.thumbUrl, delegate (Texture2D tex)
                {
                    if (counter != _counter)
                    {
                        return;
                    }
                    if (tex == null || image == null)
                    {
                        return;
                    }
                    // Set only for the current generation.
                    thumbTexture = tex;
                    image.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                },
                3);
            }
            
            // 点击的回调
            button.onClick.AddListener(delegate
            {
                // The presenter is found by walking up the hierarchy on each click.
                var presenter = GetComponentInParent<ProductDetailPresenter>();
                presenter.OnClickFabricListItem(this);
            });
        }

        /// <summary>
        /// 视图对象进入到对象池的回调方法
        /// </summary>
        public void OnRecycle()
        {
            _counter++;

            this.image.sprite = null;

            button.onClick.RemoveAllListeners();
            data = null;
            // Cleared so that a stale fabric thumbnail does not survive the cell's reuse.
            thumbTexture = null;
        }
        public override Vector2 GetItemSize(object data)
        {
            return base.GetItemSize(data);
        }
    } // end of class FabricListItemView
} // end of namespace CyneLor.Presenters
