/*
 * Carries only a message; ModuleInfo throws it when a type's full name repeats.
 */
using System;

namespace MelroVan.ML.Engine.DynamicTypes {
    public class DynamicTypeException : Exception {
        public DynamicTypeException(string message) :
            base(message) {
        }
    }
}
