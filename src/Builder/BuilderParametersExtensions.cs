/*
 * Turns builder parameters into ML.NET text-loader options. A header row is expected and '.' is
 * the decimal mark. Quoting, sparse rows and whitespace trimming are off, and every character of
 * the separator string counts as a separator.
 */
using System.Collections.Generic;
using Microsoft.ML.Data;

namespace MelroVan.ML.Builder
{
    internal static class BuilderParametersExtensions
    {
        public static TextLoader.Options CreateLoadOptions(this IBuilderParameters parameters)
        {
            TextLoader.Options loadOptions = new TextLoader.Options
                                             {
                                                 AllowQuoting = false,
                                                 AllowSparse = false,
                                                 DecimalMarker = '.',
                                                 HasHeader = true,
                                                 TrimWhitespace = false,
                                                 Separators = parameters.Separator.ToCharArray()
                                             };

            List<TextLoader.Column> datasetColumns = new List<TextLoader.Column>();

            // Features and Kinds are read in step by index, so Kinds must be at least as long as
            // Features. Column i is read from file position i, so for "age:Single,city:String" the
            // file's first two columns must be age and city.
            for (int index = 0; index < parameters.Features.Length; index++)
            {
                datasetColumns.Add(new TextLoader.Column(parameters.Features[index], parameters.Kinds[index], index));
            }

            loadOptions.Columns = datasetColumns.ToArray();

            return loadOptions;
        }
    }
}
