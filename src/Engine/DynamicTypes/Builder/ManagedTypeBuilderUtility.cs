/*
 * Wraps Reflection.Emit to define in-memory assemblies, public classes, properties with backing
 * fields, and a constructor that fills list fields. The GetModuleBuilder overloads all end in the
 * four-argument form, which makes a new assembly and one module on each call. GetTypeBuilder
 * defines a class and either a default constructor or an empty parameterless one whose body
 * BuildCustomConstructor must emit before the type is created. CreateProperty returns the backing
 * field it defines so that constructor IL can store lists in it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace MelroVan.ML.Engine.DynamicTypes.Builder {

    internal static class ManagedTypeBuilderUtility {

        /// <summary>
        /// Checks every argument for null before any builder is made, then defines the type in a
        /// fresh module with a default constructor.
        /// </summary>
        static TypeBuilder GetTypeBuilder(string typeName, string assemblyName, Version assemblyVersion) {

            if (typeName == null)
                throw new ArgumentNullException("typeName");

            if (assemblyName == null)
                throw new ArgumentNullException("assemblyName");

            if (assemblyVersion == null)
                throw new ArgumentNullException("assemblyVersion");

            var mb = GetModuleBuilder(assemblyName, assemblyVersion);

            return GetTypeBuilder(typeName, mb);
        }

        internal static TypeBuilder GetTypeBuilder(string typeName, ModuleBuilder moduleBuilder) {
            return GetTypeBuilder(typeName, moduleBuilder, true, out _);
        }

        internal static TypeBuilder GetTypeBuilder(string typeName, ModuleBuilder moduleBuilder, bool defaultConstructor, out ConstructorBuilder constructor) {
            // A null parent makes the class derive from Object; BeforeFieldInit lets the runtime
            // run any type initializer lazily.
            TypeBuilder tb = moduleBuilder.DefineType(typeName, TypeAttributes.Public | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit, null);
            // When defaultConstructor is false the constructor has no body yet, so
            // BuildCustomConstructor must be called on it before CreateType.
            constructor = defaultConstructor
                ? tb.DefineDefaultConstructor(MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName | MethodAttributes.Family | MethodAttributes.FamANDAssem)
                : tb.DefineConstructor(MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName | MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.HideBySig, CallingConventions.Standard, Type.EmptyTypes);

            return tb;
        }

        public static ModuleBuilder GetModuleBuilder(string assemblyName, Version assemblyVersion) {
            return GetModuleBuilder(assemblyName, null, assemblyVersion);
        }

        public static ModuleBuilder GetModuleBuilder(string assemblyName, string baseFolderToSave, Version assemblyVersion) {
            return GetModuleBuilder(assemblyName, assemblyVersion, baseFolderToSave, out _);
        }

        public static ModuleBuilder GetModuleBuilder(string assemblyName, Version assemblyVersion, out AssemblyBuilder assemblyBuilder) {
            return GetModuleBuilder(assemblyName, assemblyVersion, null, out assemblyBuilder);
        }

        public static ModuleBuilder GetModuleBuilder(string assemblyName, Version assemblyVersion, string baseFolderToSave, out AssemblyBuilder assemblyBuilder) {
            AssemblyName assemblyToBuild = new AssemblyName(assemblyName);
            assemblyToBuild.Version = assemblyVersion;

            // Run access keeps the assembly in memory only; it cannot be saved to disk.
            assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(assemblyToBuild, AssemblyBuilderAccess.Run);
            return assemblyBuilder.DefineDynamicModule(assemblyToBuild.Name);
        }

        /// <summary>
        /// Emits, for each list field, IL that creates an empty List of the element type and stores
        /// it in the field, then calls Object's constructor and returns.
        /// </summary>
        public static void BuildCustomConstructor(
            ConstructorBuilder constructor,
            IEnumerable<ListInfo> list) {

            var il = constructor.GetILGenerator();

            foreach (var item in list) {

                var fb = item.Field;
                var elementType = item.ListElementType;

                var listType = typeof(List<>).MakeGenericType(elementType);
                // List<T> always has a public parameterless constructor, so ctor is found for any
                // element type.
                var ctor = listType.GetConstructor(Type.EmptyTypes);

                il.Emit(OpCodes.Ldarg_0); // Stack = [this]
                il.Emit(OpCodes.Newobj, ctor); // Stack = [this, List]
                il.Emit(OpCodes.Stfld, fb); // Stack = []
            }

            // Calling the Object constructor after the field stores is valid IL, since a
            // constructor may set its own fields before the base call.
            il.Emit(OpCodes.Ldarg_0); // Load "this" onto eval stack (EvaluationStack = [this])
            il.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// The nullable flag wraps value types only, for example Int32 becomes
        /// Nullable&lt;Int32&gt; and String stays as is.
        /// </summary>
        public static FieldBuilder CreateProperty(
            TypeBuilder tb,
            string propertyName,
            Type propertyType,
            bool nullable = false,
            AttributeInfo[] customAttributes = null) {

            if (propertyType.IsValueType & nullable) {
                propertyType = typeof(Nullable<>).MakeGenericType(propertyType);
            }

            // The backing field is the property name with an underscore prefix, so a property Age
            // is stored in _Age.
            FieldBuilder fieldBuilder = tb.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);

            var propertyBuilder = tb.DefineProperty(propertyName, PropertyAttributes.HasDefault, propertyType, null);

            // Each attribute is applied to the property, not the field, using the stored
            // constructor and its positional arguments.
            if (customAttributes != null) {
                foreach (var attr in customAttributes)
                    propertyBuilder.SetCustomAttribute(
                        new CustomAttributeBuilder(
                            attr.Constructor,
                            attr.Args
                        )
                    );
            }

            // Generate a public property getter method.
            MethodBuilder getPropMthdBldr = tb.DefineMethod(
                $"get_{propertyName}",
                MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig | MethodAttributes.Family | MethodAttributes.FamANDAssem,
                propertyType,
                Type.EmptyTypes);

            ILGenerator getIl = getPropMthdBldr.GetILGenerator();

            getIl.Emit(OpCodes.Ldarg_0);
            getIl.Emit(OpCodes.Ldfld, fieldBuilder);
            getIl.Emit(OpCodes.Ret);

            // Generate a public property setter method.
            MethodBuilder setPropMthdBldr = tb.DefineMethod(
                $"set_{propertyName}",
                MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig | MethodAttributes.Family | MethodAttributes.FamANDAssem,
                null,
                new [] { propertyType });

            ILGenerator setIl = setPropMthdBldr.GetILGenerator();
            Label modifyProperty = setIl.DefineLabel();
            Label exitSet = setIl.DefineLabel();

            // The setter loads this and the value argument, stores the value into the field and
            // returns.
            setIl.MarkLabel(modifyProperty);
            setIl.Emit(OpCodes.Ldarg_0);
            setIl.Emit(OpCodes.Ldarg_1);
            setIl.Emit(OpCodes.Stfld, fieldBuilder);

            setIl.Emit(OpCodes.Nop);

            setIl.MarkLabel(exitSet);
            setIl.Emit(OpCodes.Ret);

            // Binding both accessors makes reflection see an ordinary read/write property.
            propertyBuilder.SetGetMethod(getPropMthdBldr);
            propertyBuilder.SetSetMethod(setPropMthdBldr);

            return fieldBuilder;
        }

        /// <summary>
        /// Pairs an attribute constructor with the positional values later given to
        /// CustomAttributeBuilder; unlike the namespace-level AttributeInfo, it accepts a null
        /// constructor.
        /// </summary>
        public class AttributeInfo {
            public AttributeInfo(ConstructorInfo ci, object[] args) {
                Constructor = ci;
                Args = args;
            }
            public ConstructorInfo Constructor { get; }
            public object[] Args { get; }
        }

        /// <summary>
        /// Links a list backing field to its element type so that BuildCustomConstructor can create
        /// List&lt;ListElementType&gt; for it.
        /// </summary>
        public class ListInfo {
            public FieldBuilder Field {
                get;
                set;
            }
            public Type ListElementType {
                get;
                set;
            }
        }

    }
}
