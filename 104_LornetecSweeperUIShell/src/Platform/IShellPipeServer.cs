/*
 * Declares a disposable contract with Start and an asynchronous Deliver that takes a string
 * message.
 */
using System;
using System.Threading.Tasks;

namespace Lornetec.Sweeper.UI.Shell.Platform
{
    public interface IShellPipeServer : IDisposable
    {
        void Start();
        Task Deliver(string message);
    }
}
