/*
 * Builds a multiclass model on fuel from the car data, then checks that evaluating it from file
 * paths and from in-memory bytes gives the same labels, classes and score length. It also runs
 * many evaluations in parallel to check that they do not interfere.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using MelroVan.ML.Builder;
using MelroVan.ML.Contracts;
using MelroVan.ML.Core.Engines;
using Xunit;

namespace MelroVan.ML.Tests
{
    public class EvalTests
    {
        [Fact]
        public void MultiClassificationModelPredictsTheSameByPathsAndByBytes()
        {
            string folder = TestData.Folder();
            var arguments = TestData.Arguments("MultiClassification", "fuel", folder);
            arguments.Algorithms = new[] { "LbfgsMaximumEntropy" };
            BuilderFactory.Create(ParametersFactory.Create(arguments)).Run(new Reports());
            string conceptPath = Path.Combine(folder, "concept.xml");
            // UTF8Encoding(true) writes a byte order mark, so the byte-array path has to strip it
            // as a concept file read would.
            File.WriteAllText(conceptPath, TestData.Concept, new UTF8Encoding(true));
            // A 2017 car at 22500 falls in the electric band of TestData.Cars, where electric cars
            // run from 2016 to 2020 and 22000 to 22999.
            const string input = "{\"price\": 22500, \"year\": 2017, \"expensive\": true}";

            var byPath = new EvalEngineArguments { ConceptPath = conceptPath, ModelPath = arguments.Output }.Eval(input);
            var byBytes = new EvalEngineArguments { Concept = File.ReadAllBytes(conceptPath), Model = File.ReadAllBytes(arguments.Output) }.Eval(input);

            foreach (var prediction in new[] { byPath, byBytes })
            {
                Assert.Equal("electric", prediction["PredictedLabel"]);
                Assert.Equal(new[] { "diesel", "petrol", "electric" }, (string[])prediction["Classes"]);
                Assert.Equal(3, ((float[])prediction["Score"]).Length);
            }

            var cars = new[] { ("{\"price\": 4500, \"year\": 2001}", "diesel"), (input, "electric") };
            // 400 evaluations alternate between a diesel-like and an electric-like car by i % 2,
            // each with its own arguments object, and all run concurrently.
            Parallel.For(0, 400, i => Assert.Equal(cars[i % 2].Item2, new EvalEngineArguments { ConceptPath = conceptPath, ModelPath = arguments.Output }.Eval(cars[i % 2].Item1)["PredictedLabel"]));
        }
    }
}
