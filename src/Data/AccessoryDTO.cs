/*
 * Holds the accessory catalogue response as JsonFx fills it, matching each property to a JSON key
 * by name. Accessories are grouped under types, and the status fields come from BaseDTO.
 */
using System.Collections.Generic;

namespace CyneLor.Data
{
    public class AccessoryDTO : BaseDTO
    {
        public List<Type> accessoryTypes { get; set; }

        public class Type
        {
            public int typeId { get; set; }
            public string number { get; set; }
            public string name { get; set; }
            public List<Accessory> accessories { get; set; }
        }

        public class Accessory
        {
            public string base_color { get; set; }
            /// <summary>
            /// The ids arrive as strings, and AccessoryModel converts them to ints.
            /// </summary>
            public List<string> clothingIds { get; set; }
            public List<string> componentIds { get; set; }
            public int id { get; set; }
            public string name { get; set; }
            public string normal { get; set; }
            public string number { get; set; }
            public string thumb { get; set; }
            public int type { get; set; }
            public string typeNumber { get; set; }
            public string xhr { get; set; }
        }
    }
}
