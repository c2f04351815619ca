using System;
using System.IO;
using Newtonsoft.Json;

namespace MelroVan.ML.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Reads the whole text of the file that the string names.
        /// </summary>
        public static string ReadFromFile(this string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Deserializes the JSON text into an instance of the given type.
        /// </summary>
        public static object JsonToObject(this string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type);
        }
    }
}
