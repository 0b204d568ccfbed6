/*
 * Plain data holder for one accessory: its number, base color, color URL, clothing id and
 * component id list, all set by the constructor.
 */
using System.Collections.Generic;

namespace CyneLor.Three
{
    public class AccessoryInfo
    {
        public string number;
        public string baseColor;
        public string colorUrl;
        public string clothingId;
        public List<string> componentIds;

        public AccessoryInfo(string number, string baseColor, string colorUrl, string clothingId, List<string> componentIds)
        {
            this.number = number;
            this.baseColor = baseColor;
            this.colorUrl = colorUrl;
            this.clothingId = clothingId;
            // Stores the caller's list itself, so later changes to that list show through here.
            this.componentIds = componentIds;
        }
    }
}
