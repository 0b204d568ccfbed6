/*
 * List item for a product series: a header image loaded from the series thumbnail, plus a grid of
 * child product views taken from SeriesProductListItemPool. SetData sizes the item with
 * GetItemSize and starts a counter-guarded header download. It then returns every current child to
 * the pool and takes one pooled view per product. GetItemSize derives the height from the header,
 * grid padding, row count and row spacing.
 */
using UnityEngine;
using UnityEngine.UI;
using NSUListView;
using System.Collections.Generic;
using CyneLor.Net;
using CyneLor.Data;

namespace CyneLor.Presenters
{
    public class SeriesListItemView : IUListItemView
    {
        public const string TAG = "CyneLor.Presenters.SeriesListItemView";

        public Image headerImage;

        private int _counter = 0;

        public RectTransform contentTransform;

        public override void SetData (object data)
        {
            // The increment makes any header download still in flight for earlier data fail its
            // counter check.
            _counter++;
            headerImage.sprite = null;

            SeriesItem item = (SeriesItem)data;

            Logger.debug ("SetData", "contentTransform.childCount: {0}", contentTransform.childCount);

            Logger.debug ("SetData", "item.id: {0}", item.id);

            Vector2 size = GetItemSize (data);
            GetComponent<RectTransform> ().sizeDelta = size;

            int counter = _counter;
            HttpServerManager.Instance.GetTexture (item.thumbUrl, (tex) => {
                if (counter != _counter) {
                    return;
                }
                if (tex == null || headerImage == null) {
                    return;
                }
                tex.wrapMode = TextureWrapMode.Clamp;
                headerImage.sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100);
            });

            // Children are copied into a list first. Put reparents each view under the pool, which
            // removes it from contentTransform and would shift the indices of a loop over
            // GetChild.
            List<SeriesProductListItemView> itemViews = new List<SeriesProductListItemView> ();
            for (int i = 0; i < contentTransform.childCount; i++) {
                SeriesProductListItemView itemView = contentTransform.GetChild (i).GetComponent<SeriesProductListItemView> ();
                itemViews.Add (itemView);
            }
            for (int i = 0; i < itemViews.Count; i++) {
                SeriesProductListItemPool.Instance.Put (itemViews [i]);
            }
            foreach (var product in item.products) {
                var itemView = SeriesProductListItemPool.Instance.Get (contentTransform);
                itemView.OnInitialize (product);
            }
        }

        public override Vector2 GetItemSize (object data)
        {
            SeriesItem item = (SeriesItem)data;

            Vector2 vec = base.GetItemSize (data);
            float width = vec.x;
            float height = 0;

            var rt = headerImage.GetComponent<RectTransform> ();
            height += rt.rect.height;

            var layout = contentTransform.GetComponent<GridLayoutGroup> ();
            height += layout.padding.top + layout.padding.bottom;

            // Rows are the ceiling of products divided by columns. Example: 7 products with
            // constraintCount 3 give 2 + 1 = 3 rows. A constraintCount of 0 throws
            // DivideByZeroException.
            int row = item.products.Count / layout.constraintCount;
            if (item.products.Count % layout.constraintCount != 0) {
                row++;
            }
            height += layout.cellSize.y * row;

            // Spacing falls only between rows: 3 rows with spacing 10 add 20. Max keeps zero
            // products from adding negative spacing.
            height += layout.spacing.y * Mathf.Max(0, (row - 1));

            return new Vector2 (width, height);
        }
    }
}
