using MelroVan.ML.Common.Extensions;
using MelroVan.ML.Contracts;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelroVan.ML.Core.Engines
{
    /// <summary>
    /// Extension entry point that evaluates one JSON record against a model chosen by
    /// EvalEngineArguments; arg.ByPath decides whether model and concept come from files or from
    /// bytes.
    /// </summary>
    public static class EvalEngineArgumentsExtensions
    {

        /// <summary>
        /// Make a model predictions.
        /// </summary>
        /// <param name="input">
        /// Input in a json format.
        /// </param>
        /// <returns>
        /// Features and their values.
        /// </returns>
        public static IDictionary<String, Object> Eval(this EvalEngineArguments arg, String input)
        {


            // Input and output types must be resolved first, because both the JSON conversion and
            // the prediction need them.
            var types = PredictionEngine.GetTypes
                (
                    key: arg.Key,
                    concept:
                        arg.ByPath
                            ? arg.ConceptPath.ReadFromFile()
                            : ModelEngine.ReadConcept(ModelEngine.ConceptEncoding(), concept: arg.Concept)
                );

            var input_type = types.Item1;
            var output_type = types.Item2;

            // The JSON record becomes an instance of the resolved input type.
            var input_instance = input.JsonToObject(input_type);

            // The same arg.Key is passed here as to GetTypes.
            return PredictionEngine.Predict
                (
                    key: arg.Key,
                    modelBytes: arg.ByPath ? File.ReadAllBytes(arg.ModelPath) : arg.Model,
                    inputType: input_type,
                    outputType: output_type,
                    input: input_instance
                );
        }
    }
}
