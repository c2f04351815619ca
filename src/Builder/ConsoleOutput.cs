/*
 * Implements IOutput by writing each message as one line to standard output.
 */
using System;

namespace MelroVan.ML.Builder
{
    internal class ConsoleOutput : IOutput
    {
        public void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}
