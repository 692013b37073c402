/*
 * Thin wrappers that turn JSON text into objects and back through Newtonsoft.Json's JsonConvert
 * with its default settings.
 */
using Newtonsoft.Json;

namespace PauseIt
{
    public static class JsonHelper
    {
        public static T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string JsonSerializer(object data)
        {
            return JsonConvert.SerializeObject(data);
        }
    }
}
