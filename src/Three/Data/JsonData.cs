/*
 * Base for the JSON-decoding data classes: CheckError is the gate each Decode calls before
 * parsing, and the ErrorLog overloads report failures to Logger under the caller's tag.
 */
using Newtonsoft.Json.Linq;
using System;

namespace CyneLor.Three.Data
{
	public class JsonData
	{
		public JsonData()
		{
		}

		/// <summary>
		/// Returns true, meaning stop decoding, for an empty string, for text that does not parse
		/// as a JSON object (a top-level array included), or for an object with an "error" key,
		/// whose error and message values are logged. False means the text is an object without
		/// "error".
		/// </summary>
		public static bool CheckError(string tag, string netResult)
		{
			try
			{
				if (netResult == string.Empty)
				{
					return true;
				}
				JObject jobject = JObject.Parse(netResult);
				if (jobject.ContainsKey("error"))
				{
					string error = toString(jobject["error"]);
					string errorMessage = toString(jobject["message"]);
					ErrorLog(tag, error, errorMessage);
					return true;
				}
				return false;
			}
			catch (Exception e)
			{
				ErrorLog(tag, e);
				return true;
			}
		}

		/// <summary>
		/// Turns an absent token into null instead of throwing, so a missing "message" is logged as
		/// null.
		/// </summary>
		public static string toString(object obj)
		{
			return obj != null ? obj.ToString() : null;
		}

		/// <summary>
		/// Only tests that the text parses as a JSON array; unlike CheckError, it does not look for
		/// an "error" key.
		/// </summary>
		public static bool CheckArrayError(string tag, string netResult)
		{
			try
			{
				JArray.Parse(netResult);
				return false;
			}
			catch (Exception e)
			{
				ErrorLog(tag, e);
				return true;
			}
		}

		public static void ErrorLog(string tag)
		{
			Logger.error(tag, "Failed to parse json data with error state.");
		}

		public static void ErrorLog(string tag, Exception e)
		{
			Logger.exception(tag, "Failed to parse json data with exception.", e);
		}

		public static void ErrorLog(string tag, string error, string errorMessage)
		{
			Logger.error(tag, "Failed to parse json data with error: {0} and errorMessage: {1}.", new object[] { error, errorMessage });
		}
	}
}
