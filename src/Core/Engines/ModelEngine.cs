using System.IO;
using System.Text;

namespace MelroVan.ML.Core.Engines
{
    public static class ModelEngine
    {
        /// <summary>
        /// The encoding a concept is read in, the same as a concept file's.
        /// </summary>
        public static Encoding ConceptEncoding()
        {
            return Encoding.UTF8;
        }

        /// <summary>
        /// The concept text of the bytes, read as a concept file is, so a byte order mark is
        /// dropped.
        /// </summary>
        public static string ReadConcept(Encoding encoding, byte[] concept)
        {
            using (StreamReader reader = new StreamReader(new MemoryStream(concept), encoding))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
