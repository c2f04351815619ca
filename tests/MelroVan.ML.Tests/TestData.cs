/*
 * Shared fixtures: each call to Folder gives a fresh temp folder, Cars writes a generated car CSV
 * there, and Arguments points a builder at it, while Concept describes the same columns in the
 * same order. Reports collects progress reports as strings and lets tests wait for a report type.
 * Test parallelization is disabled for the assembly, which keeps ProgramTests' swapping of the
 * global Console writers from mixing with other tests' output.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MelroVan.ML.Contracts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelroVan.ML.Tests
{
    /// <summary>
    /// A car CSV (price, year, fuel, expensive) in a folder of its own, and what the tests build from it.
    /// </summary>
    internal static class TestData
    {
        public const string Features = "price:Single,year:Single,fuel:String,expensive:Boolean";

        /// <summary>
        /// Input properties follow the CSV column order (price, year, fuel, expensive), so their
        /// positions match the file.
        /// </summary>
        public const string Concept =
            "<Concept><Fact name=\"InputFact\"><Property name=\"price\" type=\"float\" /><Property name=\"year\" type=\"float\" />" +
            "<Property name=\"fuel\" type=\"string\" /><Property name=\"expensive\" type=\"bool\" /></Fact>" +
            "<Fact name=\"OutputFact\"><Property name=\"PredictedLabel\" type=\"string\" />" +
            "<Property name=\"Score\" type=\"float\" isArray=\"true\" /></Fact></Concept>";

        public static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "melrovan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Electric cars are new and dear, diesel ones old and cheap, petrol ones between.
        /// </summary>
        public static string Cars(string folder)
        {
            string[] fuels = { "diesel", "petrol", "electric" };
            var rows = Enumerable.Range(0, 90).Select(i =>
            {
                // Rows cycle diesel, petrol and electric. For example, i = 7 gives kind 1
                // (petrol), year 2000 + 8 + 2 = 2010 and price 4000 + 9000 + 259 = 13259, so
                // expensive is true.
                int kind = i % 3, year = 2000 + kind * 8 + i % 5;
                int price = 4000 + kind * 9000 + (i * 37) % 1000;
                // The bands never overlap: diesel costs 4000–4999 from 2000–2004, petrol
                // 13000–13999 from 2008–2012, electric 22000–22999 from 2016–2020, and only diesel
                // stays under 10000.
                return $"{price},{year},{fuels[kind]},{(price > 10000).ToString().ToLower()}";
            });
            string path = Path.Combine(folder, "cars.csv");
            File.WriteAllLines(path, new[] { "price,year,fuel,expensive" }.Concat(rows));
            return path;
        }

        public static BuilderArguments Arguments(string modelType, string label, string folder)
        {
            return new BuilderArguments
            {
                ModelType = modelType,
                SessionId = "session",
                Features = Features,
                Label = label,
                Separator = ",",
                Input = Cars(folder),
                Output = Path.Combine(folder, "model.zip"),
                Time = "1",
                Optimization = "unknown metric"
            };
        }
    }

    /// <summary>
    /// Keeps every report as it comes; the builders' trial reports may come after Run returns.
    /// </summary>
    internal class Reports : IProgress<object>
    {
        /// <summary>
        /// A concurrent queue is used because reports may be added from other threads while a test
        /// reads them.
        /// </summary>
        public ConcurrentQueue<string> All { get; } = new ConcurrentQueue<string>();

        public void Report(object value)
        {
            All.Enqueue(value.ToString());
        }

        public string[] Of(string type)
        {
            var watch = Stopwatch.StartNew();
            // Of polls every 50 ms for up to 10 seconds until one report of the type appears, then
            // returns all such reports seen so far, or none after the timeout.
            while (!All.Any(r => r.Contains($"\"Type\":\"{type}\"")) && watch.Elapsed.TotalSeconds < 10)
                Thread.Sleep(50);
            return All.Where(r => r.Contains($"\"Type\":\"{type}\"")).ToArray();
        }
    }
}
