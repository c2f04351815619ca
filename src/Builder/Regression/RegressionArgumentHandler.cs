/*
 * Turns string arguments into a RegressionBuildParameter. It copies the plain fields, then parses
 * the optimisation metric, the algorithm names and the "name:kind" feature list into typed values.
 */
using System;
using System.Linq;
using Microsoft.ML.AutoML;
using Microsoft.ML.Data;
using MelroVan.ML.Contracts;

namespace MelroVan.ML.Builder.Regression
{
    internal class RegressionArgumentHandler
    {
        public static RegressionBuildParameter BuildParameters(BuilderArguments arg)
        {
            // For the metric, spaces are removed and case is ignored, so "mean absolute error"
            // parses as MeanAbsoluteError. A null or unknown value also falls back to
            // MeanAbsoluteError.
            RegressionBuildParameter parameters = new RegressionBuildParameter
                                                  {
                                                      Separator = arg.Separator,
                                                      SessionId = arg.SessionId,
                                                      Time = Convert.ToUInt32(arg.Time),
                                                      Label = arg.Label,
                                                      Input = arg.Input,
                                                      Output = arg.Output,
                                                      Optimization = Enum.TryParse(arg.Optimization?.Replace(" ", ""), true, out RegressionMetric result)
                                                                         ? result
                                                                         : RegressionMetric.MeanAbsoluteError //default optimization
                                                  };

            if (arg.Algorithms != null)
            {
                // Algorithm names are matched case-sensitively, so an unknown name throws. When no
                // list is given, Algorithms stays null.
                parameters.Algorithms = arg.Algorithms.Select(t => (RegressionTrainer) Enum.Parse(typeof(RegressionTrainer), t)).ToArray();
            }

            // Empty entries are dropped, so "age:Single,,city:String" gives Features
            // ["age","city"] and Kinds [Single, String].
            var features = arg.Features.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            parameters.Features = new string[features.Length];

            parameters.Kinds = new DataKind[features.Length];

            for (var i = 0; i < features.Length; i++)
            {
                // Empty parts are dropped as well, so both "age:" and "a:b:c" fail the two-part
                // check below.
                var featureKind = features[i].Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                if (featureKind.Length != 2)
                {
                    throw new ArgumentException("Feature should have name:kind format separated by comma");
                }

                parameters.Features[i] = featureKind[0];

                // Case is ignored here, so "single" parses as Single.
                parameters.Kinds[i] = (DataKind) Enum.Parse(typeof(DataKind), featureKind[1], true);
            }

            return parameters;
        }
    }
}
