// Stand-in for Piles.exe, the tool's main program, which is not in this repository. CreateNewPile copies
// it as each pile's launcher; UpdatePiles compares its assembly version with theirs.
using System;

namespace Piles
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Piles.exe stand-in: the main program of the tool is not in this repository.");
        }
    }
}
