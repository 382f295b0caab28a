// Stand-in for the maker's utility library (CommonLibrary): the program's log. Every line goes to standard
// output and to whoever listens (the host window, tests).
using System;

namespace CommonLibrary.Logger
{
    public static class DSLog
    {
        private static readonly object sync = new object();

        public static event Action<string> LineWritten;

        public static void Write(string line)
        {
            lock (sync)
            {
                Console.WriteLine(line);
                LineWritten?.Invoke(line);
            }
        }
    }
}
