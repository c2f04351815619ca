/*
 * Holds the parsed settings for one binary classification build; the argument handler fills it and
 * the builder reads it.
 */
using MelroVan.ML.Contracts;
using Microsoft.ML;
using Microsoft.ML.AutoML;
using Microsoft.ML.Data;

namespace MelroVan.ML.Builder.Classifications.Binary
{
    public class BinaryClassificationBuildParameter : IBuilderParameters
    {
        public BinaryClassificationBuildParameter()
        { }
        public string Separator { get; set; }
        public string[] Features { get; set; }
        /// <summary>
        /// Kinds[i] is the column type of Features[i], and both arrays have the same length.
        /// </summary>
        public DataKind[] Kinds { get; set; }
        public string SessionId { get; set; }
        public string Label { get; set; }
        public string Input { get; set; }
        public string Output { get; set; }
        /// <summary>
        /// Used as the experiment's time budget in seconds.
        /// </summary>
        public uint Time { get; set; }
        public BinaryClassificationMetric Optimization { get; set; }

        /// <summary>
        /// Null keeps AutoML's default trainer list; otherwise only these trainers are tried.
        /// </summary>
        public BinaryClassificationTrainer[] Algorithms { get; set; }
    }
}
