/*
 * Category entry for the fabric list. Its description is the localized text under
 * product_detail.choose_fabric_button_desc.
 */
using CyneLor.Data;
using CyneLor.Localization;

namespace CyneLor.Presenters
{
    public class OpTypeFabric : IOpTypeListItemData
    {
        public string getDescription()
        {
            return LanguageManager.Instance.FindText("product_detail.choose_fabric_button_desc");
        }
    }
}
