/*
 * Maps each top-level key to the list of UserDecalData decoded from that key's array. Entries that
 * fail are left out, so a list can be empty. A value that is not an array throws, and the whole
 * decode returns null.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CyneLor.Three.Data
{
	public class UserDecalsData : JsonData
	{
		private const string TAG = "Selvovo.Data.Machine.MachineDecalsData";

		public readonly Dictionary<string, List<UserDecalData>> clothDecals;

		public UserDecalsData()
		{
			this.clothDecals = new Dictionary<string, List<UserDecalData>>();
		}


		public UserDecalsData(Dictionary<string, List<UserDecalData>> clothDecals)
		{
			this.clothDecals = clothDecals;
		}

		public static UserDecalsData Decode(string jstr)
		{
			if (CheckError(TAG, jstr))
			{
				return null;
			}
			try
			{
				JObject jobject = JObject.Parse(jstr);
				var clothDecals = new Dictionary<string, List<UserDecalData>>();
				foreach (var j1 in jobject)
				{
					var decalDatas = new List<UserDecalData>();
					JArray jArray = JArray.Parse(j1.Value.ToString());
					foreach (var j2 in jArray)
					{
						UserDecalData decalData = UserDecalData.Decode(j2.ToString());
						if (decalData != null)
						{
							decalDatas.Add(decalData);
						}
					}
					// Each key is added even when every entry under it failed, leaving an empty
					// list.
					clothDecals.Add(j1.Key, decalDatas);
				}
				return (new UserDecalsData(clothDecals));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}
	}
}
