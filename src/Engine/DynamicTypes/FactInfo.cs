/*
 * Describes one class to generate: its name, an optional namespace and the properties it gets.
 */
using System;
using System.Collections.Generic;

namespace MelroVan.ML.Engine.DynamicTypes {
    public class FactInfo {

        public FactInfo(string name, string @namespace) {

            if (name == null)
                throw new ArgumentNullException("name");

            Properties = new List<Property>();
            Namespace = @namespace;
            Name = name;
        }

        public string Namespace { get; set; }
        public string Name { get; set; }
        public List<Property> Properties { get; private set; }

        public string FullName {
            get {
                // A blank namespace is dropped, so Name "Person" gives "App.Person" with Namespace
                // "App" and "Person" with null.
                return $"{(string.IsNullOrWhiteSpace(Namespace) ? "" : Namespace + ".")}{Name}";
            }
        }

    }
}
