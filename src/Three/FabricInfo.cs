/*
 * Holds a fabric texture's color URL, its float width and height, and an optional normal map URL.
 */
namespace CyneLor.Three
{
    public class FabricInfo
    {
        public string colorUrl;
        public float width;
        public float height;
        public string normalUrl;

        /// <summary>
        /// normalUrl defaults to null when the caller has no normal map.
        /// </summary>
        public FabricInfo(string colorUrl, float width, float height, string normalUrl = null)
        {
            this.colorUrl = colorUrl;
            this.width = width;
            this.height = height;
            this.normalUrl = normalUrl;
        }
    }
}
