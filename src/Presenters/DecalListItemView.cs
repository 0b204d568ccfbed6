/*
 * A pooled list cell for a decal. SetData recycles the cell, stores the model, and downloads the
 * thumbnail, which is kept both as the sprite and as a texture for the click handler. Clicks go to
 * the ProductDetailPresenter above the cell. A generation counter discards downloads that finish
 * after the cell has been reused.
 */
using CyneLor.Data;
using CyneLor.Net;
using UnityEngine;
using UnityEngine.UI;

namespace CyneLor.Presenters
{
    /// <summary>
    /// 贴花列表项视图
    /// </summary>
    public class DecalListItemView : NSUListView.IUListItemView
    {
        public const string TAG = "CyneLor.Presenters.DecalListItemView";

        public Button button;

        public Image image;

        /// <summary>
        /// The downloaded thumbnail, exposed so that the clicked decal can be added together with
        /// its texture. It is null until the download succeeds.
        /// </summary>
        public Texture2D thumbTexture { get; private set; }
        private int _counter;

        /// <summary>
        /// 当前的数据
        /// </summary>
        public DecalModel data { get; private set; }

        /// <summary>
        /// 设置数据
        /// </summary>
        public override void SetData(object data)
        {
            OnRecycle();
            this.data = (DecalModel)data;

            // 缩略图
            {
                // Captures the generation. A download that returns after OnRecycle has raised
                // _counter is dropped, so it cannot overwrite the newer thumbnail.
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
                    // Only stored when the generation matches and the texture arrived.
                    thumbTexture = tex;
                    image.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                },
                3);
            }
            
            // 点击的回调
            button.onClick.AddListener(delegate
            {
                // The presenter is searched for in the parent hierarchy on every click rather than
                // cached.
                var presenter = GetComponentInParent<ProductDetailPresenter>();
                presenter.OnClickDecalListItem(this);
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
            // Reset along with data, so a recycled cell does not hand over the previous decal's
            // texture.
            thumbTexture = null;
        }
        public override Vector2 GetItemSize(object data)
        {
            return base.GetItemSize(data);
        }
    } // end of class DecalListItemView
} // end of namespace CyneLor.Presenters
