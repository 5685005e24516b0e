/*
 * Deserializes a JSON string into a reference type chosen by the caller, using Newtonsoft's
 * default settings.
 */
using Newtonsoft.Json;

namespace Plugin.App.Extensions
{
    public static class StringExtensions
    {
        public static T GetObjectFromJson<T>(this string source)
            where T : class
        {
            return JsonConvert.DeserializeObject<T>(source);
        }
    }
}
