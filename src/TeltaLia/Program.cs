/*
 * Hosts the ZenlaRia scripter: loads scripts from a Scripts folder beside the executable, invokes
 * s_write with no arguments, then waits for a keypress.
 */
using System;
using System.IO;

namespace TeltaLia
{
    class Program
    {
        static void Main(string[] args)
        {
            ZenlaRia.Scripter SCRIPT_MANAGER = new ZenlaRia.Scripter("v4.0");

            SCRIPT_MANAGER.AddAssembly(typeof(SystemScript).Assembly.Location);

            // Resolved from the executing assembly's location, not the current working directory.
            string Directory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            Directory = Path.Combine(Directory, "Scripts");
            SCRIPT_MANAGER.LoadScripts(false, Directory);
            SCRIPT_MANAGER.InvokeScript("s_write", null);
            Console.WriteLine("Press any key to exit");
            Console.ReadKey();
        }
    }
}
