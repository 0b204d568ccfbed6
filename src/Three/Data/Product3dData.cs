/*
 * Decodes a product description into one cloth, a set of named models and light and render type
 * codes, then fetches each mesh description they point to. DecodeByUrl runs the flow: it downloads
 * the product JSON on a new HttpServerQueue, decodes it, enqueues one mesh download per cloth and
 * model on the same queue, and sets the queue's CallBack to pass the result to successCallBack.
 * Entries whose mesh fails to decode are removed, so a result may hold fewer entries than the JSON
 * listed.
 */
using CyneLor.Three.Net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyneLor.Three.Data
{
	public class Product3dData : JsonData
	{
		private const string TAG = "CyneLor.Three.Data.Product3dData";

		/// <summary>
		/// Keyed by cloth id; unlike modelDatas, this field can be reassigned.
		/// </summary>
		public Dictionary<string, ClothData> clothDatas;

		/// <summary>
		/// Keyed by the property names of modelSrc, not by each model's own id.
		/// </summary>
		public readonly Dictionary<string, ModelData> modelDatas;

		public int lightType;
		public int renderType;

		/// <summary>
		/// Values of renderType; any other value draws the product in several transparent layers.
		/// </summary>
		public static class RenderType
		{
			public const int Default = 0;
		}

		public Product3dData()
		{
			this.clothDatas = new Dictionary<string, ClothData>();
			modelDatas = new Dictionary<string, ModelData>();
		}

		public Product3dData(Dictionary<string, ClothData> clothDatas, Dictionary<string, ModelData> modelDatas,int lightType,int renderType)
		{
			this.clothDatas = clothDatas;
			this.modelDatas = modelDatas;
			this.lightType = lightType;
			this.renderType = renderType;
		}

		public static Product3dData Decode(string jstr)
		{
			Debug.Log ("jstr=="+jstr);
			if (CheckError(TAG, jstr))
			{
				return null;
			}
			try
			{
				JObject jobject = JObject.Parse(jstr);
				JToken modelSrc = jobject["modelSrc"];
				JToken clothSrc = jobject["clothSrc"];

				// An absent lightType or renderType reads as 0, which for renderType equals
				// RenderType.Default.
				int lightType = Convert.ToInt32(jobject["lightType"]);
				int renderType = Convert.ToInt32(jobject["renderType"]);

				var clothDatas = new Dictionary<string, ClothData>();
				var modelDatas = new Dictionary<string, ModelData>();
				// clothSrc is a single cloth object, not a map, and an empty string value means no
				// cloth. At most one cloth is added.
				if ( clothSrc != null  && clothSrc.ToString() != string.Empty )
				{
					ClothData clothData = ClothData.Decode(clothSrc.ToString());
					if (clothData != null)
					{
						clothDatas.Add(clothData.id, clothData);
					}
				}
				if (modelSrc != null)
				{
					// modelSrc must be a JSON object whose properties are each one model. Anything
					// else fails the cast and the whole decode.
					foreach (var jpro in modelSrc)
					{
						JProperty jproperty = (JProperty)jpro;
						ModelData modelData = ModelData.Decode(jproperty.Value.ToString());
						if (modelData != null)
						{
							modelDatas.Add(jproperty.Name, modelData);
						}
					}
				}
				return (new Product3dData(clothDatas, modelDatas,lightType, renderType));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}


		/// <summary>
		/// Each key list is copied before iterating, so removals from callbacks cannot disturb the
		/// loops. Each callback captures its own entry and key, and removes that entry if its mesh
		/// decodes to null.
		/// </summary>
		void DecodeByInsideUrl(HttpServerQueue httpServerQueue)
		{
			var keyList = new List<string>(clothDatas.Keys);
			foreach (var key in keyList)
			{
				ClothData clothData = null;
				if (clothDatas.TryGetValue(key, out clothData))
				{
					httpServerQueue.Enqueue(new HttpTextTask(clothData.jsonUrl, (jsonStr) => {
						clothData.meshJsonData = MeshData.Decode(jsonStr, clothData.jsonUrl);
						if (clothData.meshJsonData == null)
						{
							clothDatas.Remove(key);
						}
					}));
				}
			}

			var modelList = new List<string>(modelDatas.Keys);
			foreach (var key in modelList)
			{
				ModelData modelData = null;
				if (modelDatas.TryGetValue(key, out modelData))
				{
					httpServerQueue.Enqueue(new HttpTextTask(modelData.jsonUrl, (jsonStr) => {
						modelData.meshJsonData = MeshData.Decode(jsonStr, modelData.jsonUrl);
						if (modelData.meshJsonData == null)
						{
							modelDatas.Remove(key);
						}
					}));
				}
			}
		}

		public static void DecodeByUrl(string jsonUrl, Action<Product3dData> successCallBack, Action failCallback)
		{
			// A new queue is made per call, so the mesh downloads queued from the callback share
			// it only with this product download.
			HttpServerQueue httpServerQueue = new HttpServerQueue();
			httpServerQueue.Enqueue(new HttpTextTask(jsonUrl, (jsonStr) =>
			{
				Product3dData product3dData = Decode(jsonStr);
				if (product3dData != null)
				{
					product3dData.DecodeByInsideUrl(httpServerQueue);
					// CallBack is set only after a successful decode and after the mesh tasks are
					// queued. On failure, failCallback runs at once and no CallBack is set. Either
					// callback may be null and is then skipped.
					httpServerQueue.CallBack = () =>
					{
						if (successCallBack != null)
						{
							successCallBack(product3dData);
						}
					};
				}
				else
				{
					if (failCallback != null)
					{
						failCallback();
					}
				}
			}));
			// The queue is handed to the manager only after its first task is enqueued.
			HttpServerQueueManager.Instance.StartHttpServerQueue(httpServerQueue);
		}		
	}
}
