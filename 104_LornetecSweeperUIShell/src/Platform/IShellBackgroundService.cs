/*
 * Declares a disposable contract that adds a Start method to IDisposable.
 */
using System;

namespace Lornetec.Sweeper.UI.Shell.Platform
{
    public interface IShellBackgroundService : IDisposable
    {
        void Start();
    }
}
