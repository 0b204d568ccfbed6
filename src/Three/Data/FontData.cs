/*
 * Decodes one placed font item: size, cycle, custom flag, cloth and type ids and a texture URL,
 * plus an orientation and a position given as nested JSON objects. FontsData calls Decode once per
 * array element and keeps only non-null results.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace CyneLor.Three.Data
{
	public class FontData : JsonData
	{
		private const string TAG = "CyneLor.Three.Data.FontData";

		public readonly string id = string.Empty;
		public readonly Vector3 position = Vector3.zero;

		public readonly Vector3 orientation = Vector3.zero;
		public readonly int height ;
		public readonly int width ;
		public readonly int cycle ;
		public readonly int custom ;
		public readonly int clothId ;
		public readonly int typeId ;
		public readonly string textureUrl ;
		
		
		public FontData(string id,int height,int width,int cycle,int custom,int clothId,int typeId,string textureUrl,Vector3 orientation,Vector3 position)
		{
			this.id = id;
			this.height = height;
			this.width = width;
			this.cycle = cycle;
			this.custom = custom;
			this.clothId = clothId;
			this.typeId = typeId;
			this.textureUrl = textureUrl;
			this.orientation = orientation;
			this.position = position;
		}

		public static FontData Decode(string jstr)
		{
			if (CheckError(TAG, jstr))
			{
				return null;
			}
			try
			{
				JObject jobject = JObject.Parse(jstr);
				string id = jobject["id"].ToString();
				int height = Convert.ToInt32(jobject["height"]);
				int width = Convert.ToInt32(jobject["width"]);
				// Cycle is stored as an int here, while UserDecalData reads the same key as a
				// double.
				int cycle = Convert.ToInt32(jobject["cycle"]);
				int custom = Convert.ToInt32(jobject["custom"]);
				// Key lookup is case-sensitive, so the JSON must spell clothID and typeID this
				// way. Absent numeric keys read as 0, but a missing id or texture throws and the
				// decode returns null.
				int clothId = Convert.ToInt32(jobject["clothID"]);
				int typeId = Convert.ToInt32(jobject["typeID"]);
				string textureUrl = jobject["texture"].ToString();

				// Orientation and position are re-parsed from their text, so each must be a JSON
				// object. Orientation reads the underscored keys _x, _y, _z, position reads plain
				// x, y, z, and any absent component stays 0.
				JObject jsonOrientation = JObject.Parse(jobject["orientation"].ToString());
				Vector3 orientation = Vector3.zero;
				orientation.x = Convert.ToSingle(jsonOrientation["_x"]);
				orientation.y = Convert.ToSingle(jsonOrientation["_y"]);
				orientation.z = Convert.ToSingle(jsonOrientation["_z"]);
				JObject jsonPosition = JObject.Parse(jobject["position"].ToString());
			
				Vector3 position = Vector3.zero;
				position.x = Convert.ToSingle(jsonPosition["x"]);
				position.y = Convert.ToSingle(jsonPosition["y"]);
				position.z = Convert.ToSingle(jsonPosition["z"]);
				return (new FontData(id,height,width,cycle,custom,clothId,typeId,textureUrl,orientation,position));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}
	}
}
