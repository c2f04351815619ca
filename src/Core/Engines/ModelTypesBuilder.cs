/*
 * Reads the InputFact and OutputFact definitions from the concept XML and describes each as a
 * FactInfo with one Property per Property element. Both are added to a single ModuleInfo, which is
 * compiled, and the two generated types are then looked up by full name. Input properties get a
 * ColumnName plus a LoadColumn index from their position, while output properties get only a
 * ColumnName. Both facts must be added before Compile, because the types are fetched from that one
 * compiled assembly.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MelroVan.ML.Engine.DynamicTypes;

namespace MelroVan.ML.Core.Engines
{
    /// <summary>
    /// Compiles input and output record types from an XML concept whose root holds Fact elements
    /// named InputFact and OutputFact, into the namespace MelroVan.ML.Engine.Models.
    /// </summary>
    public class ModelTypesBuilder
    {
        public ModelTypesBuilder(string moduleName, string conceptContent)
        {
            var conceptDocument = XDocument.Parse(conceptContent);
            // Elements() yields the root element, so only Fact elements directly under the root
            // are searched, and if several share a name the first wins.
            var factElements = conceptDocument.Elements().Elements("Fact");
            var inputFactElement = factElements.FirstOrDefault(x => x.Attribute("name").Value == "InputFact");
            if (inputFactElement == null)
                throw new Exception("InputFact not found");
            var mi = new ModuleInfo(moduleName, "0.0.0.0");
            AddInputFact(inputFactElement, mi);

            var outputFactElement = factElements.FirstOrDefault(x => x.Attribute("name").Value == "OutputFact");
            if (outputFactElement == null)
                throw new Exception("OutputFact not found");
            AddOutputFacts(outputFactElement, mi);

            // Assembly.GetType returns null for an unknown name, so these lookups depend on the
            // namespace passed to the FactInfo constructors.
            var assembly = mi.Compile();
            InputType = assembly.GetType("MelroVan.ML.Engine.Models.InputFact");
            OutputType = assembly.GetType("MelroVan.ML.Engine.Models.OutputFact");
        }

        /// <summary>
        /// An isArray attribute must be exactly "true" to mark the property as an array, so "True"
        /// or a missing attribute sets it to false.
        /// </summary>
        private void AddOutputFacts(XElement output, ModuleInfo mi)
        {
            var factInfo = new FactInfo("OutputFact", "MelroVan.ML.Engine.Models");
            foreach (var fact in output.Elements("Property"))
            {
                // The column name is the attr attribute when present, otherwise the property name
                // unchanged, so AddProperty's lowercase default is never reached from here.
                var attr = fact.Attribute("attr")?.Value ?? fact.Attribute("name").Value;
                var p = AddProperty(factInfo, fact.Attribute("name").Value, GetType(fact.Attribute("type").Value),
                    attr, false);
                p.IsArray = fact.Attribute("isArray")?.Value == "true";
            }

            mi.AddType(factInfo);
        }

        private void AddInputFact(XElement input, ModuleInfo mi)
        {
            var factInfo = new FactInfo("InputFact", "MelroVan.ML.Engine.Models");
            foreach (var fact in input.Elements("Property"))
            {
                var attr = fact.Attribute("attr")?.Value ?? fact.Attribute("name").Value;
                AddProperty(factInfo, fact.Attribute("name").Value, GetType(fact.Attribute("type").Value), attr);
            }

            mi.AddType(factInfo);
        }

        /// <summary>
        /// The input is lowercased, then matched case-insensitively against PropertyType member
        /// names. The switch handles only names matching no member, mapping "bool" and "boolean" to
        /// Boolean and "float", "double" and "decimal" to Single. Anything else throws.
        /// </summary>
        private PropertyType GetType(string typeName)
        {
            typeName = typeName.ToLower();
            if (Enum.TryParse(typeName, true, out PropertyType type))
                return type;

            switch (typeName)
            {
                case "string":
                {
                    return PropertyType.String;
                }
                case "bool":
                case "boolean":
                {
                    return PropertyType.Boolean;
                }
                case "float":
                case "double":
                case "decimal":
                {
                    return PropertyType.Single;
                }
            }

            throw new Exception("Not a valid type: " + typeName);
        }

        public Type OutputType { get; set; }
        public Type InputType { get; set; }


        private static Property AddProperty(FactInfo info, string name, PropertyType type, string columnName = null, bool addLoadColumnIndex = true)
        {
            // The LoadColumn index is the count of properties already added, so indexes follow XML
            // order: the first input property gets 0 and the third gets 2.
            var property = GetProperty(name, type, columnName ?? name.ToLower(), addLoadColumnIndex ? info.Properties.Count : -1);

            info.Properties.Add(property);

            return property;
        }

        private static Property GetProperty(string name, PropertyType type, string columnName, int loadColumnIndex = -1)
        {
            var property = new Property(name, type);

            property.AddCustomAttribute(typeof(Microsoft.ML.Data.ColumnNameAttribute).GetConstructor(new[] {typeof(string)}),
                new object[] {columnName});
            // A negative index means no LoadColumn attribute is added, which is how output
            // properties end up without one.
            if (loadColumnIndex >= 0)
                property.AddCustomAttribute(typeof(Microsoft.ML.Data.LoadColumnAttribute).GetConstructor(new[] {typeof(int)}),
                    new object[] {loadColumnIndex});
            return property;
        }
    }
}
