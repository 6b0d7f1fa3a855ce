// Stand-in for the host program (AutoCAD): loads the plug-in and runs a script. Not AutoCAD.
using System;

namespace AcadHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("AcadHost: the host's part is not written yet.");
            return 0;
        }
    }
}
