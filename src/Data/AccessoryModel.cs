/*
 * Turns a decoded AccessoryDTO into models. AccessoriesModel builds one AccessoryTypeModel per
 * type, and each of those builds one AccessoryModel per accessory, copying fields and converting
 * the string id lists to ints. DecodeByUrl fetches text through HttpServerManager, decodes it with
 * BaseModel.Decode, tests it with CheckState and then calls exactly one of onSuccess or onFail
 * inside the fetch callback.
 */
using System;
using System.Collections.Generic;

namespace CyneLor.Data
{
    public class AccessoryModel
    {
        /// <summary>
        /// Both id lists must be non-null; Convert.ToInt32 turns "12" into 12 and throws
        /// FormatException on text that is not a number.
        /// </summary>
        public AccessoryModel(AccessoryDTO.Accessory data)
        {
            baseColor = data.base_color;
            id = data.id;
            typeNumber = data.typeNumber;
            thumbUrl = data.thumb;
            type = data.type;
            colorUrl = data.xhr;

            // The capacity is preset to the source count, since exactly one int is added per
            // string.
            clothingIds = new List<int>(data.clothingIds.Count);
            foreach (string id in data.clothingIds)
            {
                clothingIds.Add(Convert.ToInt32(id));
            }

            componentIds = new List<int>(data.componentIds.Count);
            foreach (string id in data.componentIds)
            {
                componentIds.Add(Convert.ToInt32(id));
            }
        }

        public string baseColor { get; set; }
        public int id { get; set; }
        public string typeNumber { get; set; }
        public string thumbUrl { get; set; }
        public int type { get; set; }
        public string colorUrl { get; set; }
        public List<int> clothingIds { get; set; }
        public List<int> componentIds { get; set; }
    }

    public class AccessoryTypeModel : Presenters.IOpTypeListItemData
    {
        public AccessoryTypeModel(AccessoryDTO.Type data)
        {
            name = data.name;
            typeId = data.typeId;
            number = data.number;

            accessories = new List<AccessoryModel>();
            // A null accessories list throws here, and so does a null accessoryTypes list in
            // AccessoriesModel.
            foreach (var accessory in data.accessories)
            {
                accessories.Add(new AccessoryModel(accessory));
            }
        }

        public string name { get; set; }
        public string number { get; set; }
        public int typeId { get; set; }
        public List<AccessoryModel> accessories { get; set; }

        /// <summary>
        /// Meets IOpTypeListItemData by giving the type's name as its description.
        /// </summary>
        public string getDescription()
        {
            return name;
        }
    };

    public class AccessoriesModel : BaseModel
    {
        /// <summary>
        /// Passed as the log tag to Decode, so parse failures are logged under this model's name.
        /// </summary>
        public const string TAG = "CyneLor.Data.AccessoriesModel";

        public AccessoriesModel(AccessoryDTO data)
        {
            accessoryTypes = new List<AccessoryTypeModel>();
            foreach (var type in data.accessoryTypes)
            {
                accessoryTypes.Add(new AccessoryTypeModel(type));
            }
        }

        public List<AccessoryTypeModel> accessoryTypes { get; set; }

        public static void DecodeByUrl(string url, Action<AccessoriesModel> onSuccess, Action<string> onFail)
        {

            Net.HttpServerManager.Instance.GetText(url, (string json) =>
            {
                var dto = BaseModel.Decode<AccessoryDTO>(TAG, json);
                string errorMessage = null;
                // CheckState returns true on failure: a null DTO gives "decode_dto_error", and a
                // false state gives the server's message.
                if (CheckState(dto, out errorMessage))
                {
                    if (onFail != null)
                    {
                        onFail.Invoke(errorMessage);
                    }
                }
                else
                {

                    // An exception from building the models is not caught here, so in that case
                    // neither callback runs.
                    var model = new AccessoriesModel(dto);

                    if (onSuccess != null)
                    {
                        onSuccess.Invoke(model);
                    }
                }
            });
        }

        public static void DecodeByText(string json, Action<AccessoriesModel> onSuccess, Action<string> onFail)
        {
            // The json argument is decoded instead of the response, and it goes through the same
            // callback sequence as DecodeByUrl.
            Net.HttpServerManager.Instance.GetText("http://odm.example/", (string _) =>
            {
                var dto = BaseModel.Decode<AccessoryDTO>(TAG, json);
                string errorMessage = null;
                if (CheckState(dto, out errorMessage))
                {
                    if (onFail != null)
                    {
                        onFail.Invoke(errorMessage);
                    }
                }
                else
                {

                    var model = new AccessoriesModel(dto);

                    if (onSuccess != null)
                    {
                        onSuccess.Invoke(model);
                    }
                }
            });
        }
    }
}
