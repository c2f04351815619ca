// Stand-in for the AutoML package, which NuGet does not serve here: the settings of an experiment,
// the metrics it can optimise (each named as the property of ML.NET's metrics class) and the
// trainers of the Microsoft.ML package it can try.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.ML.AutoML
{
    public class ExperimentSettings
    {
        /// <summary>
        /// This stub defaults to 60 seconds; the public AutoML ExperimentSettings defaults to 24
        /// hours (86400 seconds).
        /// </summary>
        public uint MaxExperimentTimeInSeconds { get; set; } = 60;
    }

    public class RegressionExperimentSettings : ExperimentSettings
    {
        public RegressionMetric OptimizingMetric { get; set; } = RegressionMetric.RSquared;
        public ICollection<RegressionTrainer> Trainers { get; } = Enum.GetValues<RegressionTrainer>().ToList();
    }

    public class BinaryExperimentSettings : ExperimentSettings
    {
        public BinaryClassificationMetric OptimizingMetric { get; set; } = BinaryClassificationMetric.Accuracy;
        public ICollection<BinaryClassificationTrainer> Trainers { get; } = Enum.GetValues<BinaryClassificationTrainer>().ToList();
    }

    public class MulticlassExperimentSettings : ExperimentSettings
    {
        public MulticlassClassificationMetric OptimizingMetric { get; set; } = MulticlassClassificationMetric.MicroAccuracy;
        public ICollection<MulticlassClassificationTrainer> Trainers { get; } = Enum.GetValues<MulticlassClassificationTrainer>().ToList();
    }

    public class ColumnInformation
    {
        public string LabelColumnName { get; set; } = "Label";
    }

    public enum RegressionMetric
    {
        MeanAbsoluteError,
        MeanSquaredError,
        RootMeanSquaredError,
        RSquared
    }

    public enum BinaryClassificationMetric
    {
        Accuracy,
        AreaUnderRocCurve,
        AreaUnderPrecisionRecallCurve,
        F1Score,
        PositivePrecision,
        PositiveRecall,
        NegativePrecision,
        NegativeRecall
    }

    public enum MulticlassClassificationMetric
    {
        MicroAccuracy,
        MacroAccuracy,
        LogLoss,
        LogLossReduction
    }

    /// <summary>
    /// This stub knows only three regression trainers; the public enum also lists tree trainers
    /// such as FastTree and LightGbm.
    /// </summary>
    public enum RegressionTrainer
    {
        Sdca,
        OnlineGradientDescent,
        LbfgsPoissonRegression
    }

    public enum BinaryClassificationTrainer
    {
        AveragedPerceptron,
        LinearSvm,
        LbfgsLogisticRegression,
        SdcaLogisticRegression,
        SgdCalibrated
    }

    public enum MulticlassClassificationTrainer
    {
        LbfgsMaximumEntropy,
        SdcaMaximumEntropy,
        AveragedPerceptronOva,
        LinearSvmOva,
        LbfgsLogisticRegressionOva
    }
}
