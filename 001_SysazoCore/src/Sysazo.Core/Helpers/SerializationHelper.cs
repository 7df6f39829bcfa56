/*
 * Extension methods wrap JavaScriptSerializer to convert objects to JSON and back, using a new
 * serializer for each call; ConvertToJson<T> simply forwards to SerializeToJson.
 */
using System.Web.Script.Serialization;

namespace Sysazo.Core.Helpers
{
    public static class SerializationHelper
    {
        public static string SerializeToJson(this object value)
        {
            return new JavaScriptSerializer().Serialize(value);
        }

        public static string ConvertToJson<T>(this T value)
        {
            return SerializeToJson(value);
        }

        public static T ConvertFromJson<T>(this string json)
        {
            return new JavaScriptSerializer().Deserialize<T>(json);
        }
    }
}
