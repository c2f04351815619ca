/*
 * Tests of runtime type generation: ModuleInfo compiling FactInfo descriptions into CLR types, and
 * the two concept builders turning concept XML into input and output types. Argument reads an
 * attribute's first constructor argument from a property's attribute data. It gives null when the
 * attribute is absent, so the tests can check ColumnName and LoadColumn without constructing
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelroVan.ML.Core.Engines;
using MelroVan.ML.Engine.DynamicTypes;
using Microsoft.ML.Data;
using Xunit;

namespace MelroVan.ML.Tests
{
    public class DynamicTypesTests
    {
        private static object Argument<TAttribute>(PropertyInfo property)
        {
            // SingleOrDefault makes a property carrying the attribute twice fail the test rather
            // than pick one.
            return property.GetCustomAttributesData().SingleOrDefault(a => a.AttributeType == typeof(TAttribute))?.ConstructorArguments[0].Value;
        }

        [Fact]
        public void ModuleCompilesPublicTypesWithTheirProperties()
        {
            var fact = new FactInfo("Car", "Garage");
            fact.Properties.Add(new Property("Tags", PropertyType.String) { IsCollection = true });
            fact.Properties.Add(new Property("Doors", PropertyType.Integer) { Nullable = true });
            fact.Properties.Add(new Property("Scores", PropertyType.Single) { IsArray = true });
            var name = new Property("Name", PropertyType.String);
            name.AddCustomAttribute(typeof(ColumnNameAttribute).GetConstructor(new[] { typeof(string) }), new object[] { "name" });
            fact.Properties.Add(name);
            var module = new ModuleInfo("Cars");
            module.AddType(fact);

            Type car = module.Compile().GetType("Garage.Car");
            dynamic instance = Activator.CreateInstance(car);

            // A collection property starts as an empty List<string>, not null.
            Assert.Empty((List<string>)instance.Tags);
            // Nullable on an Integer property yields int?, and IsArray on Single yields float[].
            Assert.Equal(typeof(int?), car.GetProperty("Doors").PropertyType);
            Assert.Equal(typeof(float[]), car.GetProperty("Scores").PropertyType);
            Assert.Equal("name", Argument<ColumnNameAttribute>(car.GetProperty("Name")));
            instance.Doors = 5;
            Assert.Equal(5, (int?)instance.Doors);
            // Adding a second type with the same name and namespace to the module throws
            // DynamicTypeException.
            Assert.Throws<DynamicTypeException>(() => module.AddType(new FactInfo("Car", "Garage")));
        }

        [Fact]
        public void ConceptTypesLoadInputColumnsByPosition()
        {
            var current = new ModelTypesBuilder("current", TestData.Concept);
            var old = new OldModelTypesBuilder("old", TestData.Concept);

            // Both builders read the same concept, and the loop checks what they have in common.
            foreach (var (input, output) in new[] { (current.InputType, current.OutputType), (old.InputType, old.OutputType) })
            {
                Assert.Equal(typeof(float), input.GetProperty("year").PropertyType);
                Assert.Equal(typeof(bool), input.GetProperty("expensive").PropertyType);
                // fuel is the third property of the input fact, so its zero-based load column is
                // 2, matching its place in the CSV.
                Assert.Equal(2, Argument<LoadColumnAttribute>(input.GetProperty("fuel")));
                Assert.Null(Argument<LoadColumnAttribute>(output.GetProperty("PredictedLabel")));
            }
            // The builders differ here: the current one exposes Score as float[], while the old
            // one binds PredictedLabel to the Score column through ColumnName.
            Assert.Equal(typeof(float[]), current.OutputType.GetProperty("Score").PropertyType);
            Assert.Equal("Score", Argument<ColumnNameAttribute>(old.OutputType.GetProperty("PredictedLabel")));
        }

        [Fact]
        public void ConceptWithoutOutputFactOrWithAnUnknownTypeIsRejected()
        {
            string noOutput = "<Concept><Fact name=\"InputFact\"><Property name=\"a\" type=\"float\" /></Fact></Concept>";
            Assert.Equal("OutputFact not found", Assert.Throws<Exception>(() => new ModelTypesBuilder("a", noOutput)).Message);

            string unknown = "<Concept><Fact name=\"InputFact\"><Property name=\"a\" type=\"Money\" /></Fact></Concept>";
            // The expected message shows the unknown type name in lower case although the XML says
            // "Money".
            Assert.Equal("Not a valid type: money", Assert.Throws<Exception>(() => new OldModelTypesBuilder("b", unknown)).Message);
        }
    }
}
