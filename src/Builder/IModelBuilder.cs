/*
 * Declares model builders that expose an MLContext, an IOutput sink and a Run that reports through
 * IProgress.
 */
using System;
using Microsoft.ML;

namespace MelroVan.ML.Builder
{
    public interface IModelBuilder
    {
        IOutput Output { get; }
        MLContext Context { get; }
        void Run(IProgress<object> callback);
    }


    /// <summary>
    /// The out modifier makes TParameters covariant, so upcasting works.
    /// </summary>
    public interface IModelBuilder<out TParameters> : IModelBuilder where TParameters : IBuilderParameters
    {
        TParameters Parameters { get; }
    }
}
