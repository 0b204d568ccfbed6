/*
 * Holds a cloth-like entry with an extra integer type. ComponentsData decodes many of these and
 * later fetches each one's mesh into meshJsonData.
 */
using Newtonsoft.Json.Linq;
using System;

namespace CyneLor.Three.Data
{
	public class Component : JsonData
	{
		private const string TAG = "CyneLor.Three.Data.ClothData";

		public MeshData meshJsonData;

		public readonly int type;

		public readonly string id;

		public readonly string number;

		public readonly string jsonUrl;

		public Component(string id,string number, string jsonUrl,int type)
		{
			this.id = id;
			this.number = number;
			this.jsonUrl = jsonUrl;
			this.type = type;
		}

		public static Component Decode(string jstr)
		{
			if (CheckError(TAG, jstr))
			{
				return null;
			}
			try
			{
				JObject jobject = JObject.Parse(jstr);
				string id = jobject["id"].ToString();
				string number = jobject["number"].ToString();
				string jsonUrl = jobject["src"].ToString();

				// An absent "type" key reads as 0, because the indexer returns null and
				// Convert.ToInt32 maps null to 0. The three string keys, in contrast, must be
				// present, or the decode fails and returns null.
				int type = Convert.ToInt32(jobject["type"]);
				return (new Component (id, number,jsonUrl, type));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}	
	}
}
