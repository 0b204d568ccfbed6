using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyneLor
{
    /// <summary>
    /// Shows one item at a time, copied from itemPrefab for each entry and filled by the caller,
    /// and moves on to the next every interval seconds.
    /// </summary>
    public class Carousel : MonoBehaviour
    {
        public GameObject itemPrefab;
        public float interval = 3;

        private readonly List<GameObject> items = new List<GameObject>();
        private int current;
        private float elapsed;

        public void SetData(int count, Action<int, GameObject> fillItem)
        {
            foreach (var item in items)
            {
                Destroy(item);
            }
            items.Clear();
            for (int i = 0; i < count; i++)
            {
                var item = Instantiate(itemPrefab, transform);
                item.name = "item" + i;
                items.Add(item);
                fillItem(i, item);
            }
            Show(0);
        }

        private void Show(int index)
        {
            current = index;
            elapsed = 0;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].SetActive(i == current);
            }
        }

        void Update()
        {
            elapsed += Time.deltaTime;
            if (items.Count > 1 && elapsed >= interval)
            {
                Show((current + 1) % items.Count);
            }
        }
    }
}
