/*
 * Declares settable builder parameters: separator, feature and label names, ML.NET column
 * DataKinds, input, output, session and time.
 */
using Microsoft.ML.Data;

namespace MelroVan.ML.Builder
{
    public interface IBuilderParameters
    {
        string Separator { get; set; }
        string[] Features { get; set; }
        DataKind[] Kinds { get; set; }
        string SessionId { get; set; }
        string Label { get; set; }
        string Input { get; set; }
        string Output { get; set; }
        uint Time { get; set; }
    }
}
