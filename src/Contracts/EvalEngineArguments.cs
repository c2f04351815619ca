/*
 * Identifies a concept and model pair either by file paths or by in-memory bytes, and derives a
 * SHA-1 based text key from whichever form is set.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MelroVan.ML.Contracts
{
    [Serializable]
    public class EvalEngineArguments
    {
        public EvalEngineArguments()
        {
        }

        public string ConceptPath { get; set; }
        public string ModelPath { get; set; }
        public byte[] Concept { get; set; }
        public byte[] Model { get; set; }

        /// <summary>
        /// Path mode applies only when both byte arrays are null; setting either one switches Key
        /// to hashing bytes.
        /// </summary>
        public bool ByPath => Concept == null && Model == null;

        /// <summary>
        /// Path mode hashes the joined text "ModelPath!ConceptPath" once; byte mode hashes each
        /// array and joins the two digests with "!".
        /// </summary>
        public string Key => ByPath ? Sha1($"{ModelPath}!{ConceptPath}") : $"{Sha1(Concept)}!{Sha1(Model)}";

        string Sha1(string content)
        {
            return Sha1(Encoding.Default.GetBytes(content));
        }
        string Sha1(byte[] content)
        {
            using (SHA1Managed smSha1 = new SHA1Managed())
            {
                byte[] sha1Bits = smSha1.ComputeHash(content);
                // Each digest byte becomes two lowercase hex digits, so one SHA-1 hash gives 40
                // characters.
                return string.Concat(sha1Bits.Select(b => b.ToString("x2")).ToArray());
            }
        }

    }
}
