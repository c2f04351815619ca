using System;
using MelroVan.ML.Comms;

namespace MelroVan.ML.Builder
{
    internal static class Program
    {
        /// <summary>
        /// "server parentProcessId" serves the build service over its pipe until the process is
        /// ended; any other arguments build a regression model from the command line.
        /// </summary>
        internal static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "server")
            {
                new LocalMachineServer(new BuildService(), long.Parse(args[1])).Start().Wait();
                return 0;
            }

            try
            {
                var arguments = CommandRunArgumentParser.ParseRegression(args);
                arguments.ModelType = "Regression";
                arguments.Separator = ",";
                arguments.SessionId = Guid.NewGuid().ToString();

                var builder = BuilderFactory.Create(ParametersFactory.Create(arguments));
                builder.Run(new OutputProgress(builder.Output));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Writes each report through the output as it comes, so none is left unwritten when the
        /// program ends.
        /// </summary>
        private class OutputProgress : IProgress<object>
        {
            private readonly IOutput _output;

            public OutputProgress(IOutput output)
            {
                _output = output;
            }

            public void Report(object value)
            {
                _output.WriteLine(value.ToString());
            }
        }
    }
}
