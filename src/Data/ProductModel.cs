/*
 * Holds one product in a shape shared by three sources, with one constructor per source DTO. Each
 * constructor fills only the fields its source carries, so the rest keep their defaults of 0 or
 * null. The integer category, gender, knit and season are set only from the RecommendDTO source;
 * the other two sources supply just the re-prefixed strings.
 */
namespace CyneLor.Data
{
    public class ProductModel : BaseModel
    {
        private const string TAG = "CyneLor.Data.ProductModel";

        public string reCategory;
        public int category;
        public string reGender;
        public int gender;
        public int id;
        public string reKnit;
        public int knit;
        public string name;
        public string number;
        public string price;
        public string priceUnit;
        public string reSeason;
        public int season;
        public string thumbUrl;
        public string year;

        /// <summary>
        /// From the series payload, category and gender go only into their re-prefixed strings, and
        /// knit, season and year stay unset.
        /// </summary>
        public ProductModel(SeriesDTO.Item.Product data)
        {
            reCategory = data.category;
            reGender = data.gender;
            id = data.id;
            name = data.name;
            number = data.number;
            price = data.price;
            priceUnit = data.price_unit;
            thumbUrl = data.thumbPath;
        }
        
        // 从最新款式接口获取的数据
        public ProductModel(LatestProductsDTO.Products.Product data)
        {
            reCategory = data.category;
            reGender = data.gender;
            id = data.id;
            reKnit = data.knit;
            name = data.name;
            number = data.number;
            price = data.price;
            priceUnit = data.price_unit;
            reSeason = data.season;
            thumbUrl = data.thumbPath;
            year = data.year;
        }

        // 从厂家推荐接口获取数据
        public ProductModel(RecommendDTO.Supplier supplier, RecommendDTO.Supplier.Product data)
        {
            // priceUnit is taken from the supplier, because the recommended product entry carries
            // no price unit of its own.
            id = data.id;
            name = data.name;
            number = data.number;
            price = data.price;
            priceUnit = supplier.price_unit;
            thumbUrl = data.thumbPath;
            year = data.year;
            season = data.season;
            reSeason = data.reSeason;
            category = data.category;
            reCategory = data.reCategory;
            gender = data.gender;
            reGender = data.reGender;
            knit = data.knit;
            reKnit = data.reKnit;
        }
    }
}
