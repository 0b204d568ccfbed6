/*
 * Decodes one material entry of a mesh description: a diffuse colour, the realuv and fabricuv
 * pairs, opacity, a two-value range, roughness, metalness, optional map names and a transparency
 * flag. MeshData calls Decode once per element of its "materials" array and drops entries that
 * return null. Some keys are required and others fall back to defaults, as marked below.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace CyneLor.Three.Data
{
	public class MaterialData : JsonData
	{
		private const string TAG = "CyneLor.Three.Data.MaterialData";

		public readonly int idx;

		public readonly string name = string.Empty;

		public readonly Vector3 color;

		public readonly Vector2 realuv;

		public readonly Vector2 fabricuv;

		public readonly float opacity;

		/// <summary>
		/// This two-element range is always filled in both slots by Decode from the "range" array.
		/// </summary>
		public readonly int[] range = new int[2];

		/// <summary>
		/// Decode passes 0.9 for roughness and 0.1 for metalness when those keys are absent. These
		/// initializers are always overwritten by the constructor.
		/// </summary>
		public readonly float roughness = 0.9f;

		public readonly float metalness = 0.1f;

		public readonly string mapDiffuse = string.Empty;

		public readonly string mapNormal = string.Empty;

		public readonly string mapOriginNormal = string.Empty;
		public readonly string mapLight = string.Empty;

		public readonly bool isTransparent = false;

		public readonly string groupName = string.Empty;

		public MaterialData(int idx, string name, Vector3 color, Vector2 realuv, Vector2 fabricuv, float opacity, int[] range, float roughness, float metalness,
			string mapDiffuse, string mapNormal, string mapOriginNormal, string mapLight, bool isTransparent, string groupName)
		{
			this.idx = idx;
			this.name = name;
			this.color = color;
			this.realuv = realuv;
			this.fabricuv = fabricuv;
			this.opacity = opacity;
			this.range = range;
			this.roughness = roughness;
			this.metalness = metalness;
			this.mapDiffuse = mapDiffuse;
			this.mapNormal = mapNormal;
			this.mapOriginNormal = mapOriginNormal;
			this.mapLight = mapLight;
			this.isTransparent = isTransparent;
			this.groupName = groupName;
		}

		public static MaterialData Decode(string jstr)
		{
			if (CheckError(TAG, jstr))
			{
				return null;
			}
			try
			{
				JObject jobject = JObject.Parse(jstr);
				// DbgIndex may be absent and then reads as 0, but DbgName and groupName must
				// exist, or ToString throws and the material is dropped.
				int idx = Convert.ToInt32(jobject["DbgIndex"]);
				string name = jobject["DbgName"].ToString();
				string groupName = jobject["groupName"].ToString();

				Vector3 color = Vector3.zero;
				// colorDiffuse must be an array of at least three numbers. Slots 0, 1 and 2 go to
				// x, y and z, so [0.5, 0.2, 1] gives (0.5, 0.2, 1).
				for (int i = 0; i < 3; i++)
				{
					color[i] = Convert.ToSingle(jobject["colorDiffuse"][i]);
				}

				Vector2 realuv = Vector2.zero;
				// Absent realuv or fabricuv keys read as 0, because Convert maps a null token to
				// 0; the same holds for opacity.
				realuv[0] = Convert.ToSingle(jobject["realuvx"]);
				realuv[1] = Convert.ToSingle(jobject["realuvy"]);
				Vector2 fabricuv = Vector2.zero;
				fabricuv[0] = Convert.ToSingle(jobject["fabricuvx"]);
				fabricuv[1] = Convert.ToSingle(jobject["fabricuvy"]);

				float opacity = Convert.ToSingle(jobject["opacity"]);
				int[] range = new int[2];
				// range must hold at least two elements, and a missing "range" key throws, which
				// drops the material.
				range[0] = Convert.ToInt32(jobject["range"][0]);
				range[1] = Convert.ToInt32(jobject["range"][1]);

				// Roughness stays 0.9 and metalness 0.1 unless the JSON gives them. Each of the
				// four map names stays empty when its key is absent, so an empty name means the
				// JSON gave no map.
				float roughness = 0.9f;
				if (jobject.ContainsKey("roughness"))
				{
					roughness = Convert.ToSingle(jobject["roughness"]);
				}

				float metalness = 0.1f;
				if (jobject.ContainsKey("metalness"))
				{
					metalness = Convert.ToSingle(jobject["metalness"]);
				}

				string mapDiffuse = string.Empty;
				if (jobject.ContainsKey("mapDiffuse"))
				{
					mapDiffuse = jobject["mapDiffuse"].ToString();
				}

				string mapNormal = string.Empty;
				if (jobject.ContainsKey("mapNormal"))
				{
					mapNormal = jobject["mapNormal"].ToString();
				}

				string mapOriginNormal = string.Empty;
				if (jobject.ContainsKey("mapOriginNormal"))
				{
					mapOriginNormal = jobject["mapOriginNormal"].ToString();
				}

				string mapLight = string.Empty;
				if (jobject.ContainsKey("mapLight"))
				{
					mapLight = jobject["mapLight"].ToString();
				}

				// An absent isTransparent key reads as false.
				bool isTransparent = Convert.ToBoolean(jobject["isTransparent"]);

				return (new MaterialData(idx, name, color, realuv, fabricuv, opacity, range, roughness, metalness, 
					mapDiffuse, mapNormal, mapOriginNormal, mapLight, isTransparent, groupName));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}
	}
}
