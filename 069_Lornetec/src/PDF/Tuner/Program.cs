/*
 * Runs the tuner on the command-line arguments and exits the process with the integer code it
 * returns.
 */
using System.Runtime.CompilerServices;
using System;
using Autofac;
using System.Threading.Tasks;

namespace Lornetec.Pdf.Tuner
{
    class Program
    {
        static async Task Main(string[] args)
        {
            Environment.Exit(await Tuner.Run(args));
        }
    }
}
