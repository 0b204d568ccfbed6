/*
 * Holds the server endpoints as read-only strings on one shared instance that is created lazily.
 * Several endpoints are composite format strings. Callers fill their {0} and {1} slots, for
 * example with string.Format, before passing them to HttpServerManager.
 */
using UnityEngine;
using UnityEngine.Networking;
using CyneLor.Localization;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

namespace CyneLor.Net
{
    public class HttpApi
    {
        private static HttpApi instance;
        #region Http Url
        //获取Token
        public readonly string flushTokenUrl = "http://odm.catalog.example/oauth/token";

        public readonly string getSeriesUrl = "http://odm.catalog.example/api/front/index/getSeries";
        public readonly string getIndexThumbsUrl = "http://odm.catalog.example/api/front/index/getIndexThumbs";
        /// <summary>
        /// The two slots are the page number and the page size, in that order.
        /// </summary>
        public readonly string getLatestProductsUrl = "http://odm.catalog.example/api/open/getAll?page={0}&perPage={1}";

        /// <summary>
        /// {0} takes the product id and {1} the is_open flag; the decal, component and accessory
        /// endpoints below use the same pair.
        /// </summary>
        public readonly string getFabricsUrl = "http://odm.catalog.example/api/single/getFabrics?pid={0}&is_open={1}";
        public readonly string getDecalsUrl = "http://odm.catalog.example/api/single/getDecals?pid={0}&is_open={1}";
        public readonly string logoutUrl = "http://odm.catalog.example/api/tool/logout";
        public readonly string getUserInfo = "http://odm.catalog.example/api/home/userInfo";

        public readonly string getRecommend="http://odm.catalog.example/api/recommend?supplier_id={0}";
        
        public readonly string getComponents = "http://odm.catalog.example/api/single/getComponentTypes?pid={0}&is_open={1}";
        public readonly string getAccessories = "http://www.catalog.example/api/single/getAccessoryTypes?pid={0}&is_open={1}";
        #endregion
        private HttpApi() { }
        /// <summary>
        /// The instance is created on the first read and kept afterwards. The private constructor
        /// stops other code from making more instances.
        /// </summary>
        public static HttpApi Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HttpApi();
                }
                return instance;
            }
        }
    }
}
