/*
 * Picks the argument handler that matches BuilderArguments.ModelType, lets it build the
 * IBuilderParameters, then checks those parameters for required values before returning them. The
 * match ignores case, so "regression" and "REGRESSION" both select the regression handler. Any
 * other value, including null, leaves parameters null and ends in an exception.
 */
using System;
using System.Linq;
using MelroVan.ML.Builder.Classifications.Binary;
using MelroVan.ML.Builder.Regression;
using MelroVan.ML.Contracts;

namespace MelroVan.ML.Builder
{
    public static class ParametersFactory
    {
        public static IBuilderParameters Create(BuilderArguments args)
        {
            IBuilderParameters parameters = null;
            // The three names differ, so at most one branch runs, and the null check after them is
            // what rejects an unknown type.
            if (string.Compare(args.ModelType, "Regression", StringComparison.OrdinalIgnoreCase) == 0)
                parameters = RegressionArgumentHandler.BuildParameters(args);

            if (string.Compare(args.ModelType, "MultiClassification", StringComparison.OrdinalIgnoreCase) == 0)
                parameters = MultiClassificationArgumentHandler.BuildParameters(args);

            if (string.Compare(args.ModelType, "BinaryClassification", StringComparison.OrdinalIgnoreCase) == 0)
                parameters = BinaryClassificationArgumentHandler.BuildParameters(args);

            if (parameters == null)
                throw new Exception("No ML builder is supported for: " + args.ModelType);

            ValidateParameters(parameters);
            return parameters;
        }

        /// <summary>
        /// Throws on the first missing value in the order below, so a caller sees one problem per
        /// call. Separator is only checked for null, so an empty separator passes, while the string
        /// fields must hold non-whitespace text.
        /// </summary>
        private static void ValidateParameters(IBuilderParameters parameters)
        {
            if (parameters.Separator == null)
                throw new Exception("Separator is required.");

            if (String.IsNullOrWhiteSpace(parameters.SessionId))
                throw new Exception("SessionId is required.");

            if (String.IsNullOrWhiteSpace(parameters.Input))
                throw new Exception("Input is required.");

            if (String.IsNullOrWhiteSpace(parameters.Output))
                throw new Exception("Output is required.");

            if (String.IsNullOrWhiteSpace(parameters.Label))
                throw new Exception("Label is required.");

            if (parameters.Features == null || !parameters.Features.Any())
                throw new Exception("Features are required.");

            if (parameters.Kinds == null || !parameters.Kinds.Any())
                throw new Exception("Kinds are required.");

            // Only zero is rejected, so any nonzero time passes.
            if (parameters.Time == 0)
                throw new Exception("Time are required.");
        }
    }
}
