/*
 * Decodes a list of id and path pairs fetched by URL into IndexThumbsItem entries held in
 * allThumbs, using the shared fetch, Decode, CheckState and build sequence.
 */
using System;
using System.Collections.Generic;

namespace CyneLor.Data
{
    public class IndexThumbsDTO : BaseDTO
    {
        public List<Item> data { get; set; }

        public class Item
        {
            public Int32 id { get; set; }

            public String path { get; set; }
        }
    }

    public class IndexThumbsItem
    {
        public int id;
        public string thumbUrl;
        
        /// <summary>
        /// The id is copied unchanged, and path is kept as thumbUrl.
        /// </summary>
        public IndexThumbsItem(IndexThumbsDTO.Item data)
        {
            id = data.id;
            thumbUrl = data.path;
        }
    }

    public class IndexThumbsModel : BaseModel
    {
        private const string TAG = "CyneLor.Data.IndexThumbsModel";
        
        public List<IndexThumbsItem> allThumbs;

        public IndexThumbsModel(IndexThumbsDTO data)
        {
            allThumbs = new List<IndexThumbsItem>();
            // The payload's list is itself named data, hence data.data; it must be non-null.
            foreach (var item in data.data)
            {
                allThumbs.Add(new IndexThumbsItem(item));
            }
        }
        
        public static void DecodeByUrl(String url, Action<IndexThumbsModel> onSuccess, Action<String> onFail)
        {
            Net.HttpServerManager.Instance.GetText(url, (String json) =>
            {
                var data = Decode<IndexThumbsDTO>(TAG, json);

                string errorText;
                if (CheckState(data, out errorText))
                {
                    onFail?.Invoke(errorText);
                    return;
                }

                var model = new IndexThumbsModel(data);
                onSuccess?.Invoke(model);
            }, 3);
        }
    }
}
