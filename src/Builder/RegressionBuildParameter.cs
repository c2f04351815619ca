/*
 * Settings for a regression build, filled by RegressionArgumentHandler and read when the dataset
 * is loaded and saved. Features and Kinds are parallel arrays.
 */
using Microsoft.ML.AutoML;
using Microsoft.ML.Data;

namespace MelroVan.ML.Builder
{
    public class RegressionBuildParameter : IBuilderParameters
    {
        public RegressionTrainer[] Algorithms { get; set; }

        public string SessionId { get; set; }

        public string Separator { get; set; }

        /// <summary>
        /// Features[i] pairs with Kinds[i] and is read from file column i.
        /// </summary>
        public string[] Features { get; set; }

        public DataKind[] Kinds { get; set; }

        public string Label { get; set; }

        public string Input { get; set; }

        public string Output { get; set; }

        public uint Time { get; set; }

        public RegressionMetric Optimization { get; set; }
    }
}
