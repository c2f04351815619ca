/*
 * Wraps a progress event in JSON with Type, Message and sessionId properties and reports the
 * string. The enum overload uses the member's name as Type.
 */
using System;
using Newtonsoft.Json;

namespace MelroVan.ML.Builder
{
    internal static class ReportExtensions
    {
        public static void JsonReport(this IProgress<object> progress, ReportEvents type, string sessionId, object obj)
        {
            JsonReport(progress, type.ToString(), sessionId, obj);
        }

        public static void JsonReport(this IProgress<object> progress, string type, string sessionId, object obj)
        {
            // The sessionId property keeps its lowercase name from the variable.
            var model = new {Type = type, Message = obj, sessionId};

            progress.Report(JsonConvert.SerializeObject(model));
        }
    }
}
