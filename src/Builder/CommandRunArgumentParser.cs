/*
 * Turns a command-line string array into a BuilderArguments for a regression run. It uses a
 * Mono.Options OptionSet whose handlers copy each option's value straight onto one shared
 * BuilderArguments instance. Only label, features, input, output, time and optimization are set
 * here, and every other property keeps its default.
 */
using System;
using MelroVan.ML.Contracts;
using Mono.Options;

namespace MelroVan.ML.Builder
{
    [Serializable]
    internal class CommandRunArgumentParser
    {
        public CommandRunArgumentParser() { }

        public static BuilderArguments ParseRegression(string[] args)
        {
            var arguments = new BuilderArguments();
            // In a prototype such as "l=|label", -l and --label are both accepted, and the "="
            // makes a value required. Values are stored as raw strings, so a time of "60" stays
            // text, and a repeated option overwrites the earlier value.
            var p = new OptionSet()
                    {
                        {
                            "l=|label", "Specify label", arg => arguments.Label = arg
                        },
                        {
                            "f=|features", "Specify features", arg => arguments.Features = arg
                        },
                        {
                            "i=|input", "Specify input file", arg => arguments.Input = arg
                        },
                        {
                            "o=|output", "Specify output ML model", arg => arguments.Output = arg
                        },
                        {
                            "t=|time",
                            "Specify training time in seconds",
                            arg => arguments.Time = arg
                        },
                        {
                            "m=|optimize",
                            "Specify optimization metric",
                            arg => arguments.Optimization = arg
                        }
                    };

            // Parse returns the unrecognised arguments, which are ignored, so typos pass silently.
            p.Parse(args);
            return arguments;
        }
    }
}
