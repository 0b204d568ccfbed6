/*
 * Holds one cloth entry read from JSON: an id, a number and the URL of its mesh description. The
 * mesh itself is stored in meshJsonData later, once that URL has been fetched and decoded.
 */
using Newtonsoft.Json.Linq;
using System;

namespace CyneLor.Three.Data
{
	public class ClothData : JsonData
	{
		private const string TAG = "CyneLor.Three.Data.ClothData";

		public MeshData meshJsonData;

		public readonly string id;

		public readonly string number;

		public readonly string jsonUrl;

		public ClothData(string id,string number, string jsonUrl)
		{
			this.id = id;
			this.number = number;
			this.jsonUrl = jsonUrl;
		}

		/// <summary>
		/// Returns null, after logging, when the text is empty, is not a JSON object, carries an
		/// "error" key, or lacks id, number or src.
		/// </summary>
		public static ClothData Decode(string jstr)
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
				return(new ClothData(id,number, jsonUrl));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}	
	}
}
