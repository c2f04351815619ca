// Stand-in for the AutoML package, which NuGet does not serve here: an experiment featurizes the
// data, trains each trainer of its settings in turn on part of the rows while its time lasts,
// evaluates each on the rows held out, and returns the best by the optimised metric, fitted again
// on all rows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.ML.Data;

namespace Microsoft.ML.AutoML
{
    public class RunDetail<TMetrics>
    {
        public string TrainerName { get; set; }
        public double RuntimeInSeconds { get; set; }
        public Exception Exception { get; set; }
        public TMetrics ValidationMetrics { get; set; }
        public ITransformer Model { get; set; }
    }

    public class ExperimentResult<TMetrics>
    {
        public RunDetail<TMetrics> BestRun { get; set; }
    }

    public abstract class Experiment<TMetrics, TTrainer> where TMetrics : class
    {
        protected const string FeaturesColumn = "Features";

        protected readonly MLContext Context;
        private readonly ExperimentSettings _settings;
        private readonly IEnumerable<TTrainer> _trainers;
        private readonly string _metric;

        protected Experiment(MLContext context, ExperimentSettings settings, IEnumerable<TTrainer> trainers, Enum metric)
        {
            Context = context;
            _settings = settings;
            _trainers = trainers;
            _metric = metric.ToString();
        }

        public ExperimentResult<TMetrics> Execute(IDataView trainData, ColumnInformation columnInformation, IProgress<RunDetail<TMetrics>> progressHandler = null)
        {
            string label = columnInformation.LabelColumnName;
            var split = Context.Data.TrainTestSplit(trainData, 0.2, seed: 1);
            var watch = Stopwatch.StartNew();
            RunDetail<TMetrics> best = null;
            IEstimator<ITransformer> bestPipeline = null;

            // Each trainer in the settings is trained once, with fixed settings, in this stub. The
            // public AutoML experiment instead tries many pipelines and hyperparameter sets for
            // its trainers until its time runs out.
            foreach (TTrainer trainer in _trainers)
            {
                // The time limit is checked only between trials, and never before the first trial
                // succeeds, so one slow trainer can run past MaxExperimentTimeInSeconds.
                if (best != null && watch.Elapsed.TotalSeconds >= _settings.MaxExperimentTimeInSeconds)
                    break;

                var started = watch.Elapsed;
                var run = new RunDetail<TMetrics> { TrainerName = trainer.ToString() };
                IEstimator<ITransformer> pipeline = null;
                try
                {
                    pipeline = Pipeline(trainData.Schema, label, trainer);
                    run.Model = pipeline.Fit(split.TrainSet);
                    run.ValidationMetrics = Evaluate(run.Model.Transform(split.TestSet), label);
                }
                catch (Exception ex)
                {
                    run.Exception = ex;
                }

                run.RuntimeInSeconds = (watch.Elapsed - started).TotalSeconds;
                progressHandler?.Report(run);

                if (run.ValidationMetrics != null && (best == null || IsBetter(run.ValidationMetrics, best.ValidationMetrics)))
                {
                    best = run;
                    bestPipeline = pipeline;
                }
            }

            if (best == null)
                throw new InvalidOperationException("No trial of the experiment succeeded.");

            return new ExperimentResult<TMetrics>
            {
                BestRun = new RunDetail<TMetrics>
                {
                    TrainerName = best.TrainerName,
                    RuntimeInSeconds = best.RuntimeInSeconds,
                    ValidationMetrics = best.ValidationMetrics,
                    Model = bestPipeline.Fit(trainData)
                }
            };
        }

        /// <summary>
        /// Every column but the label: text is one-hot encoded, other kinds are converted to
        /// Single, and all are concatenated into Features and normalized, then the trainer runs.
        /// </summary>
        protected virtual IEstimator<ITransformer> Pipeline(DataViewSchema schema, string label, TTrainer trainer)
        {
            var columns = schema.Where(c => !c.IsHidden && c.Name != label).ToArray();
            IEstimator<ITransformer> pipeline = new EstimatorChain<ITransformer>();
            foreach (var column in columns)
            {
                pipeline = pipeline.Append(column.Type is TextDataViewType
                    ? (IEstimator<ITransformer>)Context.Transforms.Categorical.OneHotEncoding(column.Name)
                    : Context.Transforms.Conversion.ConvertType(column.Name, outputKind: DataKind.Single));
            }

            return pipeline
                .Append(Context.Transforms.Concatenate(FeaturesColumn, columns.Select(c => c.Name).ToArray()))
                .Append(Context.Transforms.NormalizeMinMax(FeaturesColumn))
                .Append(Trainer(trainer, label));
        }

        protected abstract IEstimator<ITransformer> Trainer(TTrainer trainer, string label);

        protected abstract TMetrics Evaluate(IDataView scored, string label);

