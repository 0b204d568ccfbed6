/*
 * Decodes one fabric choice for a material: id, number, thumbnail, colour ("texture") and normal
 * URLs, width, height, cycle and rotation. The material name is passed in by the caller rather
 * than read from the JSON.
 */
using Newtonsoft.Json.Linq;
using System;

namespace CyneLor.Three.Data
{
	public class UserFabricData : JsonData
	{
		private const string TAG = "CyneLor.Three.Data.UserFabricData";

		public readonly string materialName = string.Empty;

		public readonly string id = string.Empty;
		public readonly string number = string.Empty;
		public readonly string thumbUrl = string.Empty;
		public readonly string colorUrl = string.Empty;
		public readonly string normalUrl = string.Empty;
		public readonly float width;

		public readonly float height;

		public readonly float cycle;
		public readonly int rotate;
		
		public UserFabricData(string materialName,string id, string number,string thumbUrl, string colorUrl, string normalUrl, float width, float height, float cycle,int rotate)
		{
			this.materialName = materialName;
			this.id = id;
			this.number = number;
			this.thumbUrl = thumbUrl;
			this.colorUrl = colorUrl;
			this.normalUrl = normalUrl;
			this.width = width;
			this.height = height;
			this.cycle = cycle;
			this.rotate = rotate;
		}

		public static UserFabricData Decode(string jstr,string materialName)
		{
			if (CheckError(TAG, jstr))
			{
				return null;
			}
			try
			{
				JObject jobject = JObject.Parse(jstr);
				// An object without "id" returns null without being logged, while the other
				// failures here are logged.
				if (!jobject.ContainsKey("id"))
				{
					return null;
				}
				string id = jobject["id"].ToString();
				string number = jobject["number"].ToString();
				string thumbUrl = jobject["thumb"].ToString();
				string colorUrl = jobject["texture"].ToString();
				string normalUrl = jobject["normal"].ToString();
				// The width and height keys must exist: an absent key throws on .Type and the
				// decode returns null, while an explicit JSON null gives 0.
				float width = (jobject["width"].Type != JTokenType.Null) ? Convert.ToSingle(jobject["width"]) : 0.0f;
				float height = (jobject["height"].Type != JTokenType.Null) ? Convert.ToSingle(jobject["height"]) : 0.0f;
				// An absent cycle or rotate reads as 0, while number, thumb, texture and normal
				// are required.
				float cycle = Convert.ToSingle(jobject["cycle"]);
				int rotate = Convert.ToInt32(jobject["rotate"]);
				return (new UserFabricData(materialName, id,number ,thumbUrl, colorUrl, normalUrl, width, height, cycle,rotate));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}
	}
}
