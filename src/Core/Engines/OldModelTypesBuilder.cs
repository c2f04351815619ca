/*
 * Compiles input and output record types from the InputFact and OutputFact elements of a concept
 * XML, under the fixed namespace Regression.Models and a fixed module name. Input properties take
 * their name and type straight from the XML and get a lowercased column name plus a LoadColumn
 * index by position. Every output property gets the column name "Score" and no index. Both
 * FactInfo objects go into one ModuleInfo before Compile, and the types are then fetched by full
 * name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MelroVan.ML.Engine.DynamicTypes;

namespace MelroVan.ML.Core.Engines
{
    public class OldModelTypesBuilder
    {
        public OldModelTypesBuilder(string name, string conceptContent)
        {
            var conceptDocument = XDocument.Parse(conceptContent);
            var factElements = conceptDocument.Elements().Elements("Fact");
            var inputFactElement = factElements.FirstOrDefault(x => x.Attribute("name").Value == "InputFact");
            var moduleName = "car_fair_pricing";
            if (inputFactElement == null)
                throw new Exception("InputFact not found");
            var mi = new ModuleInfo(moduleName, "0.0.0.0");
            var mName = "Regression.Models";
            var factInfo = new FactInfo("InputFact", mName);
            // Properties are added in XML order, which fixes their LoadColumn indexes.
            foreach (var fact in inputFactElement.Elements("Property"))
            {
                var type = GetType(fact.Attribute("type").Value);
                // No column name is passed, so AddProperty uses the lowercased name: a first
                // property "Price" reads column "price" at LoadColumn index 0.
                AddProperty(factInfo, fact.Attribute("name").Value, type);
            }

            mi.AddType(factInfo);

            var outputFactElement = factElements.FirstOrDefault(x => x.Attribute("name").Value == "OutputFact");
            if (outputFactElement == null)
                throw new Exception("OutputFact not found");
            // factInfo is reused only after the input FactInfo has been handed to mi.AddType.
            factInfo = new FactInfo("OutputFact", mName);
            foreach (var fact in outputFactElement.Elements("Property"))
            {
                var type = GetType(fact.Attribute("type").Value);
                // Every output property maps to the column named "Score", so all of them read that
                // same column.
                AddProperty(factInfo, fact.Attribute("name").Value, type, "Score", addLoadColumnIndex: false);
            }

            mi.AddType(factInfo);

            var assembly = mi.Compile();
            InputType = assembly.GetType($"{mName}.InputFact");
            OutputType = assembly.GetType($"{mName}.OutputFact");
        }

        /// <summary>
        /// The input is lowercased, then tried against PropertyType member names
        /// case-insensitively, and only then against the switch's aliases. "decimal" therefore
        /// becomes Single unless PropertyType has a member of that name.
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
            // With addLoadColumnIndex false, -1 is passed and GetProperty adds only the ColumnName
            // attribute.
            var property = GetProperty(name, type, columnName ?? name.ToLower(), addLoadColumnIndex ? info.Properties.Count : -1);

            info.Properties.Add(property);

            return property;
        }

        private static Property GetProperty(string name, PropertyType type, string columnName, int loadColumnIndex = -1)
        {
            var property = new Property(name, type);

            property.AddCustomAttribute(typeof(Microsoft.ML.Data.ColumnNameAttribute).GetConstructor(new[] {typeof(string)}),
                new object[] {columnName});
            if (loadColumnIndex >= 0)
                property.AddCustomAttribute(typeof(Microsoft.ML.Data.LoadColumnAttribute).GetConstructor(new[] {typeof(int)}),
                    new object[] {loadColumnIndex});
            return property;
        }
    }
}
