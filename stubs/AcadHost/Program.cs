// Stand-in for the CAD host program, written for this project: the console start.
//   MONO_IOMAP=all mono out/AcadHost.exe [drawing.dwg ...] < session.txt
using System;
using System.IO;
using System.Text;

namespace AcadHost
{
    public static partial class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            try { Console.OutputEncoding = new UTF8Encoding(false); } catch (System.Exception) { }
            try { Console.InputEncoding = new UTF8Encoding(false); } catch (System.Exception) { }
            string installDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            Func<string> input = Console.In.ReadLine;
            Host host = Host.Start(installDir, args, Console.Out, input);
            host.Pump();
            host.Stop(Console.Out);
            return 0;
        }
    }
}
