/*
 * Decodes a JSON object of fabric groups into a dictionary that maps each top-level key to the
 * list of fabrics decoded from that key's child properties. Decode returns null when CheckError
 * rejects the input or when parsing throws. The empty constructor gives a usable empty instance
 * for callers that need a default.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System;

namespace CyneLor.Three.Data
{
    public class UserFabricsData : JsonData
    {
        private const string TAG = "Selvovo.Data.Machine.MachineFabricsData";

        public readonly Dictionary<string, List<UserFabricData>> clothFabrics;

        public UserFabricsData()
        {
            clothFabrics = new Dictionary<string, List<UserFabricData>>();
        }

        /// <summary>
        /// Keeps the given dictionary itself, not a copy.
        /// </summary>
        public UserFabricsData(Dictionary<string, List<UserFabricData>> clothFabrics)
        {
            this.clothFabrics = clothFabrics;
        }

        /// <summary>
        /// 解析字符串为FabricsData
        /// </summary>
        /// <param name="jstr"></param>
        /// <returns></returns>
        public static UserFabricsData Decode(string jstr)
        {
            if (CheckError(TAG, jstr))
            {
                return null;
            }

            try
            {
                JObject jsonClothFabrics = JObject.Parse(jstr);
                Dictionary<string, List<UserFabricData>> clothFabrics = new Dictionary<string, List<UserFabricData>>();
                // Example: {"k":{"f1":{...},"f2":{...}}} gives clothFabrics["k"] holding the
                // fabrics decoded from f1 and f2, in that order.
                foreach (var item in jsonClothFabrics)
                {
                    List<UserFabricData> fabricAry = new List<UserFabricData>();
                    // A non-empty array value fails the JProperty cast, which sends the whole
                    // decode to the catch and returns null.
                    foreach (JProperty fabricProperty in item.Value)
                    {
                        UserFabricData fabricData = UserFabricData.Decode(fabricProperty.Value.ToString(),fabricProperty.Name);
                        // A fabric that fails to decode is dropped instead of failing its group,
                        // so a key can map to an empty list.
                        if (fabricData != null)
                        {
                            fabricAry.Add(fabricData);
                        }
                    }
                    clothFabrics.Add(item.Key, fabricAry);
                }
                return new UserFabricsData(clothFabrics);
            }
            catch (Exception e)
            {
                ErrorLog(TAG, e);
                return null;
            }
        }
    }
}
