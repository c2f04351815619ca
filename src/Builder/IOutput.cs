/*
 * Declares a line-based message sink and report event kinds with fixed values.
 */
using Microsoft.ML;

namespace MelroVan.ML.Builder
{
    public interface IOutput
    {
        void WriteLine(string message);
    }

   

    public enum ReportEvents
    {
        TrainingDataLoaded =0,
        TrainingInProgress =1,
        TrainingCompleted =2,
        ModelStored =3
    }
}
