/*
 * Turns a BuilderArguments value into a MultiClassificationBuildParameter. Fields are copied, and
 * the metric and trainer names are parsed into AutoML multiclass enums. The comma-separated
 * features become parallel name and DataKind arrays. A malformed trainer, feature or kind throws
 * before training.
 */
using MelroVan.ML.Contracts;
using Microsoft.ML.AutoML;
using Microsoft.ML.Data;
using System;
using System.Linq;

namespace MelroVan.ML.Builder.Classifications.Binary
{
    internal class MultiClassificationArgumentHandler
    {
        public MultiClassificationArgumentHandler()
        { }

        /// <summary>
        /// Convert.ToUInt32 throws for a negative or out-of-range Time. The metric name has spaces
        /// removed and is matched ignoring case, so "micro accuracy" gives MicroAccuracy; a null or
        /// unknown name falls back to MicroAccuracy.
        /// </summary>
        public static MultiClassificationBuildParameter BuildParameters(BuilderArguments arg)
        {
            MultiClassificationBuildParameter parameters = new MultiClassificationBuildParameter()
            {
                Separator = arg.Separator,
                SessionId = arg.SessionId,
                Time = Convert.ToUInt32(arg.Time),
                Label = arg.Label,
                Input = arg.Input,
                Output = arg.Output,
                Optimization = Enum.TryParse(arg.Optimization?.Replace(" ", ""), true, out MulticlassClassificationMetric metric) ? metric : MulticlassClassificationMetric.MicroAccuracy
            };

            // Names are matched case-sensitively and an unknown one throws; a null list leaves
            // Algorithms null, so AutoML's default trainers stay in use.
            if (arg.Algorithms != null)
                parameters.Algorithms = arg.Algorithms.Select(t => (MulticlassClassificationTrainer)Enum.Parse(typeof(MulticlassClassificationTrainer), t)).ToArray();

            // Empty entries are dropped, so "Age:Single,,Name:String," gives Features [Age, Name]
            // and Kinds [Single, String]. An entry that does not split into exactly two non-empty
            // parts, such as "a:b:c", throws; kinds ignore case.
            string[] features = arg.Features.Split(',').Where(a => !string.IsNullOrEmpty(a)).ToArray();
            parameters.Features = new string[features.Length];
            parameters.Kinds = new DataKind[features.Length];
            for (int i = 0; i < features.Length; i++)
            {
                string[] featureKind = features[i].Split(':').Where(a => !string.IsNullOrEmpty(a)).ToArray();
                if (featureKind.Length != 2) throw new Exception("Feature should have name:kind format separated by comma");
                parameters.Features[i] = featureKind[0];
                parameters.Kinds[i] = (DataKind)Enum.Parse(typeof(DataKind), featureKind[1], true);
            }

            return parameters;
        }
    }
}
