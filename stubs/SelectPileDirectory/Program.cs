// Stand-in for SelectPileDirectory.exe, the dialog the programs start when they finish: it prints the
// status word it is given.
using System;

namespace SelectPileDirectory
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("SelectPileDirectory: " + string.Join(" ", args));
        }
    }
}
