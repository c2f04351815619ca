/*
 * Runs an AutoML binary classification experiment over a given data view and returns the best
 * run's model together with the input schema. BuildML builds the settings from Parameters: time
 * budget, metric to optimize and an optional trainer list. It sends a TrainingInProgress report
 * through the callback for each trial that has validation metrics, then a TrainingCompleted report
 * for the best run. Parameters and Context come from the base ModelBuilder.
 */
using MelroVan.ML.Contracts;
using Microsoft.ML;
using Microsoft.ML.AutoML;
using Microsoft.ML.Data;
using System;

namespace MelroVan.ML.Builder.Classifications.Binary
{
    internal class BinaryClassificationBuilder : ModelBuilder<BinaryClassificationBuildParameter>
    {

        public BinaryClassificationBuilder(BinaryClassificationBuildParameter parameters) : base(parameters)
        { }

        protected override BuildResult BuildML(IDataView dataview, IProgress<object> callback)
        {
            BinaryExperimentSettings settings = new BinaryExperimentSettings();
            settings.MaxExperimentTimeInSeconds = Parameters.Time;
            settings.OptimizingMetric = Parameters.Optimization;
            // Must run before Context.Auto().BinaryClassification(settings), because the
            // experiment is created from these settings.
            FilterAlgorithms(settings);

            var columnInformation = new ColumnInformation();
            columnInformation.LabelColumnName = Parameters.Label;

            // Progress<T> posts each trial to the synchronization context captured here, or to the
            // thread pool if there is none, so in-progress reports are delivered asynchronously
            // and are not ordered against the completed report.
            Progress<RunDetail<BinaryClassificationMetrics>> progress = new Progress<RunDetail<BinaryClassificationMetrics>>(
                x =>
                {
                    if (x.ValidationMetrics != null)
                    {
                        // metric always carries Accuracy and metric2 always carries F1Score,
                        // whichever metric was optimized.
                        callback.JsonReport(ReportEvents.TrainingInProgress, Parameters.SessionId, new
                        {
                            errEx = x.Exception != null ? x.Exception.Message : null,
                            trainer = x.TrainerName,
                            time = x.RuntimeInSeconds,
                            metric = x.ValidationMetrics.Accuracy,
                            metric2 = x.ValidationMetrics.F1Score
                        });
                    }
                });

            var experiment = Context.Auto().BinaryClassification(settings);
            // Blocks until the experiment ends, within the Time budget, and returns the run with
            // the best value of the optimizing metric as BestRun.
            var result = experiment.Execute(trainData: dataview, columnInformation: columnInformation, progressHandler: progress);

            // The TrainingCompleted report reuses the TrainingInProgress field names so a consumer
            // can parse both the same way; BestRun metrics are read without a null check.
            callback.JsonReport(ReportEvents.TrainingCompleted, Parameters.SessionId, new
            {
                errEx = result.BestRun.Exception != null ? result.BestRun.Exception.Message : null,
                trainer = result.BestRun.TrainerName,
                time = result.BestRun.RuntimeInSeconds,
                metric = result.BestRun.ValidationMetrics.Accuracy,
                metric2 = result.BestRun.ValidationMetrics.F1Score
            });

            // The schema returned is the input view's, not the model's output schema.
            return new BuildResult()
            {
                Model = result.BestRun.Model,
                Schema = dataview.Schema
            };
        }

        /// <summary>
        /// A null list keeps the defaults. Otherwise the default set is cleared and replaced, so an
        /// empty array leaves no trainers at all.
        /// </summary>
        private void FilterAlgorithms(BinaryExperimentSettings settings)
        {
            if (Parameters.Algorithms is null) return;

            settings.Trainers.Clear();
            foreach (var trainer in Parameters.Algorithms)
                settings.Trainers.Add(trainer);
        }
    }
}
