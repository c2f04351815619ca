/*
 * Tests Program.Main in both modes: the command-line build with captured console output, and the
 * build server, hosted in a child process and started in-process. Run swaps Console.Out and
 * Console.Error for string writers and restores them in finally, so a throwing Main still leaves
 * the test host's console intact. It returns the exit code together with both captured texts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MelroVan.ML.Builder;
using MelroVan.ML.Comms;
using MelroVan.ML.Contracts;
using Xunit;

namespace MelroVan.ML.Tests
{
    public class ProgramTests
    {
        private static (int, string, string) Run(params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            TextWriter stdout = Console.Out, stderr = Console.Error;
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                return (Program.Main(args), output.ToString(), error.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
        }

        [Fact]
        public void CommandLineBuildsTheModelAndPrintsEachReport()
        {
            string folder = TestData.Folder(), input = TestData.Cars(folder), model = Path.Combine(folder, "model.zip");

            // The options map to input, label, features, output, time and metric, as the rejection
            // messages in the next test confirm.
            var (code, output, _) = Run("-i", input, "-l", "price", "-f", "price:Single,year:Single,fuel:String", "-o", model, "-t", "1", "-m", "RSquared");

            Assert.Equal(0, code);
            Assert.True(File.Exists(model));
            foreach (var type in new[] { "TrainingDataLoaded", "TrainingInProgress", "TrainingCompleted", "ModelStored" })
                Assert.Contains($"\"Type\":\"{type}\"", output);
        }

        [Fact]
        public void CommandLineMistakesEndWithTheirMessage()
        {
            string input = TestData.Cars(TestData.Folder());

            // Each call omits or breaks one option; Main's catch leaves stdout empty, writes only
            // the message to stderr and returns 1.
            Assert.Equal((1, "", "Output is required." + Environment.NewLine), Run("-i", input, "-l", "price", "-f", "price:Single", "-t", "1", "-m", "x"));
            Assert.Equal((1, "", "Time are required." + Environment.NewLine), Run("-i", input, "-l", "price", "-f", "price:Single", "-o", "m.zip", "-m", "x"));
            Assert.Equal((1, "", "Feature should have name:kind format separated by comma" + Environment.NewLine), Run("-i", input, "-l", "price", "-f", "price", "-o", "m.zip", "-t", "1", "-m", "x"));
        }

        [Fact]
        public void ServerInAnotherProcessBuildsAndPredictsForTheClient()
        {
            // The id is derived from this process's id, for example 1234 gives 12347. Client and
            // server are built with the same id, and the in-process test below uses 8, so the two
            // servers do not share one.
            long parentProcessId = Environment.ProcessId * 10L + 7;
            string program = Path.Combine(AppContext.BaseDirectory, "MelroVan.ML.dll");
            using var server = Process.Start(new ProcessStartInfo("dotnet", $"\"{program}\" server {parentProcessId}") { RedirectStandardOutput = true });
            try
            {
                var client = new LocalMachineClient(parentProcessId);
                string folder = TestData.Folder();
                var arguments = TestData.Arguments("MultiClassification", "fuel", folder);
                var reports = new Reports();

                client.Invoke("Build", new object[] { arguments }, reports, 30000);

                Assert.True(File.Exists(arguments.Output));
                Assert.Single(reports.Of("ModelStored"));
                string concept = Path.Combine(folder, "concept.xml");
                File.WriteAllText(concept, TestData.Concept);
                var eval = new EvalEngineArguments { ConceptPath = concept, ModelPath = arguments.Output };
                var prediction = client.Invoke<Dictionary<string, object>>("Eval", new object[] { eval, "{\"price\": 4500, \"year\": 2001}" });
                Assert.Equal("diesel", prediction["PredictedLabel"]);
                // CountInProgress counts queued tasks that have not completed, and the test polls
                // for up to 10000 ms until that count is one.
                Assert.True(SpinWait.SpinUntil(() => client.Invoke<int>("CountInProgress", new object[0]) == 1, 10000));
            }
            finally
            {
                // The server is killed in finally so a failed assertion does not leave the child
                // process running.
                server.Kill();
            }
        }

        [Fact]
        public void ServerStartReturnsAtOnceAndShutdownEndsItCleanly()
        {
            var server = new LocalMachineServer(new BuildService(), Environment.ProcessId * 10L + 8);
            Task start = null;

            // Start runs on another task and must return within 5 seconds, so it has to hand back
            // a task instead of blocking.
            Assert.True(Task.Run(() => { start = server.Start(); }).Wait(5000));
            server.Shutdown();

            // After Shutdown, the task Start returned must complete within 5 seconds.
            Assert.True(start.Wait(5000));
        }
    }
}
