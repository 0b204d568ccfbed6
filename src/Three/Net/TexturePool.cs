/*
 * Caches downloaded textures by url under a budget in MB. AddTexture estimates a texture's size
 * and evicts the oldest-used entries from askedSequence until the new one fits, then records it.
 * GetTexture moves each hit to the end of that list, so the front is always the least recently
 * used entry. Init should run first, since the budget stays at 1200 until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneLor.Three.Net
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
        private float nowCapacity = 0;
        private float maxCapacity = 1200;
        /// <summary>
        /// Holds urls in use order, oldest first, and eviction walks it from the front.
        /// </summary>
        private List<string> askedSequence = new List<string>();
        private Dictionary<string, TextureInfo> cachedTextures = new Dictionary<string, TextureInfo>();

        public void Init()
        {
            SetMaxCapacity();
        }

        /// <summary>
        /// 计算texture占用的空间，并且循环判断是否超出内存
        /// 按照先入先出的原则对历史纹理进行释放资源（这种超出的情况，极其偶尔才会出现。）
        /// </summary>
        public void AddTexture(string url, Texture2D texture)
        {
            // A 2048x2048 texture gives 16 MB of RGBA data, times 2.34 is 37.44.
            float curSize = (texture.width * texture.height * 4 / 1024f / 1024f) * 2.34f;
            Resources.UnloadUnusedAssets();
            if (askedSequence.Count > 0)
            {
                var askedSequenceEnumerator = askedSequence.GetEnumerator();
                List<string> deleteKey = new List<string>();
                while (nowCapacity + curSize > maxCapacity)
                {
                    if (askedSequenceEnumerator.MoveNext())
                    {
                        var removeKey = askedSequenceEnumerator.Current;
                        deleteKey.Add(removeKey);
                        TextureInfo textureInfo;
                        if (cachedTextures.TryGetValue(removeKey, out textureInfo))
                        {
                            nowCapacity -= textureInfo.size;
                            cachedTextures.Remove(removeKey);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // Keys leave the list only after the loop, because removing them while the
                // enumerator is live would invalidate it.
                foreach (var item in deleteKey)
                {
                    askedSequence.Remove(item);
                }
            }
            // A texture whose estimate is not below the whole budget is never cached, and a url
            // that is already present makes Dictionary.Add throw.
            if (curSize < maxCapacity)
            {
                nowCapacity += curSize;
                cachedTextures.Add(url, new TextureInfo(texture, curSize));
                //先进先出队列
                askedSequence.Add(url);
            }
        }

        private void SetMaxCapacity()
        {
            // Both sizes are in MB. With 4096 and 8192 the minimum is 3686, which the next line
            // then caps to 2048.
            maxCapacity = (int)Math.Min(SystemInfo.graphicsMemorySize * 0.9f, SystemInfo.systemMemorySize * 0.6f);
            maxCapacity = Math.Min(maxCapacity, 2048);
            Logger.info("TexturePool", "SystemInfo.graphicsMemorySize ={0} SystemInfo.systemMemorySize = {1} maxCapacity={2}MB", SystemInfo.graphicsMemorySize, SystemInfo.systemMemorySize, maxCapacity);
        }

        public bool HasTexture(string url) => cachedTextures.ContainsKey(url);

        /// <summary>
        /// 当访问到纹理，需要把访问的纹理，重新排到末尾的位置
        /// </summary>
        public Texture2D GetTexture(string url)
        {
            if (cachedTextures.TryGetValue(url, out TextureInfo textureInfo))
            {
                askedSequence.Remove(url);
                askedSequence.Add(url);
                return textureInfo.texture;
            }
            else
            {
                return null;
            }
        }
    }
}
