/*
 * Decodes the fabric list from a URL into FabricModel objects that keep the texture URLs, the size
 * and the accessories map re-keyed by integer. FabricsModel.DecodeByUrl runs the fetch, Decode and
 * CheckState sequence. Only a payload that passes is turned into allFabrics, one FabricModel per
 * fabric in order, and data.fabrics must then be non-null.
 */
using System;
using System.Collections.Generic;

namespace CyneLor.Data
{
    public class FabricsDTO : BaseDTO
    {
        public List<Fabric> fabrics { get; set; }

        public class Fabric
        {
            /// <summary>
            /// Keyed by string because JSON object keys are strings; FabricModel converts each key
            /// to an int.
            /// </summary>
            public Dictionary<String, AccessoryDTO.Accessory> accessories { get; set; }

            public List<Int32> clothings { get; set; }

            public Int32 component { get; set; }

            public List<Int32> components { get; set; }

            public float height { get; set; }

            public float width { get; set; }

            public Int32 id { get; set; }

            public String name { get; set; }

            public String normal { get; set; }

            public String number { get; set; }

            public String price { get; set; }

            public String reComponent { get; set; }

            public String reUsage { get; set; }

            public Int32 supplier { get; set; }

            public String thumb { get; set; }

            public List<Int32> usage { get; set; }

            public float weight { get; set; }

            public String xhr { get; set; }

            public String xhrThumb { get; set; }
        }
    }

    public class FabricModel
    {
        public string colorUrl;
        public string normalUrl;
        public string thumbUrl;
        public float width;
        public float height;
        public Dictionary<int, AccessoryModel> accessories;

        /// <summary>
        /// Copies only xhr, normal, thumb, width, height and accessories; the price, usage,
        /// supplier, component and id fields stay on the DTO.
        /// </summary>
        public FabricModel(FabricsDTO.Fabric data)
        {
            colorUrl = data.xhr;
            normalUrl = data.normal;
            thumbUrl = data.thumb;
            width = data.width;
            height = data.height;
            // accessories is always created, so a fabric without accessories yields an empty map
            // rather than null.
            accessories = new Dictionary<int, AccessoryModel>();
            if (data.accessories != null)
            {
                foreach (var pair in data.accessories)
                {
                    // Keys must be numeric strings: "12" becomes 12, and a non-numeric key throws
                    // FormatException. Two keys that parse to the same number, such as "7" and
                    // "07", make Add throw ArgumentException.
                    var key = Convert.ToInt32(pair.Key);
                    var value = new AccessoryModel(pair.Value);
                    accessories.Add(key, value);
                }
            }
        }
    }

    public class FabricsModel : BaseModel
    {
        private const string TAG = "CyneLor.Data.FabricsModel";

        public List<FabricModel> allFabrics;

        public FabricsModel(FabricsDTO data)
        {
            allFabrics = new List<FabricModel>();
            foreach (var fabric in data.fabrics)
            {
                allFabrics.Add(new FabricModel(fabric));
            }
        }

        public static void DecodeByUrl(String url, Action<FabricsModel> onSuccess, Action<String> onFail)
        {
            Net.HttpServerManager.Instance.GetText(url, (String json) =>
            {
                var data = Decode<FabricsDTO>(TAG, json);

                string errorText;
                if (CheckState(data, out errorText))
                {
                    onFail?.Invoke(errorText);
                    return;
                }

                var model = new FabricsModel(data);
                onSuccess?.Invoke(model);
            }, 3);
        }
    }
}
