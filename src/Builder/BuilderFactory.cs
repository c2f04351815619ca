/*
 * Chooses a model builder from the runtime type of the parameters object, testing regression, then
 * multiclass, then binary classification, and throws NotSupportedException for any other type.
 */
using System;
using MelroVan.ML.Builder.Classifications.Binary;
using MelroVan.ML.Builder.Regression;

namespace MelroVan.ML.Builder
{
    public static class BuilderFactory
    {
        public static IModelBuilder Create(IBuilderParameters parameters)
        {
            // The first matching type test wins, so an object that matches more than one of these
            // types goes to the earlier builder.
            if (parameters is RegressionBuildParameter regression)
            {
                return new RegressionBuilder(regression);
            }

            if (parameters is MultiClassificationBuildParameter multiClassification)
            {
                return new MultiClassificationBuilder(multiClassification);
            }

            if (parameters is BinaryClassificationBuildParameter binaryClassification)
            {
                return new BinaryClassificationBuilder(binaryClassification);
            }

            throw new NotSupportedException("Only regression, multiclass and binary classification are supported");
        }
    }
}
