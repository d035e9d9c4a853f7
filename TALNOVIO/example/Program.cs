using System;
using TALNOVIO;

namespace LoaderExample
{
    /// <summary>
    /// Writes a TI-TXT firmware image to an MSP430 through its bootstrap loader.
    /// Usage: LoaderExample &lt;port&gt; &lt;TI-TXT file&gt;
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: LoaderExample <port> <TI-TXT file>");
                return 2;
            }

            Loader loader = new Loader();
            loader.OnLogEvent += delegate(MessageEventArgs e) { Console.WriteLine(e.Message); };
            int result = loader.Download(args[0], args[1]);
            Console.WriteLine("Result: " + result);
            return result;
        }
    }
}
