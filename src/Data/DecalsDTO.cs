/*
 * Decodes a decal list fetched by URL into DecalModel entries, using the same fetch, Decode,
 * CheckState and build sequence as the other models in this namespace.
 */
using System;
using System.Collections.Generic;

namespace CyneLor.Data
{
    public class DecalsDTO : BaseDTO
    {
        public List<Decal> decals { get; set; }

        public class Decal
        {
            public Int32 custom { get; set; }

            public float width { get; set; }

            public float height { get; set; }

            public Int32 id { get; set; }

            public String name { get; set; }

            public String thumbPath { get; set; }

            public String xhrPath { get; set; }
        }
    }

    public class DecalModel
    {
        public string colorUrl;
        public string thumbUrl;
        public float width;
        public float height;

        /// <summary>
        /// Keeps only the image URLs and the size, with xhrPath stored as colorUrl; custom, id and
        /// name from the DTO are dropped.
        /// </summary>
        public DecalModel(DecalsDTO.Decal data)
        {
            colorUrl = data.xhrPath;
            thumbUrl = data.thumbPath;
            width = data.width;
            height = data.height;
        }
    }

    public class DecalsModel : BaseModel
    {
        private const string TAG = "CyneLor.Data.DecalsModel";

        public List<DecalModel> allDecals;

        public DecalsModel(DecalsDTO data)
        {
            allDecals = new List<DecalModel>();
            // Builds one DecalModel per decal, in payload order; data.decals must be non-null.
            foreach (var decal in data.decals)
            {
                allDecals.Add(new DecalModel(decal));
            }
        }

        public static void DecodeByUrl(String url, Action<DecalsModel> onSuccess, Action<String> onFail)
        {
            Net.HttpServerManager.Instance.GetText(url, (String json) =>
            {
                var data = Decode<DecalsDTO>(TAG, json);

                string errorText;
                // On a true CheckState result, the failure text goes to onFail and onSuccess is
                // not called.
                if (CheckState(data, out errorText))
                {
                    onFail?.Invoke(errorText);
                    return;
                }

                var model = new DecalsModel(data);
                onSuccess?.Invoke(model);
            }, 3);
        }
    }
}
