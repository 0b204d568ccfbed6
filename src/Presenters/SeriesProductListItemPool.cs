/*
 * Stack-based pool of SeriesProductListItemView objects, reached through the static Instance,
 * which must be set before Get or Put is used. Get reuses the most recently returned view,
 * reparenting and reactivating it. When the stack is empty, Get instead instantiates itemPrefab
 * under the parent. Put moves a view under the pool, clears it, deactivates it and pushes it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneLor.Presenters
{
    public class SeriesProductListItemPool : MonoBehaviour
    {
        public const string TAG = "CyneLor.Presenters.SeriesProductListItemPool";
        
        public GameObject itemPrefab;

        public Stack<SeriesProductListItemView> pool = new Stack<SeriesProductListItemView>();

        public static SeriesProductListItemPool Instance {
            get;set;
        }

        private int _instantiateCount = 0;
        public SeriesProductListItemView Get(Transform parent)
        {
            if (pool.Count <= 0) {
                var go = GameObject.Instantiate (itemPrefab, parent);
                _instantiateCount++;
                Logger.debug (TAG, "total instantiate: {0}", _instantiateCount);
                return go.GetComponent<SeriesProductListItemView> ();
            }
            var item =  pool.Pop ();
            item.transform.SetParent (parent);
            item.gameObject.SetActive (true);
            return item;
        }

        public void Put(SeriesProductListItemView item)
        {
            // Returning the same view twice throws instead of letting one view be handed out twice
            // later. Contains is a linear scan of the stack.
            if (pool.Contains (item)) {
                throw new System.Exception ("duplicated item.");
            }
            item.transform.SetParent (this.transform);
            item.OnRecycle ();
            item.gameObject.SetActive (false);
            pool.Push (item);
        }
    }
}
