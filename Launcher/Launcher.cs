/*
 * Runs the launch flow between start and end banners, then waits for Enter so the console output
 * stays visible.
 */
using System;

namespace Launcher
{
    class Launcher
    {
        static void Main(string[] args)
        {
            LauncherFlow flow = new LauncherFlow();
            Console.WriteLine("Launcher start ...");
            flow.Launch();
            Console.WriteLine("Launcher end!!.");
            Console.WriteLine("Pulse Intro para cerrar esta ventana.");
            Console.ReadLine();
        }
    }
}
