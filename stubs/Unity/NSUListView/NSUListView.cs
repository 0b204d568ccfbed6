// Stand-in for the base types of the NSUListView list library: a list view on a ScrollRect that
// places item views from data into its content, refreshing as the content scrolls, and the item
// view base class.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NSUListView
{
    public enum Layout
    {
        Vertical,
        Horizontal,
    }

    public enum Alignment
    {
        Center,
        Left,
        Right,
        Top,
        Bottom,
    }

    public abstract class IUListItemView : MonoBehaviour
    {
        public abstract void SetData(object data);

        public virtual Vector2 GetItemSize(object data)
        {
            return GetComponent<RectTransform>().rect.size;
        }
    }

    [RequireComponent(typeof(ScrollRect))]
    public abstract class IUListView : MonoBehaviour
    {
        public Layout layout = Layout.Vertical;
        public Vector2 spacing;

        protected RectTransform content;
        protected Vector2 scrollRectSize;
        protected List<object> lstData = new List<object>();

        private bool initialized;
        private int currentShowItemNum;
        private Vector2 shownPosition;

        public virtual void Init()
        {
            initialized = true;
            var scrollRect = GetComponent<ScrollRect>();
            if (scrollRect.content == null)
            {
                scrollRect.content = new GameObject("content", typeof(RectTransform)).GetComponent<RectTransform>();
                scrollRect.content.SetParent(transform, false);
            }
            content = scrollRect.content;
            scrollRectSize = GetComponent<RectTransform>().rect.size;
        }

        public void SetData(List<object> data)
        {
            if (!initialized)
            {
                Init();
            }
            lstData = data ?? new List<object>();
            content.sizeDelta = GetContentSize();
            Refresh();
        }

        public int GetCurrentShowItemNum()
        {
            return currentShowItemNum;
        }

        protected virtual void Update()
        {
            if (initialized && content.anchoredPosition != shownPosition)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            shownPosition = content.anchoredPosition;
            int start = GetStartIndex();
            currentShowItemNum = Mathf.Max(0, Mathf.Min(GetMaxShowItemNum(), lstData.Count - start));
            for (int i = 0; i < currentShowItemNum; i++)
            {
                var item = GetItemGameObject(i);
                item.name = "item" + (start + i);
                item.transform.SetParent(content, false);
                item.GetComponent<IUListItemView>().SetData(lstData[start + i]);
                (item.transform as RectTransform).anchoredPosition = GetItemAnchorPos(start + i);
            }
            HideNonuseableItems();
        }

        public abstract int GetMaxShowItemNum();
        public abstract int GetStartIndex();
        public abstract Vector2 GetItemAnchorPos(int index);
        public abstract Vector2 GetContentSize();
        public abstract GameObject GetItemGameObject(int index);
        public abstract void HideNonuseableItems();
        public abstract Vector2 GetItemSize(int index);
    }

    /// <summary>Items of their own sizes, one after another along the layout, every item shown.</summary>
    public class USimpleDiffSizeListView : IUListView
    {
        public GameObject itemPrefab;

        private readonly List<GameObject> items = new List<GameObject>();

        public override int GetMaxShowItemNum()
        {
            return lstData.Count;
        }

        public override int GetStartIndex()
        {
            return 0;
        }

        public override Vector2 GetItemAnchorPos(int index)
        {
            float offset = 0;
            for (int i = 0; i < index; i++)
            {
                var size = GetItemSize(i);
                offset += (layout == Layout.Vertical ? size.y : size.x) + (layout == Layout.Vertical ? spacing.y : spacing.x);
            }
            return layout == Layout.Vertical ? new Vector2(0, -offset) : new Vector2(offset, 0);
        }

        public override Vector2 GetContentSize()
        {
            if (lstData.Count == 0)
            {
                return scrollRectSize;
            }
            var last = GetItemAnchorPos(lstData.Count - 1);
            var lastSize = GetItemSize(lstData.Count - 1);
            return layout == Layout.Vertical ? new Vector2(scrollRectSize.x, lastSize.y - last.y) : new Vector2(last.x + lastSize.x, scrollRectSize.y);
        }

        public override GameObject GetItemGameObject(int index)
        {
            if (index >= items.Count)
            {
                items.Add(Instantiate(itemPrefab));
            }
            items[index].SetActive(true);
            return items[index];
        }

        public override void HideNonuseableItems()
        {
            for (int i = GetCurrentShowItemNum(); i < items.Count; i++)
            {
                items[i].SetActive(false);
            }
        }

        public override Vector2 GetItemSize(int index)
        {
            return itemPrefab.GetComponent<IUListItemView>().GetItemSize(lstData[index]);
        }
    }

    /// <summary>A grid of same-sized items, filled row by row, every item shown.</summary>
    public class UGridListView : USimpleDiffSizeListView
    {
        public int columns = 2;

        public override Vector2 GetItemAnchorPos(int index)
        {
            var size = GetItemSize(index);
            return new Vector2((index % columns) * (size.x + spacing.x), -(index / columns) * (size.y + spacing.y));
        }

        public override Vector2 GetContentSize()
        {
            if (lstData.Count == 0)
            {
                return scrollRectSize;
            }
            var size = GetItemSize(0);
            int rows = (lstData.Count + columns - 1) / columns;
            return new Vector2(scrollRectSize.x, rows * size.y + Mathf.Max(0, rows - 1) * spacing.y);
        }
    }
}
