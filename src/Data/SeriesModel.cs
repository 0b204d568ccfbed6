/*
 * Decodes series, each a thumbnail plus its products, into SeriesItem objects that wrap their
 * products through the series ProductModel constructor. Two entry points share the same decode,
 * check and build steps. DecodeByUrl fetches the text and does this work inside the GetText
 * callback, while DecodeByJson works on text the caller already has.
 */
using System;
using System.Collections.Generic;

namespace CyneLor.Data
{
    public class SeriesDTO : BaseDTO
    {
        public List<Item> data { get; set; }

        public class Item
        {
            public Int32 id { get; set; }

            public List<Product> products { get; set; }

            public String thumb { get; set; }

            public class Product
            {
                public String category { get; set; }

                public String gender { get; set; }

                public Int32 id { get; set; }

                public String name { get; set; }

                public String number { get; set; }

                public String price { get; set; }

                public String price_unit { get; set; }

                public String thumbPath { get; set; }
            }
        }
    }

    public class SeriesItem
    {
        public int id;
        public List<ProductModel> products;
        public string thumbUrl;

        public SeriesItem(SeriesDTO.Item data)
        {
            id = data.id;
            products = new List<ProductModel>();
            // data.products must be non-null; its products are wrapped in payload order.
            foreach (var product in data.products)
            {
                products.Add(new ProductModel(product));
            }
            thumbUrl = data.thumb;
        }
    }

    public class SeriesModel : BaseModel
    {
        private const string TAG = "CyneLor.Data.SeriesModel";

        public List<SeriesItem> allSeries;

        public SeriesModel(SeriesDTO data)
        {
            allSeries = new List<SeriesItem>();
            // data.data must be non-null.
            foreach (var item in data.data)
            {
                allSeries.Add(new SeriesItem(item));
            }
        }

        public static void DecodeByUrl(String url, Action<SeriesModel> onSuccess, Action<String> onFail)
        {
            Net.HttpServerManager.Instance.GetText(url, (String json) =>
            {
                var data = Decode<SeriesDTO>(TAG, json);

                string errorText;
                if (CheckState(data, out errorText))
                {
                    onFail?.Invoke(errorText);
                    return;
                }

                var model = new SeriesModel(data);
                onSuccess?.Invoke(model);
            }, 3);
        }
        
        /// <summary>
        /// Runs synchronously, so onSuccess or onFail is called on the caller's thread before this
        /// method returns. Either callback may be null and is then skipped.
        /// </summary>
        public static void DecodeByJson(String json, Action<SeriesModel> onSuccess, Action<String> onFail)
        {
            var data = Decode<SeriesDTO>(TAG, json);
            string errorText;
            if (CheckState(data, out errorText))
            {
                onFail?.Invoke(errorText);
                return;
            }

            var model = new SeriesModel(data);
            onSuccess?.Invoke(model);
        }
    }
}
