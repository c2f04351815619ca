/*
 * Loads serialized ML.NET models into prediction engines and runs predictions with input and
 * output types that exist only at runtime. GetTypes builds and caches one input/output type pair
 * per key. Predict caches one engine per key, runs it under a lock and returns the output object's
 * public properties as a dictionary. The dictionary also carries the slot names of the model's
 * "Score" column under "Classes". Both caches live for the process and are never cleared.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MelroVan.ML.Common.Extensions;
using Microsoft.ML;
using Microsoft.ML.Data;

namespace MelroVan.ML.Core.Engines
{
    public static class PredictionEngine
    {
        /// <summary>
        /// Wrapping each value in Lazy means a racing GetOrAdd may build extra Lazy objects, but
        /// only the stored one is ever evaluated, so each key's factory runs once.
        /// </summary>
        private static ConcurrentDictionary<string, Lazy<Tuple<Type, Type>>> InOutTypes = new ConcurrentDictionary<string, Lazy<Tuple<Type, Type>>>();
        private static ConcurrentDictionary<string, Lazy<PredictionEngineInstance>> Engines = new ConcurrentDictionary<string, Lazy<PredictionEngineInstance>>();

        public static Tuple<Type, Type> GetTypes(string key, string concept)
        {
            Lazy<Tuple<Type, Type>> inOut = InOutTypes.GetOrAdd(key, k => new Lazy<Tuple<Type, Type>>(() =>
            {
                // The tick count gives each generated type set a distinct namespace.
                var name = $"MelroVan.ML.DynamicModules.e{DateTime.Now.Ticks}";

                var build = new ModelTypesBuilder(name, concept);

                return Tuple.Create(build.InputType, build.OutputType);
            }));

            return inOut.Value;
        }

        public static IDictionary<string, object> Predict(string key, byte[] modelBytes, Type inputType, Type outputType, dynamic input)
        {
            // The model bytes and types are used only the first time a key is seen; later calls
            // with that key reuse the cached engine whatever arguments they pass.
            Lazy<PredictionEngineInstance> instance = Engines.GetOrAdd(key, k => new Lazy<PredictionEngineInstance>(() => CreatePredictionEngine(modelBytes, inputType, outputType)));

            PredictionEngineInstance engine = instance.Value;

            // The engine is not thread-safe, so calls sharing it predict one at a time.
            dynamic result;
            lock (engine)
            {
                result = engine.Engine.Predict(input);
            }

            var values = new Dictionary<string, object>();

            // Reflection is used because the output type is generated at runtime.
            foreach (var property in result.GetType().GetProperties())
            {
                values.Add(property.Name, property.GetValue(result));
            }

            values.Add("Classes", engine.Slots);

            return values;
        }

        private static string[] GetSlotNames(DataViewSchema schema, string name)
        {
            // Any failure, including a missing column or a column without slot-name annotations,
            // yields null instead of an exception.
            try
            {
                var column = schema.GetColumnOrNull(name);

                dynamic slots = GetSlotsVBufferChar(column);

                var slotNames = new string[slots.Length];

                var i = 0;

                foreach (var slot in slots.DenseValues())
                {
                    slotNames[i++] = slot.ToString();
                }

                return slotNames;
            }
            catch
            {
                return null;
            }
        }

        private static dynamic GetSlotsVBufferChar(DataViewSchema.Column? column)
        {
            // The extension method is called through reflection, and its out argument is read back
            // from parameters[1] after the call.
            var method = typeof(SchemaAnnotationsExtensions).GetMethod("GetSlotNames");
            object[] parameters = { column, null };
            method.Invoke(null, parameters);
            return parameters[1];
        }


        public static PredictionEngineInstance CreatePredictionEngine(byte[] modelBytes, Type input, Type output)
        {
            MLContext mlContext = new MLContext();

            ITransformer model;
            using (MemoryStream stream = new MemoryStream(modelBytes))
            {
                model = mlContext.Model.Load(stream, out DataViewSchema _);
            }

            // The generic method is found by reflection because the type arguments are only known
            // at runtime.
            MethodInfo crtEngine = mlContext.Model.GetType().GetMethod("CreatePredictionEngine", new Type[] { typeof(ITransformer), typeof(bool), typeof(SchemaDefinition), typeof(SchemaDefinition) });

            if (crtEngine == null) throw new Exception("Could not create prediction engine.");

            MethodInfo createMethod = crtEngine.MakeGenericMethod(new Type[] { input, output });

            // Passing true ignores missing columns, and the nulls leave both schema definitions
            // unset.
            dynamic engine = createMethod.Invoke(mlContext.Model, new object[] { model, true, null, null });

            return new PredictionEngineInstance(engine);
        }

        public class PredictionEngineInstance
        {
            public PredictionEngineInstance(object engine)
            {
                Engine = engine;
                OutputSchema = Engine.OutputSchema;
                // Slot names are read once here and shared by every prediction on this engine.
                Slots = GetSlotNames(OutputSchema, "Score");
            }

            public DataViewSchema OutputSchema { get; set; }
            public dynamic Engine { get; private set; }
            public string[] Slots { get; set; }
        }
    }
}
