/*
 * Runs an AutoML regression experiment over a given data view and returns the best run's model
 * together with the input schema. BuildML takes the time budget, the optimizing metric, the label
 * and an optional trainer list from Parameters. It reports each validated trial as
 * TrainingInProgress through the callback, then reports the best run as TrainingCompleted.
 * Parameters and Context come from the base ModelBuilder.
 */
using Microsoft.ML;
using Microsoft.ML.AutoML;
using Microsoft.ML.Data;
using System;

namespace MelroVan.ML.Builder.Regression
{
    internal class RegressionBuilder : ModelBuilder<RegressionBuildParameter>
    {

        public RegressionBuilder(RegressionBuildParameter parameters) : base(parameters)
        { }

        protected override BuildResult BuildML(IDataView dataview, IProgress<object> callback)
        {
            RegressionExperimentSettings settings = new RegressionExperimentSettings();
            settings.MaxExperimentTimeInSeconds = Parameters.Time;
            settings.OptimizingMetric = Parameters.Optimization;
            // Must run before Context.Auto().Regression(settings), which creates the experiment
            // from these settings.
            FilterAlgorithms(settings);

            var columnInformation = new ColumnInformation();
            // Only the label column is named; no other column roles are set here.
            columnInformation.LabelColumnName = Parameters.Label;

            // Trials whose ValidationMetrics is null are skipped, so a trial that failed before
            // validation sends no TrainingInProgress report.
            Progress<RunDetail<RegressionMetrics>> progress = new Progress<RunDetail<RegressionMetrics>>(
                x =>
                {
                    if (x.ValidationMetrics != null)
                    {
                        // metric is always RSquared and metric2 MeanSquaredError. Reports come
                        // through Progress<T> and so arrive asynchronously.
                        callback.JsonReport(ReportEvents.TrainingInProgress, Parameters.SessionId, new
                        {
                            errEx = x.Exception != null ? x.Exception.Message : null,
                            trainer = x.TrainerName,
                            time = x.RuntimeInSeconds,
                            metric = x.ValidationMetrics.RSquared,
                            metric2 = x.ValidationMetrics.MeanSquaredError
                        });
                    }
                });

            var experiment = Context.Auto().Regression(settings);
            // Blocks until the experiment ends within the Time budget; BestRun is the run with the
            // best optimizing metric.
            var result = experiment.Execute(trainData: dataview, columnInformation: columnInformation, progressHandler: progress);
            // Uses the in-progress field names; the best run's ValidationMetrics are read without
            // a null check.
            callback.JsonReport(ReportEvents.TrainingCompleted, Parameters.SessionId, new
            {
                errEx = result.BestRun.Exception != null ? result.BestRun.Exception.Message : null,
                trainer = result.BestRun.TrainerName,
                time = result.BestRun.RuntimeInSeconds,
                metric = result.BestRun.ValidationMetrics.RSquared,
                metric2 = result.BestRun.ValidationMetrics.MeanSquaredError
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
        private void FilterAlgorithms(RegressionExperimentSettings settings)
        {
            if (Parameters.Algorithms is null) return;

            settings.Trainers.Clear();
            foreach (var trainer in Parameters.Algorithms)
                settings.Trainers.Add(trainer);
        }
    }
}
