/*
 * Base for model builders. Run loads the text file at Parameters.Input, hands the data to the
 * subclass's BuildML, then saves the returned model. Progress goes to the callback as JSON strings
 * tagged with the session id. Each instance gets its own MLContext unless Context is replaced
 * before Run.
 */
using System;
using Microsoft.ML;
using Microsoft.ML.Data;

namespace MelroVan.ML.Builder
{
    public abstract class ModelBuilder<TParameters> : IModelBuilder<TParameters>, IModelBuilder where TParameters : IBuilderParameters
    {
        public MLContext Context { get; set; } = new MLContext();

        protected ModelBuilder(TParameters parameters)
        {
            Parameters = parameters;
            // Output has no setter, so console output is fixed once the constructor has run.
            Output = new ConsoleOutput();
        }

        public IOutput Output { get; }

        /// <summary>
        /// The steps depend on each other: BuildML needs the loaded data, and WriteML saves what
        /// BuildML returns.
        /// </summary>
        public void Run(IProgress<object> callback)
        {
            IDataView dataset = LoadDataset(callback);

            var build = BuildML(dataset, callback);

            WriteML(callback, build);
        }

        /// <summary>
        /// The returned Model and Schema are exactly what WriteML saves to disk.
        /// </summary>
        protected abstract BuildResult BuildML(IDataView dataview, IProgress<object> callback);

        protected virtual void WriteML(IProgress<object> callback, BuildResult result)
        {
            // When Output is null, empty or whitespace, nothing is saved and no ModelStored event
            // is reported.
            if (string.IsNullOrWhiteSpace(Parameters.Output) == false)
            {
                Context.Model.Save(result.Model, result.Schema, Parameters.Output);

                callback.JsonReport(ReportEvents.ModelStored, Parameters.SessionId, new {Parameters.Output});
            }
        }

        public TParameters Parameters { get; }

        protected IDataView LoadDataset(IProgress<object> callback)
        {
            var loadOptions = Parameters.CreateLoadOptions();

            var dataset = Context.Data.LoadFromTextFile(Parameters.Input, loadOptions);

            callback.JsonReport(ReportEvents.TrainingDataLoaded, Parameters.SessionId, new {Info = "Train data is loaded."});

            return dataset;
        }

        public class BuildResult
        {
            public ITransformer Model { get; set; }

            public DataViewSchema Schema { get; set; }
        }
    }
}
