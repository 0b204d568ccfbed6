/*
 * Decodes a mesh description into its materials, the face and vertex counts and coVersion from
 * "metadata", the "buffers" value as srcName, and the directory of the URL the description came
 * from. ComponentsData and Product3dData call it from download callbacks and remove the owning
 * entry when it returns null.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CyneLor.Three.Data
{
	public class MeshData : JsonData
	{
		private const string TAG = "CyneLor.Three.Data.MeshData";

		public readonly List<MaterialData> materials = new List<MaterialData>();

		public readonly int faceNum;

		public readonly int verticeNum;

		public readonly string srcName;

		public readonly string srcUrlDir;

		public readonly int coVersion;

		public MeshData(int faceNum, int verticeNum, int coVersion, string srcName, string srcUrlDir, List<MaterialData> materials)
		{
			this.faceNum = faceNum;
			this.verticeNum = verticeNum;
			this.coVersion = coVersion;
			this.srcName = srcName;
			this.srcUrlDir = srcUrlDir;
			this.materials = materials;
		}

		public static MeshData Decode(string jstr, string jsonUrl)
		{
			if (CheckError(TAG, jstr))
			{
				return null;
			}
			try
			{
				JObject jobject = JObject.Parse(jstr);
				JArray jArray = JArray.Parse(jobject["materials"].ToString());
				var materials = new List<MaterialData>();
				foreach (var j in jArray)
				{
					// A material that fails to decode is left out, and the mesh still decodes with
					// the rest.
					MaterialData materialData = MaterialData.Decode(j.ToString());
					if (materialData != null)
					{
						materials.Add(materialData);
					}
				}

				// "metadata" must exist, while faces, vertices or coVersion missing inside it read
				// as 0.
				int faceNum = Convert.ToInt32(jobject["metadata"]["faces"]);
				int verticeNum = Convert.ToInt32(jobject["metadata"]["vertices"]);
				int coVersion = Convert.ToInt32(jobject["metadata"]["coVersion"]);
				string srcName = jobject["buffers"].ToString();
				// jsonUrl must be absolute, or the Uri constructor throws and the mesh decodes to
				// null. GetLeftPart keeps scheme, host and path without the query, and cutting off
				// the last segment leaves the directory. For a path ending in /models/shirt.json,
				// the segment "shirt.json" is 10 characters, so srcUrlDir ends with /models/.
				Uri jsonUri = new Uri(jsonUrl);
				string jsonPath = jsonUri.GetLeftPart(UriPartial.Path);
				string srcUrlDir = jsonPath.Substring(0, jsonPath.Length - jsonUri.Segments[jsonUri.Segments.Length - 1].Length);
				return (new MeshData(faceNum, verticeNum, coVersion, srcName, srcUrlDir, materials));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}
	}
}