        private bool IsBetter(TMetrics candidate, TMetrics best)
        {
            double value = Metric(candidate), bestValue = Metric(best);
            if (double.IsNaN(bestValue))
                return !double.IsNaN(value);
            bool lowerIsBetter = _metric.EndsWith("Error") || _metric == "LogLoss";
            return lowerIsBetter ? value < bestValue : value > bestValue;
        }

        private double Metric(TMetrics metrics)
        {
            return (double)typeof(TMetrics).GetProperty(_metric).GetValue(metrics);
        }
    }

    public class RegressionExperiment : Experiment<RegressionMetrics, RegressionTrainer>
    {
        internal RegressionExperiment(MLContext context, RegressionExperimentSettings settings)
            : base(context, settings, settings.Trainers, settings.OptimizingMetric)
        {
        }

        protected override IEstimator<ITransformer> Trainer(RegressionTrainer trainer, string label)
        {
            var trainers = Context.Regression.Trainers;
            // SDCA is capped in passes: on unscaled labels it can otherwise run for minutes on a
            // few rows, past any time the experiment was given.
            return trainer switch
            {
                RegressionTrainer.Sdca => trainers.Sdca(label, FeaturesColumn, maximumNumberOfIterations: 100),
                RegressionTrainer.OnlineGradientDescent => trainers.OnlineGradientDescent(label, FeaturesColumn),
                _ => trainers.LbfgsPoissonRegression(label, FeaturesColumn)
            };
        }

        protected override RegressionMetrics Evaluate(IDataView scored, string label)
        {
            return Context.Regression.Evaluate(scored, label);
        }
    }

    public class BinaryClassificationExperiment : Experiment<BinaryClassificationMetrics, BinaryClassificationTrainer>
    {
        internal BinaryClassificationExperiment(MLContext context, BinaryExperimentSettings settings)
            : base(context, settings, settings.Trainers, settings.OptimizingMetric)
        {
        }

        protected override IEstimator<ITransformer> Trainer(BinaryClassificationTrainer trainer, string label)
        {
            var trainers = Context.BinaryClassification.Trainers;
            return trainer switch
            {
                BinaryClassificationTrainer.AveragedPerceptron => trainers.AveragedPerceptron(label, FeaturesColumn),
                BinaryClassificationTrainer.LinearSvm => trainers.LinearSvm(label, FeaturesColumn),
                BinaryClassificationTrainer.LbfgsLogisticRegression => trainers.LbfgsLogisticRegression(label, FeaturesColumn),
                BinaryClassificationTrainer.SdcaLogisticRegression => trainers.SdcaLogisticRegression(label, FeaturesColumn),
                _ => trainers.SgdCalibrated(label, FeaturesColumn)
            };
        }

        /// <summary>
        /// Trainers without a calibrator give no Probability column, so they are evaluated
        /// without one.
        /// </summary>
        protected override BinaryClassificationMetrics Evaluate(IDataView scored, string label)
        {
            return scored.Schema.GetColumnOrNull("Probability") == null
                ? Context.BinaryClassification.EvaluateNonCalibrated(scored, label)
                : Context.BinaryClassification.Evaluate(scored, label);
        }
    }

    public class MulticlassClassificationExperiment : Experiment<MulticlassClassificationMetrics, MulticlassClassificationTrainer>
    {
        internal MulticlassClassificationExperiment(MLContext context, MulticlassExperimentSettings settings)
            : base(context, settings, settings.Trainers, settings.OptimizingMetric)
        {
        }

        /// <summary>
        /// The label is mapped to a key for training, and the predicted key back to its value.
        /// </summary>
        protected override IEstimator<ITransformer> Pipeline(DataViewSchema schema, string label, MulticlassClassificationTrainer trainer)
        {
            return Context.Transforms.Conversion.MapValueToKey(label)
                .Append(base.Pipeline(schema, label, trainer))
                .Append(Context.Transforms.Conversion.MapKeyToValue("PredictedLabel"));
        }

        protected override IEstimator<ITransformer> Trainer(MulticlassClassificationTrainer trainer, string label)
        {
            var trainers = Context.MulticlassClassification.Trainers;
            var binary = Context.BinaryClassification.Trainers;
            return trainer switch
            {
                MulticlassClassificationTrainer.LbfgsMaximumEntropy => trainers.LbfgsMaximumEntropy(label, FeaturesColumn),
                MulticlassClassificationTrainer.SdcaMaximumEntropy => trainers.SdcaMaximumEntropy(label, FeaturesColumn),
                MulticlassClassificationTrainer.AveragedPerceptronOva => trainers.OneVersusAll(binary.AveragedPerceptron(label, FeaturesColumn), label),
                MulticlassClassificationTrainer.LinearSvmOva => trainers.OneVersusAll(binary.LinearSvm(label, FeaturesColumn), label),
                _ => trainers.OneVersusAll(binary.LbfgsLogisticRegression(label, FeaturesColumn), label)
            };
        }

        protected override MulticlassClassificationMetrics Evaluate(IDataView scored, string label)
        {
            return Context.MulticlassClassification.Evaluate(scored, label);
        }
    }
}
