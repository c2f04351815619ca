// Stand-in for the AutoML package, which NuGet does not serve here: MLContext.Auto() and the three
// experiments that the builders create from their settings.
namespace Microsoft.ML.AutoML
{
    public static class MLContextExtensions
    {
        public static AutoCatalog Auto(this MLContext context)
        {
            return new AutoCatalog(context);
        }
    }

    public class AutoCatalog
    {
        private readonly MLContext _context;

        internal AutoCatalog(MLContext context)
        {
            _context = context;
        }

        public RegressionExperiment Regression(RegressionExperimentSettings settings)
        {
            return new RegressionExperiment(_context, settings);
        }

        public BinaryClassificationExperiment BinaryClassification(BinaryExperimentSettings settings)
        {
            return new BinaryClassificationExperiment(_context, settings);
        }

        public MulticlassClassificationExperiment MulticlassClassification(MulticlassExperimentSettings settings)
        {
            return new MulticlassClassificationExperiment(_context, settings);
        }
    }
}
