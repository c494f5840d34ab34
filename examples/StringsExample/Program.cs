// Prints the label of each string id given on the command line, as the handlers look it up.
using System;
using HandlersStrings;

namespace StringsExample
{
    class Program
    {
        static void Main(string[] args)
        {
            CaslStrings strings = new CaslStrings();
            foreach (string sID in args)
                Console.WriteLine("{0}: {1}", sID, strings.GetString(sID));
        }
    }
}
