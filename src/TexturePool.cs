/*
 * Caches downloaded textures by URL within an estimated budget in megabytes, evicting the least
 * recently used entries to make room. askedSequence lists URLs from oldest to newest use.
 * GetTexture moves a hit to the end, and AddTexture evicts from the front until the new texture
 * fits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections.Concurrent;
using System.Linq;

namespace CyneLor
{
    public class TexturePool
    {
        private class TextureInfo
        {
            public Texture2D texture;
            public float size;

            public TextureInfo(Texture2D texture, float size)
            {
                this.texture = texture;
                this.size = size;
            }
        }

        //目前占用的显存
        float nowCapacity = 0;
        //显存上限
        float maxCapacity = 50;

        List<string> askedSequence = new List<string>();

        Dictionary<string, TextureInfo> cachedTextures = new Dictionary<string, TextureInfo>();

        public TexturePool()
        {
        }

        public void Init()
        {
            //设置显存所占用的容量
            SetMaxCapacity();
        }

        /// <summary>
        /// The cost is width*height*4 bytes in MB times 2.34, so a 1024x1024 texture costs 4 × 2.34
        /// = 9.36. Eviction collects keys from the front until the cost fits or the list runs out,
        /// and removes them afterwards because a List cannot change while being enumerated. Add
        /// throws if url is already cached.
        /// </summary>
        public void AddTexture(string url, Texture2D texture)
        {
            //计算贴图占用显存大小
            float nowCost = texture.width * texture.height * 4 / 1024f / 1024f * 2.34f;
            //释放显存
            Resources.UnloadUnusedAssets();
            if (askedSequence.Count > 0)
            {
                var askedSequenceEnumerator = askedSequence.GetEnumerator();
                //删除早缓存的贴图
                List<string> pendingRemove = new List<string>();
                while (nowCapacity + nowCost > maxCapacity)
                {
                    if (!askedSequenceEnumerator.MoveNext())
                    {
                        break;
                    }
                    string frontKey = askedSequenceEnumerator.Current;
                    pendingRemove.Add(frontKey);

                    TextureInfo textureInfo;
                    if (cachedTextures.TryGetValue(frontKey, out textureInfo))
                    {
                        nowCapacity -= textureInfo.size;
                        cachedTextures.Remove(frontKey);
                    }

                }
                //遍历删除老的
                foreach (var item in pendingRemove)
                {
                    askedSequence.Remove(item);
                }
            }

            // A texture costing maxCapacity or more is not cached, but evictions already made stay
            // in effect.
            if (nowCost < maxCapacity)
            {
                //合法大小贴图
                nowCapacity += nowCost;
                cachedTextures.Add(url, new TextureInfo(texture, nowCost));
                askedSequence.Add(url);
            }
        }

        /// <summary>
        /// Caps maxCapacity at 50 and logs the device's memory sizes. Those sizes do not change the
        /// budget.
        /// </summary>
        void SetMaxCapacity()
        {
            maxCapacity = Math.Min(maxCapacity,50);
            Logger.info("TexturePool", "SystemInfo.graphicsMemorySize ={0} SystemInfo.systemMemorySize = {1} maxCapacity={2}MB", SystemInfo.graphicsMemorySize, SystemInfo.systemMemorySize, maxCapacity);
        }

        public bool HasTexture(string url)
        {
            return cachedTextures.ContainsKey(url);
        }

        public Texture2D GetTexture(string url)
        {
            TextureInfo textureInfo;

            if(cachedTextures.TryGetValue(url, out textureInfo))
            {
                askedSequence.Remove(url);
                askedSequence.Add(url);
                return textureInfo.texture;
            }
            return null;
        }
    }
}
