/*
 * Decodes a recommendation payload whose products list holds Supplier entries, each carrying its
 * products and a search-info block, and builds RecommendModel from it. For each supplier,
 * RecommendSupplierModel converts every child product through the ProductModel constructor that
 * also takes the supplier. It also copies the styleType tree into RecommendStyleTypeModel nodes by
 * recursion. Only the styleType part of searchInfo is used; the season, knit and price lists stay
 * in the DTO.
 */
using System;
using System.Collections.Generic;

namespace CyneLor.Data
{
    public class RecommendDTO : BaseDTO
    {
        public List<Supplier> products { get; set; }

        public class Supplier
        {
            public Int32 id { get; set; }

            public String name { get; set; }

            public String area { get; set; }

            public String user_name { get; set; }

            public String tel { get; set; }

            public String price_unit { get; set; }

            public SearchInfo searchInfo { get; set; }

            public List<Product> children { get; set; }

            public class SearchInfo
            {
                public List<StyleSeason> styleSeason { get; set; }

                public List<StyleType> styleType { get; set; }

                public List<KnitMode> knitMode { get; set; }

                public List<StylePrice> stylePrice { get; set; }

                public class StyleSeason
                {
                    public Int32 cid { get; set; }

                    public String displayName { get; set; }
                }

                public class StyleType
                {
                    public Int32 cid { get; set; }

                    public String name { get; set; }

                    /// <summary>
                    /// Recursive: each style type may nest further style types to any depth.
                    /// </summary>
                    public List<StyleType> children { get; set; }
                }

                public class KnitMode
                {
                    public Int32 cid { get; set; }

                    public String displayName { get; set; }
                }

                public class StylePrice
                {
                    public String value { get; set; }

                    public String label { get; set; }
                }
            }

            public class Product
            {
                public Int32 id { get; set; }

                public String name { get; set; }

                public String thumbPath { get; set; }

                public String number { get; set; }

                public String price { get; set; }

                public String year { get; set; }

                public Int32 gender { get; set; }

                public String reGender { get; set; }

                public Int32 category { get; set; }

                public String reCategory { get; set; }

                public Int32 season { get; set; }

                public String reSeason { get; set; }

                public Int32 knit { get; set; }

                public String reKnit { get; set; }
            }
        }
    }

    public class RecommendStyleTypeModel
    {
        /// <summary>
        /// Leaves cid at 0 and name and children null; only the DTO constructor builds children.
        /// </summary>
        public RecommendStyleTypeModel()
        {
        }

        /// <summary>
        /// Copies one node and recurses into its children, so a tree three levels deep gives three
        /// levels of nested models. Every node's children must be non-null, leaves included,
        /// because each level iterates the list without a check.
        /// </summary>
        public RecommendStyleTypeModel(RecommendDTO.Supplier.SearchInfo.StyleType data)
        {
            cid = data.cid;
            name = data.name;
            children = new List<RecommendStyleTypeModel>();
            foreach (var child in data.children)
            {
                children.Add(new RecommendStyleTypeModel(child));
            }
        }

        public int cid { get; set; }
        public string name { get; set; }
        public List<RecommendStyleTypeModel> children { get; set; }
    }

    public class RecommendSupplierModel
    {
        public RecommendSupplierModel(RecommendDTO.Supplier data)
        {
            id = data.id;
            name = data.name;
            priceUnit = data.price_unit;
            products = new List<ProductModel>();
            // Each product receives the supplier as well, so its priceUnit is the supplier's
            // price_unit.
            foreach (var product in data.children)
            {
                products.Add(new ProductModel(data, product));
            }

            styleTypeCategory = new List<RecommendStyleTypeModel>();

            // data.children, data.searchInfo and its styleType list must be non-null. area,
            // user_name, tel and the other searchInfo lists are not copied.
            foreach (var type in data.searchInfo.styleType)
            {
                styleTypeCategory.Add(new RecommendStyleTypeModel(type));
            }
        }

        public int id { get; set; }
        public string name { get; set; }
        public string priceUnit { get; set; }

        public List<ProductModel> products { get; set; }

        /// <summary>
        /// Top-level style types for this supplier; unlike the other members, it is a field rather
        /// than a property.
        /// </summary>
        public List<RecommendStyleTypeModel> styleTypeCategory;
    }

    public class RecommendModel : BaseModel
    {
        public const string TAG = "CyneLor.Data.RecommendModel";

        public RecommendModel(RecommendDTO data)
        {
            suppliers = new List<RecommendSupplierModel>();
            // Builds one RecommendSupplierModel per supplier, in payload order.
            foreach (var supplier in data.products)
            {
                suppliers.Add(new RecommendSupplierModel(supplier));
            }
        }

        public List<RecommendSupplierModel> suppliers { get; set; }

        public static void DecodeByUrl(String url, Action<RecommendModel> onSuccess,
            Action<String> onFail)
        {
            Net.HttpServerManager.Instance.GetText(url, (String json) =>
            {
                var data = Decode<RecommendDTO>(TAG, json);
                string errorText;
                // When CheckState returns true, onFail gets the text and the model is not built.
                if (CheckState(data, out errorText))
                {
                    onFail?.Invoke(errorText);
                    return;
                }

                var model = new RecommendModel(data);
                onSuccess?.Invoke(model);
            }, 0);
        }

    }
}
