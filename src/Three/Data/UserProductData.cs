/*
 * Builds a user product from a JSON response whose data member holds optional fabrics, fonts,
 * decals and components sections, and can fetch that response by URL first. Decode turns text into
 * the object. DecodeByUrl downloads the text through an HttpServerQueue, decodes it, passes the
 * same queue to the components section, and reports success through the queue's CallBack once the
 * queue owner runs it. Missing sections become empty default objects, so the four fields are never
 * null after construction.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using CyneLor.Three.Net;

namespace CyneLor.Three.Data
{
    public class UserProductData : JsonData
    {
        private const string TAG = "CyneLor.Three.Data.UserProductData";

        public readonly UserDecalsData decalsData;
        public readonly UserFabricsData fabricsData;
        public readonly FontsData fontsData;

        public readonly ComponentsData componentsData;

        public UserProductData(UserFabricsData fabricsData, UserDecalsData decalsData, FontsData fontsData, ComponentsData componentsData)
        {
            // Each null argument is swapped for an empty instance, which is what lets Decode pass
            // null for every absent section.
            this.fabricsData = fabricsData ?? new UserFabricsData();
            this.decalsData = decalsData ?? new UserDecalsData();
            this.fontsData = fontsData ?? new FontsData();
            this.componentsData = componentsData ?? new ComponentsData();
        }

        /// <summary>
        /// 解析字符串为ProductData
        /// </summary>
        /// <param name="jstr"></param>
        /// <returns></returns>
        public static UserProductData Decode(string jstr)
        {
            if (CheckError(TAG, jstr))
            {
                return null;
            }

            try
            {
                JObject jsonObj = JObject.Parse(jstr);
                // The data member is read back as text and parsed again as an object; if it is
                // absent, the ToString call throws and the catch returns null.
                jsonObj = JObject.Parse(jsonObj["data"].ToString());
                UserFabricsData fabricsData = null;
                // A section is decoded only when its key exists and its text is not empty; a
                // section that is present but fails to decode fails the whole product instead of
                // being skipped, and the three sections below follow the same rule.
                if (jsonObj.ContainsKey("fabrics") && jsonObj["fabrics"].ToString() != string.Empty)
                {
                    fabricsData = UserFabricsData.Decode(jsonObj["fabrics"].ToString());
                    if (fabricsData == null)
                    {
                        ErrorLog(TAG);
                        return null;
                    }
                }

                FontsData fontsData = null;
                if (jsonObj.ContainsKey("fonts") && jsonObj["fonts"].ToString() != string.Empty)
                {
                    fontsData = FontsData.Decode(jsonObj["fonts"].ToString());
                    if (fontsData == null)
                    {
                        ErrorLog(TAG);
                        return null;
                    }
                }

                UserDecalsData decalsData = null;
                if (jsonObj.ContainsKey("decals") && jsonObj["decals"].ToString() != string.Empty)
                {
                    decalsData = UserDecalsData.Decode(jsonObj["decals"].ToString());
                    if (decalsData == null)
                    {
                        ErrorLog(TAG);
                        return null;
                    }
                }

                ComponentsData componentsData = null;
                if (jsonObj.ContainsKey("components") && jsonObj["components"].ToString() != string.Empty)
                {
                    componentsData = ComponentsData.Decode(jsonObj["components"].ToString());
                    if (componentsData == null)
                    {
                        ErrorLog(TAG);
                        return null;
                    }
                }

                return new UserProductData(fabricsData, decalsData, fontsData, componentsData);
            }
            catch (Exception e)
            {
                ErrorLog(TAG, e);
                return null;
            }
        }

        /// <summary>
        /// Only the components section receives the queue; fabrics, fonts and decals get no
        /// follow-up step here.
        /// </summary>
        private void DecodeByInsideUrl(HttpServerQueue httpServerQueue)
        {
            if (componentsData != null)
            {
                componentsData.DecodeByInsideUrl(httpServerQueue);
            }
        }

        public static void DecodeByUrl(string jsonUrl, Action<UserProductData> successCallBack, Action failCallback)
        {
            HttpServerQueue httpServerQueue = new HttpServerQueue();
            httpServerQueue.Enqueue(new HttpTextTask(jsonUrl, (jsonStr) =>
            {
                UserProductData productData = Decode(jsonStr);
                if (productData != null)
                {
                    productData.DecodeByInsideUrl(httpServerQueue);
                    // CallBack is assigned only after a successful decode and after
                    // DecodeByInsideUrl has run, so a failed decode leaves the queue without a
                    // success callback and calls failCallback instead.
                    httpServerQueue.CallBack = () =>
                    {
                        if (successCallBack != null)
                            successCallBack(productData);
                    };
                }
                else if (failCallback != null)
                {
                    failCallback();
                }
            }, 3));
            // Nothing is requested until the queue is handed to HttpServerQueueManager here; both
            // callbacks are optional and are skipped when null.
            HttpServerQueueManager.Instance.StartHttpServerQueue(httpServerQueue);
        }
    }
}
