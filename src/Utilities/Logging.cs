/*
 * Prints messages to the console and appends them to tempout.txt, keeping only those at or below a
 * static threshold that defaults to 2.
 */
using System;
using System.IO;

namespace FFXIVHook.Utilities
{
    internal class Logging {

        static Logging() {
            Level = 2;
        }

        public static int Level { get; set; }

        public static void Log(string message, int level = 2) {
            if (level > Level) return;
            Console.WriteLine(message);
            using (var sw = new StreamWriter("tempout.txt", true)) {
                sw.WriteLine(message);
            }
        }
    }
}
