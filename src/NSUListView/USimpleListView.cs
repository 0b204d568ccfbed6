/*
 * Shows a scrolling list of same-sized items, placed one after another vertically or horizontally,
 * reusing a small pool of copies of one prefab. Init reads the item size from the prefab and
 * creates the pool, so it must run before any other override. The base class then uses these
 * overrides to size the content, find the first visible index and place each visible item. Views
 * that are no longer needed are deactivated, not destroyed, so they can be reused later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NSUListView
{
    public class USimpleListView : IUListView
    {
        /// <summary>
        /// Its IUListItemView supplies the single item size used for every index, and each pooled
        /// view is a copy of it.
        /// </summary>
        [Tooltip("List Item Object, must set")]
        public GameObject itemPrefab; //List Item View对象
        /// <summary>
        /// When set, the prefab is deactivated at Start; copies are activated again when they are
        /// handed out.
        /// </summary>
        [Tooltip("是否隐藏itemPrefab")]
        public bool hideItemPrefab;
        public Alignment alignment;

        /// <summary>
        /// Pool of instantiated views, indexed by display slot and never shrunk, so slot i reuses
        /// the same object across scrolls.
        /// </summary>
        List<GameObject> lstItems;
        private Vector2 itemSize;

        private void Start()
        {
            if (hideItemPrefab)
            {
                itemPrefab.SetActive(false);
            }
        }
        public override void Init()
        {
            base.Init();
            IUListItemView itemView = itemPrefab.GetComponent<IUListItemView>();
            // Passing null means the size cannot depend on item data, so every item shares this
            // size.
            itemSize = itemView.GetItemSize(null);
            lstItems = new List<GameObject>();
        }
        public override int GetMaxShowItemNum()
        {
            int num = 0;
            switch (layout)
            {
                case Layout.Vertical:
                    // Worked example: a 500-high viewport with 100-high items and spacing 10 gives
                    // ceil(500/110)=5, and the extra one covers a row that is cut at both edges,
                    // so 6.
                    num = (int)Mathf.Ceil(scrollRectSize.y / (itemSize.y+spacing.y))+1;
                    break;
                case Layout.Horizontal:
                    num = (int)Mathf.Ceil(scrollRectSize.x/(itemSize.x+spacing.x))+1;
                    break;
            }
            return num;
        }
        public override int GetStartIndex()
        {
            Vector2 contentPos = content.anchoredPosition;
            // Content moves left as it scrolls horizontally, so x is negated to get a positive
            // scroll distance.
            contentPos.x = contentPos.x * -1;
            int startindex = 0;
            switch (layout)
            {
                case Layout.Vertical:
                    // Whole item strides scrolled past; a scroll of 230 with a 110 stride starts
                    // at index 2.
                    startindex = (int)(contentPos.y / (itemSize.y+spacing.y));
                    break;
                case Layout.Horizontal:
                    startindex = (int)(contentPos.x / (itemSize.x+spacing.x));
                    break;
            }
            // Pulling or bouncing past the start gives a negative offset, which is clamped to 0.
            if(startindex < 0)
            {
                startindex = 0;
            }
            if (startindex >= lstData.Count)
            {
                startindex = 0;
            }
            return startindex;
        }
        public override Vector2 GetItemAnchorPos(int index)
        {
            Vector2 pos0 = Vector2.zero, pos1 = Vector2.zero;
            Vector2 contentSize = content.rect.size;
            if(layout == Layout.Horizontal)
            {
                // Offsets are measured from the content's centre; pos0 is the centre of item 0 at
                // the leading edge.
                pos0.x = -contentSize.x / 2 + itemSize.x / 2;
                pos1.x = index * (itemSize.x+spacing.x);
                switch (alignment)
                {
                    case Alignment.Top:
                        // Moves the item's top edge flush with the content's top; with no match on
                        // alignment it stays centred on the cross axis.
                        pos1.y = (contentSize.y - itemSize.y) / 2;
                        break;
                    case Alignment.Bottom:
                        pos1.y = -(contentSize.y - itemSize.y) / 2;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Example: content 320 high, items 100: pos0.y=110, item 2 adds -220, giving -110,
                // the centre of the last item.
                pos0.y = contentSize.y / 2 - itemSize.y / 2;
                pos1.y = -index * (itemSize.y+spacing.y);
                switch (alignment)
                {
                    case Alignment.Left:
                        pos1.x = -(contentSize.x - itemSize.x) / 2;
                        break;
                    case Alignment.Right:
                        pos1.x = (contentSize.x - itemSize.x) / 2;
                        break;
                    default:
                        break;
                }
            }
            return pos0 + pos1;
        }
        public override Vector2 GetContentSize()
        {
            Vector2 size = scrollRectSize;
            int num = lstData.Count;
            switch (layout)
            {
                case Layout.Vertical:
                    // n items with n-1 gaps between them; 3 items of 100 with spacing 10 give 320,
                    // and 0 items give 0.
                    size.y = itemSize.y * num + (num <= 0 ? num : (num - 1)) * spacing.y;
                    break;
                case Layout.Horizontal:
                    size.x = itemSize.x * num + (num <= 0 ? num : (num - 1)) * spacing.x;
                    break;
            }
            return size;
        }
        public override GameObject GetItemGameObject(int index)
        {
            if (index < lstItems.Count)
            {
                GameObject go = lstItems[index];
                // A pooled view may have been hidden by HideNonuseableItems, so it is reactivated
                // before reuse.
                if(!go.activeSelf)
                {
                    go.SetActive(true);
                }
                return lstItems[index];
            }
            GameObject item = GameObject.Instantiate(itemPrefab);
            // The prefab itself may be inactive because of hideItemPrefab, and its copies keep
            // that state.
            if (!item.activeSelf)
            {
                item.SetActive(true);
            }
            lstItems.Add(item);
            return item;
        }

        public override void HideNonuseableItems()
        {
            // Slots at or beyond the current visible count are deactivated; the null check covers
            // a call before Init.
            for (int i = GetCurrentShowItemNum(); lstItems != null && i < lstItems.Count; i++)
            {
                if (lstItems[i].activeSelf)
                {
                    lstItems[i].SetActive(false);
                }
            }
        }

        public override Vector2 GetItemSize(int index)
        {
            return itemSize;
        }
    }
}
