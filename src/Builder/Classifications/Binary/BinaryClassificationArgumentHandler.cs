/*
 * Turns a BuilderArguments value into a BinaryClassificationBuildParameter. Plain fields are
 * copied, and the metric and trainer names are parsed into AutoML enums. The comma-separated
 * feature list becomes parallel name and DataKind arrays. A malformed trainer, feature or kind
 * throws, so a bad argument fails before any training starts.
 */
using MelroVan.ML.Contracts;
using Microsoft.ML.AutoML;
using Microsoft.ML.Data;
using System;
using System.Linq;

namespace MelroVan.ML.Builder.Classifications.Binary
{
    internal class BinaryClassificationArgumentHandler
    {
        public BinaryClassificationArgumentHandler()
        { }

        /// <summary>
        /// Convert.ToUInt32 throws for a negative or out-of-range Time. Spaces are removed from the
        /// metric name and it is matched ignoring case, so "f1 score" gives F1Score; a null or
        /// unknown name falls back to F1Score instead of failing.
        /// </summary>
        public static BinaryClassificationBuildParameter BuildParameters(BuilderArguments arg)
        {
            BinaryClassificationBuildParameter parameters = new BinaryClassificationBuildParameter()
            {
                Separator = arg.Separator,
                SessionId = arg.SessionId,
                Time = Convert.ToUInt32(arg.Time),
                Label = arg.Label,
                Input = arg.Input,
                Output = arg.Output,
                Optimization = Enum.TryParse(arg.Optimization?.Replace(" ", ""), true, out BinaryClassificationMetric metric) ? metric : BinaryClassificationMetric.F1Score
            };

            // Trainer names are matched case-sensitively and an unknown name throws; a null list
            // leaves Algorithms null, so the builder keeps AutoML's default trainers.
            if (arg.Algorithms != null)
                parameters.Algorithms = arg.Algorithms.Select(t => (BinaryClassificationTrainer)Enum.Parse(typeof(BinaryClassificationTrainer), t)).ToArray();

            // Empty entries are dropped, so "Age:Single,,Name:String," gives Features [Age, Name]
            // and Kinds [Single, String]. An entry must split into exactly two non-empty parts, so
            // "a" or "a:b:c" throws; kinds are parsed ignoring case.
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
