using MelroVan.ML.Contracts;
using System;
using System.Collections.Generic;

namespace MelroVan.ML.Core.Engines
{
    /// <summary>
    /// Extension entry point that evaluates one JSON record against a model chosen by
    /// EvalEngineArguments; arg.ByPath decides whether model and concept come from files or from
    /// text.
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
                    modelKeyId: arg.Key,
                    conceptName:
                        arg.ByPath
                            ? arg.ConceptPath.ReadFromFile()
                            : ModelEngine.ModelBoxesName(ModelEngine.ModelBoxesBase(), concept: arg.Concept)
                );

            var input_type = types.Item1;
            var output_type = types.Item2;

            // The JSON record becomes an instance of the resolved input type.
            var input_instance = input.JsonToObject(input_type);

            // The same arg.Key is passed here as to GetTypes.
            var prediction = PredictionEngine.Predict
                (
                    modelKeyId: arg.Key,
                    modelStringRepresentation: arg.ByPath ? arg.ModelPath.ReadFromFile() : arg.Model,
                    input_type: input_type,
                    output_type: output_type,
                    input: input_instance
                );

            return prediction;
        }
    }
}
