/*
 * Serializes any object to JSON with Newtonsoft, indented unless another formatting is passed.
 */
using Newtonsoft.Json;

namespace Plugin.App.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Null members are written out and reference loops are skipped instead of throwing. A null
        /// source gives an empty string rather than "null".
        /// </summary>
        public static string ToJson(this object source, Formatting formatting = Formatting.Indented)
        {
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                Formatting = formatting,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };

            if (source != null)
                return JsonConvert.SerializeObject(source, jsonSerializerSettings);

            return string.Empty;
        }
    }
}
