/*
 * Mirrors a JSON payload of component types, each holding its components, and turns it into view
 * models. DecodeByUrl fetches the text through HttpServerManager, decodes it into ComponentDTO and
 * passes it to CheckState. When the check passes, ComponentsModel is built top down: each Type
 * becomes a ComponentTypeModel, which wraps each of its components with a nonzero id in a
 * ComponentModel.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

namespace CyneLor.Data
{
    public class ComponentDTO:BaseDTO
    {
        /// <summary>
        /// Source list for ComponentsModel; it must be non-null, since the constructor iterates it
        /// without a check.
        /// </summary>
        public List<Type> componentTypes { get; set; }

        public class Type
        {
            public int typeId { get; set; }
            public string name { get; set; }
            public bool invisible { get; set; }
            public List<Component> components { get; set; }
        }

        public class Component
        {
            public string clothingId { get; set; }

            public List<Int32> group_id { get; set; }

            public Int32 id { get; set; }

            public Int32 is_default { get; set; }

            public String name { get; set; }

            public String number { get; set; }

            public String thumbPath { get; set; }

            public Int32 type { get; set; }

            public Int32 version { get; set; }

            public String xhrPath { get; set; }
        }
    }

    public class ComponentModel
    {
        /// <summary>
        /// groupId starts as an empty list, so it is non-null even when the payload omits group_id.
        /// When group_id is present, the DTO's own list instance is kept rather than copied, so
        /// edits through either object show in both. is_default is an integer flag: 0 gives false,
        /// and any other value, such as 1 or 2, gives true. clothingId and version are not carried
        /// over.
        /// </summary>
        public ComponentModel(ComponentDTO.Component data)
        {
            groupId = new List<int>();
            if (data.group_id != null)
            {
                groupId = data.group_id;
            }

            id = data.id;
            isDefault = data.is_default != 0;
            name = data.name;
            number = data.number;
            thumbUrl = data.thumbPath;
            type = data.type;
            jsonUrl = data.xhrPath;
        }

        public List<Int32> groupId { get; set; }

        public Int32 id { get; set; }

        public bool isDefault { get; set; }

        public String name { get; set; }

        public String number { get; set; }

        public String thumbUrl { get; set; }

        public Int32 type { get; set; }

        public String jsonUrl { get; set; }
    }

    public class ComponentTypeModel : Presenters.IOpTypeListItemData
    {
        public ComponentTypeModel(ComponentDTO.Type data)
        {
            invisible = data.invisible;
            name = data.name;
            typeId = data.typeId;
            components = new List<ComponentModel>();
            // Components with id 0 are dropped, so payload ids 0, 5 and 7 give two entries.
            // data.components must be non-null.
            foreach (var component in data.components)
            {
                if (component.id != 0)
                {
                    components.Add(new ComponentModel(component));
                } 
            }
        }

        public bool invisible { get; set; }
        public string name { get; set; }
        public int typeId { get; set; }
        public List<ComponentModel> components { get; set; }
        
        /// <summary>
        /// Implements IOpTypeListItemData by returning the type name as the description.
        /// </summary>
        public string getDescription()
        {
            return name;
        }
    }

    public class ComponentsModel : BaseModel
    {
        public const string TAG = "CyneLor.Data.ComponentsModel";

        public ComponentsModel(ComponentDTO data)
        {
            componentTypes = new List<ComponentTypeModel>();
            foreach (var componentType in data.componentTypes)
            {
                componentTypes.Add(new ComponentTypeModel(componentType));
            }
        }
        
        public List<ComponentTypeModel> componentTypes { get; set; }

        public static void DecodeByUrl(String url, Action<ComponentsModel> onSuccess, Action<String> onFail)
        {
            Net.HttpServerManager.Instance.GetText(url, (String json) =>
            {
                var data = Decode<ComponentDTO>(TAG, json);
                string errorText;
                // A true result from CheckState means failure: onFail gets the error text and no
                // model is built.
                if (CheckState(data, out errorText))
                {
                    onFail?.Invoke(errorText);
                    return;
                }

                var model = new ComponentsModel(data);
                onSuccess?.Invoke(model);
            }, 0);
        }
    }
}
