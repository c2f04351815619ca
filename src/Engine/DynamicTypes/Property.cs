/*
 * Describes one property of a generated type: its name, a type name resolved at build time, flags
 * for nullable, collection and array forms, and the custom attributes to attach. Property stores
 * ManagedTypeBuilderUtility.AttributeInfo, not the AttributeInfo defined here.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using MelroVan.ML.Engine.DynamicTypes.Builder;

namespace MelroVan.ML.Engine.DynamicTypes {
    public class AttributeInfo {
        public AttributeInfo(ConstructorInfo constructor, object[] args) {
            Constructor = constructor ?? throw new ArgumentNullException("constructor");
            Args = args;
        }
        public ConstructorInfo Constructor { get; }
        public object[] Args { get; }
    }

    public class Property {

        private readonly List<ManagedTypeBuilderUtility.AttributeInfo> _attrs =
            new List<ManagedTypeBuilderUtility.AttributeInfo>();

        public Property(string name, PropertyType type = PropertyType.Object) {

            Name = name ?? throw new ArgumentNullException("name");
            // The type name is "System." plus the enum name with Integer mapped to Int32, so the
            // default gives "System.Object".
            Type = "System." + (type == PropertyType.Integer ? "Int32" : type.ToString());
        }

        public string Name { get; private set; }
        public string Type { get; set; }
        public bool Nullable { get; set; }
        public bool IsCollection { get; set; }

        public void AddCustomAttribute(ConstructorInfo constructor, object[] args) {
            _attrs.Add(new ManagedTypeBuilderUtility.AttributeInfo(constructor, args));
        }

        public bool IsArray { get; set; }

        internal IEnumerable<ManagedTypeBuilderUtility.AttributeInfo> CustomAttributes {
            get {
                return _attrs;
            }
        }

        internal Type ResolveType() {
            // With throwOnError set, a name that doesn't resolve throws. IsArray wraps the type
            // after that, so a collection of Int32 with IsArray becomes List<Int32[]>.
            var type = System.Type.GetType(Type, true);
            if (IsArray) return type.MakeArrayType();
            else return type;
        }
    }
}
