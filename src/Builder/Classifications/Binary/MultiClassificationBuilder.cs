/*
 * Runs an AutoML multiclass classification experiment over a given data view and returns the best
 * run's model together with the input schema. BuildML sets the time budget, the optimizing metric
 * and an optional trainer list from Parameters. It reports each validated trial as
 * TrainingInProgress through the callback, then reports the best run as TrainingCompleted.
 * Parameters and Context come from the base ModelBuilder.
 */
using MelroVan.ML.Contracts;
using Microsoft.ML;
using Microsoft.ML.AutoML;
using Microsoft.ML.Data;
using System;

namespace MelroVan.ML.Builder.Classifications.Binary
{
    internal class MultiClassificationBuilder : ModelBuilder<MultiClassificationBuildParameter>
    {

        public MultiClassificationBuilder(MultiClassificationBuildParameter parameters) : base(parameters)
        { }

        protected override BuildResult BuildML(IDataView dataview, IProgress<object> callback)
        {
            MulticlassExperimentSettings settings = new MulticlassExperimentSettings();
            settings.MaxExperimentTimeInSeconds = Parameters.Time;
            settings.OptimizingMetric = Parameters.Optimization;
            // Must run before Context.Auto().MulticlassClassification(settings), which creates the
            // experiment from these settings.
            FilterAlgorithms(settings);

            var columnInformation = new ColumnInformation();
            columnInformation.LabelColumnName = Parameters.Label;

            // Progress<T> delivers trials through the synchronization context captured here, or
            // through the thread pool, so in-progress reports arrive asynchronously.
            Progress<RunDetail<MulticlassClassificationMetrics>> progress = new Progress<RunDetail<MulticlassClassificationMetrics>>(
           x =>
           {
               // A trial without validation metrics sends no TrainingInProgress report.
               if (x.ValidationMetrics != null)
               {

                   // metric is always MicroAccuracy, metric2 MacroAccuracy and metric3 LogLoss,
                   // whichever metric was optimized.
                   callback.JsonReport(ReportEvents.TrainingInProgress, Parameters.SessionId, new
                   {
                       errEx = x.Exception != null ? x.Exception.Message : null,
                       trainer = x.TrainerName,
                       time = x.RuntimeInSeconds,
                       metric = x.ValidationMetrics.MicroAccuracy,
                       metric2 = x.ValidationMetrics.MacroAccuracy,
                       metric3 = x.ValidationMetrics.LogLoss
                   });
               }
           });


            var experiment = Context.Auto().MulticlassClassification(settings);
            var result = experiment.Execute(trainData: dataview, columnInformation: columnInformation, progressHandler: progress);

            // Uses the same field names as the in-progress report; the best run's
            // ValidationMetrics are read without a null check.
            callback.JsonReport(ReportEvents.TrainingCompleted, Parameters.SessionId, new
            {
                errEx = result.BestRun.Exception != null ? result.BestRun.Exception.Message : null,
                trainer = result.BestRun.TrainerName,
                time = result.BestRun.RuntimeInSeconds,
                metric = result.BestRun.ValidationMetrics.MicroAccuracy,
                metric2 = result.BestRun.ValidationMetrics.MacroAccuracy,
                metric3 = result.BestRun.ValidationMetrics.LogLoss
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
        /// empty array leaves no trainers.
        /// </summary>
        private void FilterAlgorithms(MulticlassExperimentSettings settings)
        {
            if (Parameters.Algorithms is null) return;

            settings.Trainers.Clear();
            foreach (var trainer in Parameters.Algorithms)
                settings.Trainers.Add(trainer);
        }
    }
}
