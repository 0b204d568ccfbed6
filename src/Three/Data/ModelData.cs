/*
 * Holds one model entry decoded from JSON: an id, the URL of its mesh description and an integer
 * gender. Product3dData stores the fetched mesh in meshJsonData.
 */
using Newtonsoft.Json.Linq;
using System;
namespace CyneLor.Three.Data
{
	public class ModelData : JsonData
	{
		private const string TAG = "CyneLor.Three.Data.ModelData";

		public MeshData meshJsonData;

		public readonly string id;

		public readonly string jsonUrl;
		public readonly int gender;


		public ModelData(string id, string jsonUrl,int gender)
		{
			this.id = id;
			this.jsonUrl = jsonUrl;
			this.gender = gender;
		}

		public static ModelData Decode(string jstr)
		{
			if (CheckError(TAG, jstr))
			{
				return null;
			}
			try
			{
				JObject jobject = JObject.Parse(jstr);
				string id = jobject["id"].ToString();
				string jsonUrl = jobject["src"].ToString();
				// An absent gender reads as 0, while id and src are required.
				int gender = Convert.ToInt32(jobject["gender"]);
				return (new ModelData(id, jsonUrl,gender));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}

	}
}
