/*
 * Maps each key of a top-level JSON object to the list of FontData decoded from that key's array.
 * Entries that fail are left out, so a key can map to an empty list. A value that is not an array
 * throws, and the whole decode returns null.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CyneLor.Three.Data
{
	public class FontsData : JsonData
	{
		private const string TAG = "Selvovo.Data.Machine.FontsData";

		public readonly Dictionary<string, List<FontData>> clothFonts;

		public FontsData()
		{
			this.clothFonts = new Dictionary<string, List<FontData>>();
		}


		public FontsData(Dictionary<string, List<FontData>> clothFonts)
		{
			this.clothFonts = clothFonts;
		}

		public static FontsData Decode(string jstr)
		{
			if (CheckError(TAG, jstr))
			{
				return null;
			}
			try
			{
				JObject jobject = JObject.Parse(jstr);
				var clothFonts = new Dictionary<string, List<FontData>>();
				foreach (var j1 in jobject)
				{
					var fontDatas = new List<FontData>();
					JArray jArray = JArray.Parse(j1.Value.ToString());
					foreach (var j2 in jArray)
					{
						FontData fontData = FontData.Decode(j2.ToString());
						if (fontData != null)
						{
							fontDatas.Add(fontData);
						}
					}
					// Each key is added even when every entry under it failed, leaving an empty
					// list.
					clothFonts.Add(j1.Key, fontDatas);
				}
				return (new FontsData(clothFonts));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}
	}
}
