/*
 * Collects components from a JSON object of groups, where each group is an object of named
 * component entries, into one dictionary keyed by entry name. DecodeByInsideUrl then queues a
 * download of each component's mesh description and drops components whose mesh fails to decode.
 */
using CyneLor.Three.Net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CyneLor.Three.Data
{
	public class ComponentsData : JsonData
	{
		private const string TAG = "CyneLor.Three.Data.ComponentsData";

		public readonly Dictionary<string, Component> componentDatas;

		public ComponentsData()
		{
			this.componentDatas = new Dictionary<string, Component>();
		}

		public ComponentsData(Dictionary<string, Component> componentDatas)
		{
			this.componentDatas = componentDatas;
		}

		public void DecodeByInsideUrl(HttpServerQueue httpServerQueue)
		{
			// The keys are copied first, so a callback that removes an entry, even while this loop
			// runs, cannot invalidate the enumeration.
			var keyList = new List<string>(componentDatas.Keys);
			foreach (var key in keyList)
			{
				Component component = null;
				if (componentDatas.TryGetValue(key, out component))
				{
					// Each callback captures its own key and component, and an entry stays in the
					// dictionary only if its mesh decodes.
					httpServerQueue.Enqueue(new HttpTextTask(component.jsonUrl, (jsonStr) => {
						component.meshJsonData = MeshData.Decode(jsonStr, component.jsonUrl);
						if (component.meshJsonData == null)
						{
							componentDatas.Remove(key);
						}
					}));
				}
			}
		}

		public static ComponentsData Decode(string jstr)
		{
			if (CheckError(TAG, jstr))
			{
				return null;
			}
			try
			{
				JObject jobject = JObject.Parse(jstr);
				var componentDatas = new Dictionary<string, Component>();
				foreach (var j1 in jobject)
				{
					foreach (var j2 in j1.Value)
					{
						// A group that is not an object fails this cast, and a name repeated
						// across groups makes Add throw; either case ends the whole decode with
						// null. A single entry that fails to decode is just skipped.
						JProperty jproperty = (JProperty)j2;
						Component component = Component.Decode(jproperty.Value.ToString());
						if (component != null)
						{
							componentDatas.Add(jproperty.Name, component);
						}
					}
				}
				return (new ComponentsData(componentDatas));
			}
			catch (Exception e)
			{
				ErrorLog(TAG, e);
				return null;
			}
		}		
	}
}
