/*
 * Holds one component's JSON URL, id and integer type, each set once by the constructor.
 */
namespace CyneLor.Three
{
    public class ComponentInfo
    {
        public string jsonUrl;
        public string id;
        public int type;

        public ComponentInfo(string jsonUrl,string id,int type)
        {
            this.jsonUrl = jsonUrl;
            this.id = id;
            this.type = type;
        }
    }
}
