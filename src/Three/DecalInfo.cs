/*
 * Holds a decal texture's color URL and its width and height as floats, all set by the
 * constructor.
 */
namespace CyneLor.Three
{
    public class DecalInfo
    {
        public string colorUrl;
        public float width;
        public float height;

        public DecalInfo(string colorUrl, float width, float height)
        {
            this.colorUrl = colorUrl;
            this.width = width;
            this.height = height;
        }
    }
}
