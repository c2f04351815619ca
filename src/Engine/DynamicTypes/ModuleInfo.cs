/*
 * Collects the fact types of one dynamic module under a name and a version string, and compiles
 * them through ConceptModuleBuilder. Enumeration yields the facts in the order they were added,
 * which is the order in which they are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelroVan.ML.Engine.DynamicTypes.Builder;

namespace MelroVan.ML.Engine.DynamicTypes {
    public class ModuleInfo : IEnumerable<FactInfo> {

        private readonly List<FactInfo> _facts = new List<FactInfo>();

        public ModuleInfo(string name, string version = "0.0.0.0") {
            Name = name;
            Version = version;
        }

        public string Name { get; private set; }
        public string Version { get; set; }

        public void AddType(FactInfo type) {
            if (type == null)
                throw new ArgumentNullException("type");

            // The comparison is case-sensitive, so "App.Person" and "app.Person" both pass.
            if (_facts.Any(x => x.FullName == type.FullName))
                throw new DynamicTypeException($"Module type '{type.FullName}' already exists.");

            _facts.Add(type);
        }

        public Assembly Compile() {
            return ConceptModuleBuilder.CompileModule(this);
        }

        public IEnumerator<FactInfo> GetEnumerator() {
            return _facts.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return _facts.GetEnumerator();
        }
    }
}
