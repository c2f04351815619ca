/*
 * Holds the string settings for one model build as a serializable set of properties with no
 * defaults or checks. Algorithms is the only setting that can hold several values.
 */
using System;

namespace MelroVan.ML.Contracts {
    [Serializable]
    public class BuilderArguments {
        public string ModelType { get; set; }
        public string SessionId {
            get;
            set;
        }
        public string Features {
            get;
            set;
        }
        public string Label {
            get;
            set;
        }
        public string Separator {
            get;
            set;
        }
        public string Input {
            get;
            set;
        }
        public string Output {
            get;
            set;
        }

        public string Time { get; set; }
        public string Optimization { get; set; }
        public string[] Algorithms { get; set; }
    }
}
