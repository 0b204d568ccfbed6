/*
 * Decodes JSON into DTOs and tests them for failure. Decode returns null for empty text or for a
 * parse exception, and both checks turn a null DTO into "decode_dto_error", so callers can decode
 * and check in two calls without a separate null test.
 */
using System;

namespace CyneLor.Data
{
    public class BaseModel
    {
        public static T Decode<T>(string logTag, string json) where T : BaseDTO
        {
            T dto = null;
            try
            {
                // Null or empty text returns null without logging, unlike a parse failure.
                if (string.IsNullOrEmpty(json))
                {
                    return null;
                }
                dto = JsonFx.Json.JsonReader.Deserialize<T>(json);
            }
            catch(Exception e)
            {
                // The exception is logged and not rethrown, so the caller receives null.
                Logger.exception(logTag, "Failed to parse json data with exception.", e);
            }
            return dto;
        }

        /// <summary>
        /// Returns true when the DTO is null or carries a non-empty error string, and gives that
        /// string back through error.
        /// </summary>
        public static bool CheckError(BaseDTO data, out string error)
        {
            if (data == null)
            {
                error = "decode_dto_error";
                return true;
            }
            if (!string.IsNullOrEmpty(data.error))
            {
                error = data.error;
                return true;
            }
            error = null;
            return false;
        }

        public static bool CheckState(BaseDTO data, out string error)
        {
            if (data == null)
            {
                error = "decode_dto_error";
                return true;
            }
            // Failure depends on the state flag, so message may be null even when this returns
            // true.
            if (!data.state)
            {
                error = data.message;
                return true;
            }
            error = null;
            return false;
        }
    }
}
