/*
 * Decodes a payload whose products object holds per_page, total and a data list of items. After
 * the usual CheckState gate, LatestProductsModel flattens it into allProducts plus perPage and
 * total. Each item becomes a ProductModel through its LatestProductsDTO constructor.
 */
using System;
using System.Collections.Generic;

namespace CyneLor.Data
{
    public class LatestProductsDTO : BaseDTO
    {
        public Products products { get; set; }

        public class Products
        {
            public String per_page { get; set; }

            public Int32 total { get; set; }

            public List<Product> data { get; set; }

            public class Product
            {
                public String category { get; set; }

                public String gender { get; set; }

                public Int32 id { get; set; }

                public String knit { get; set; }

                public String name { get; set; }

                public String number { get; set; }

                public String price { get; set; }

                public String price_unit { get; set; }

                public String season { get; set; }

                public String thumbPath { get; set; }

                public String year { get; set; }
            }
        }
    }

    public class LatestProductsModel : BaseModel
    {
        private const string TAG = "CyneLor.Data.LatestProductsModel";
        
        public List<ProductModel> allProducts;
        public int perPage;
        public int total;

        public LatestProductsModel(LatestProductsDTO data)
        {
            allProducts = new List<ProductModel>();
            // data.products and its data list must both be non-null.
            foreach (var product in data.products.data)
            {
                allProducts.Add(new ProductModel(product));
            }

            // per_page arrives as a string: "20" gives 20 and a null string gives 0. Non-numeric
            // text throws FormatException, so no model reaches onSuccess.
            perPage = Convert.ToInt32(data.products.per_page);
            total = data.products.total;
        }

        public static void DecodeByUrl(String url, Action<LatestProductsModel> onSuccess, Action<String> onFail)
        {
            Net.HttpServerManager.Instance.GetText(url, (String json) =>
            {
                var data = Decode<LatestProductsDTO>(TAG, json);

                string errorText;
                if (CheckState(data, out errorText))
                {
                    onFail?.Invoke(errorText);
                    return;
                }

                var model = new LatestProductsModel(data);
                onSuccess?.Invoke(model);
            }, 3);
        }
    }
}
