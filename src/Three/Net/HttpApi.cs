/*
 * Lazily created singleton that holds the request URL templates and a test product id for other
 * classes in the assembly.
 */
using UnityEngine;

namespace CyneLor.Three.Net
{
    public class HttpApi
    {
        private static HttpApi instance;
        /// <summary>
        /// Both templates take the product id as {0} and a flag as {1} through string.Format.
        /// </summary>
        internal string userProductUrl = "http://odm.garments.example/api/single/getUserProduct?code=&pid={0}&is_open={1}";
        internal string productUrl = "http://odm.garments.example/api/single/getProductModelPath?code=&pid={0}&is_open={1}";

        internal string testProductId = "706";

        private HttpApi()
        {

        }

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
