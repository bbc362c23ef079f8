using System;
using System.Windows;
using Gallerel.CloudServer.Elements.Common;
using Gallerel.GaldeRel;

namespace Gallerel.Example.Host
{
    // Shows GaldeRelControl in a window, as the tool window of the IDE does.
    // An optional first argument is the login URL, e.g. the stand-in's http://127.0.0.1:8780/v1.0
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length > 0)
                new Connection(null, null).Api_Auth_Url = args[0];

            Window window = new Window { Title = "GaldeRel", Width = 1000, Height = 700, Content = new GaldeRelControl() };
            new Application().Run(window);
        }
    }
}
