/*
 * Saves and loads any object as indented JSON with Newtonsoft.Json, overwriting the target file on
 * save.
 */
using Newtonsoft.Json;
using System.IO;

namespace LogTool
{
    class JsonHelper
    {
        internal static void Serialize<T>(string outputSavePath, T config)
        {
            var json = JsonConvert.SerializeObject(config, Formatting.Indented);
            File.WriteAllText(outputSavePath, json);
        }

        /// <summary>
        /// A missing file returns default(T), which is null for reference types and zero for
        /// numbers, instead of throwing.
        /// </summary>
        internal static T Deserialize<T>(string inputSavePath)
        {
            if (!File.Exists(inputSavePath))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(inputSavePath));
        }
    }
}
