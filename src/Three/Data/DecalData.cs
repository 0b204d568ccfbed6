/*
 * Decodes one decal description from a flat JSON object into read-only fields. The colour texture
 * URL comes from the "xhr" key and the thumbnail URL from "thumb".
 */
using Newtonsoft.Json.Linq;
using System;

namespace CyneLor.Three.Data
{
	public class DecalData : JsonData
	{
		private const string TAG = "CyneLor.Three.Data.DecalData";

		public readonly string id;

		public readonly int width;
		public readonly int height;

		public readonly string name = string.Empty;
		public readonly string thumbUrl = string.Empty;
		public readonly string colorUrl = string.Empty;
		public readonly int custom;

		public DecalData(string id, string name, int width, int height, int custom, string colorUrl, string thumbUrl)
		{
			this.id = id;
			this.name = name;
			this.width = width;
			this.height = height;
			this.custom = custom;
			this.colorUrl = colorUrl;
			this.thumbUrl = thumbUrl;
		}

		public static DecalData Decode(string jstr)
		{
			if (CheckError(TAG, jstr))
			{
				return null;
			}
			try
			{
				JObject jobject = JObject.Parse(jstr);
				string name = jobject["name"].ToString();
				// Missing width, height or custom keys read as 0, since a null token converts to
				// 0. A missing name, id, xhr or thumb throws, and Decode returns null.
				int width = Convert.ToInt32(jobject["width"]);
				int height = Convert.ToInt32(jobject["height"]);
				string id = jobject["id"].ToString();
				int custom = Convert.ToInt32(jobject["custom"]);
				string colorUrl = jobject["xhr"].ToString();
				string thumbUrl = jobject["thumb"].ToString();
				return (new DecalData(id, name, width, height, custom, colorUrl, thumbUrl));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}
	}
}
