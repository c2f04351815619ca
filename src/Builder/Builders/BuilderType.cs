/*
 * Names the two kinds of model builder: Regression and BinClass.
 */
namespace MelroVan.ML.Builder.Builders
{
    public enum BuilderType
    {
        Regression,
        BinClass
    }
}
