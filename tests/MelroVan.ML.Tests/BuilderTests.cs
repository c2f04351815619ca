/*
 * Integration tests that build each kind of model from the generated car CSV through
 * ParametersFactory and BuilderFactory, checking how arguments become typed parameters and what
 * the build reports. Build runs a builder with a Reports collector and asserts the outcome every
 * kind shares: a model file at the output path and exactly one loaded, completed and stored
 * report. It then returns the reports so each test can inspect trial or completion messages. The
 * last test mutates one arguments object step by step, so each check fails on just the field newly
 * broken.
 */
using System;
using System.IO;
using System.Linq;
using MelroVan.ML.Builder;
using MelroVan.ML.Builder.Classifications.Binary;
using Microsoft.ML.AutoML;
using Xunit;

namespace MelroVan.ML.Tests
{
    public class BuilderTests
    {
        private static Reports Build(IBuilderParameters parameters)
        {
            var reports = new Reports();
            BuilderFactory.Create(parameters).Run(reports);
            Assert.True(File.Exists(parameters.Output));
            Assert.Single(reports.Of("TrainingDataLoaded"));
            Assert.Single(reports.Of("TrainingCompleted"));
            Assert.Single(reports.Of("ModelStored"));
            return reports;
        }

        [Fact]
        public void RegressionTrainsOnlyTheNamedTrainersAndFallsBackToMeanAbsoluteError()
        {
            // TestData.Arguments sets Optimization to "unknown metric". Regression parameters
            // therefore show the fallback both for an unrecognised name here and for null below.
            var arguments = TestData.Arguments("Regression", "price", TestData.Folder());
            arguments.Algorithms = new[] { "OnlineGradientDescent" };
            var parameters = (RegressionBuildParameter)ParametersFactory.Create(arguments);
            Assert.Equal(RegressionMetric.MeanAbsoluteError, parameters.Optimization);
            arguments.Optimization = null;
            Assert.Equal(RegressionMetric.MeanAbsoluteError, ((RegressionBuildParameter)ParametersFactory.Create(arguments)).Optimization);

            var trials = Build(parameters).Of("TrainingInProgress");

            Assert.NotEmpty(trials);
            // Each trial report carries its trainer as a JSON field, so seeing only
            // OnlineGradientDescent shows that Algorithms limits which trainers run.
            Assert.All(trials, t => Assert.Contains("\"trainer\":\"OnlineGradientDescent\"", t));
        }

        [Fact]
        public void BinaryClassificationReportsAccuracyAndF1Score()
        {
            var arguments = TestData.Arguments("BinaryClassification", "expensive", TestData.Folder());
            arguments.Algorithms = new[] { "LbfgsLogisticRegression" };
            var parameters = (BinaryClassificationBuildParameter)ParametersFactory.Create(arguments);
            // With the same unrecognised optimization name, binary parameters settle on F1Score
            // instead.
            Assert.Equal(BinaryClassificationMetric.F1Score, parameters.Optimization);

            var completed = Build(parameters).Of("TrainingCompleted").Single();

            // In TestData.Cars, expensive is exactly price > 10000, which splits diesel from the
            // dearer fuels with no overlap, so perfect values are expected.
            Assert.Contains("\"metric\":1.0", completed);
            Assert.Contains("\"metric2\":1.0", completed);
        }

        [Fact]
        public void MultiClassificationReportsMicroAndMacroAccuracyAndLogLoss()
        {
            var arguments = TestData.Arguments("MultiClassification", "fuel", TestData.Folder());
            // The spaced display name "Log Loss" must map to the enum member LogLoss.
            arguments.Optimization = "Log Loss";
            var parameters = (MultiClassificationBuildParameter)ParametersFactory.Create(arguments);
            Assert.Equal(MulticlassClassificationMetric.LogLoss, parameters.Optimization);

            var completed = Build(parameters).Of("TrainingCompleted").Single();

            Assert.Contains("\"metric\":1.0", completed);
            Assert.Contains("\"metric3\":", completed);
        }

        [Fact]
        public void ParametersAreRejectedWithTheCodesMessages()
        {
            var arguments = TestData.Arguments("Clustering", "price", TestData.Folder());
            Assert.Equal("No ML builder is supported for: Clustering", Assert.Throws<Exception>(() => ParametersFactory.Create(arguments)).Message);

            // A lower-case model type passes the type check, since the next failure is the blank
            // SessionId, which is rejected like a missing one.
            arguments.ModelType = "regression";
            arguments.SessionId = " ";
            Assert.Equal("SessionId is required.", Assert.Throws<Exception>(() => ParametersFactory.Create(arguments)).Message);

            arguments.ModelType = "MultiClassification";
            // "year" lacks its ":kind", so the whole list is rejected with the format message.
            arguments.Features = "price:Single,year";
            Assert.Equal("Feature should have name:kind format separated by comma", Assert.Throws<Exception>(() => ParametersFactory.Create(arguments)).Message);
        }
    }
}
