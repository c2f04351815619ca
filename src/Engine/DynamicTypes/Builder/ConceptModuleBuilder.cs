/*
 * Turns a ModuleInfo description into an in-memory dynamic assembly, emitting one public class per
 * FactInfo. CompileModule creates the module, builds each fact through BuildNativeType and
 * finalizes it with CreateType. BuildNativeType resolves each property's type, adds the property
 * through ManagedTypeBuilderUtility, and, for facts with collection properties, emits a
 * constructor that creates their lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace MelroVan.ML.Engine.DynamicTypes.Builder {

    internal static class ConceptModuleBuilder {

        public static Assembly CompileModule(this ModuleInfo concept) {

            var mod = ManagedTypeBuilderUtility.GetModuleBuilder(concept.Name, new Version(concept.Version), out var assemblyBuilder);

            foreach (var item in concept) {
                var tb = BuildNativeType(item, mod);
                tb.CreateType();
            }

            return assemblyBuilder;
        }

        static TypeBuilder BuildNativeType(FactInfo fact, ModuleBuilder mod) {

            // A fact with no collection property gets a ready default constructor; otherwise the
            // constructor is left without IL until BuildCustomConstructor fills it below.
            var tb = ManagedTypeBuilderUtility.GetTypeBuilder(
                fact.FullName,
                mod,
                !fact.Properties.Any(x => x.IsCollection),
                out var ctor);
            var fields = new List<Tuple<FieldBuilder, Property>>();
            foreach (var p in fact.Properties) {

                var ptype = p.IsCollection
                    ? typeof(List<>).MakeGenericType(p.ResolveType())
                    : p.ResolveType();

                // Only non-collection value types are wrapped, so a nullable Int32 becomes
                // Nullable<Int32> while a nullable String stays String.
                if (p.Nullable && !p.IsCollection) {
                    if (ptype.IsValueType)
                        ptype = typeof(Nullable<>).MakeGenericType(ptype);
                }

                var fb = ManagedTypeBuilderUtility.CreateProperty(tb,
                    p.Name,
                    ptype,
                    customAttributes: p.CustomAttributes.Any() ? p.CustomAttributes.ToArray() : null);

                fields.Add(new Tuple<FieldBuilder, Property>(fb, p));
            }

            var lists = fields.Where(x => x.Item2.IsCollection)
                .Select(x => new ManagedTypeBuilderUtility.ListInfo() {
                    ListElementType = x.Item2.ResolveType(),
                    Field = x.Item1
                })
                .ToArray();

            if (fact.Properties.Any(x => x.IsCollection)) {
                //has list
                ManagedTypeBuilderUtility.BuildCustomConstructor(ctor, lists);
            }

            return tb;
        }

    }
}
