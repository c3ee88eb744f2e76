/*
 * Turns a JSON string into an object of type T using Json.NET's JsonConvert.
 */
using Newtonsoft.Json;

namespace WordClick.Shared
{
    public class JsonHelper
    {
        public static T JsonDeserialize<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(jsonString);
        }        
    }
}
