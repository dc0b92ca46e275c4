/*
 * Serializes work across threads and processes with a named system mutex: creating an instance
 * blocks until the mutex is owned, and disposing it releases the mutex.
 */
using System;
using System.Threading;

using log4net;

namespace Lornetec.Office;

internal sealed class OfficeApplicationMutex : IDisposable
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(OfficeApplicationMutex));

    private readonly Mutex _value;
    private readonly bool _acquired;
    private readonly string _name;

    public static OfficeApplicationMutex Create(string name)
    {
        return new OfficeApplicationMutex(name);
    }

    private OfficeApplicationMutex(string name)
    {
        _name = name;

        try
        {
            _value = new Mutex(initiallyOwned: false, name: _name);
            _acquired = _value.WaitOne(millisecondsTimeout: -1, exitContext: true);

            if (!_acquired)
            {
                throw new TimeoutException("Failed to acquire mutex: " + _name);
            }

            Logger.Debug("mutex acquired: " + _name);
        }
        catch (AbandonedMutexException)
        {
            // WaitOne reports an abandoned mutex by throwing, yet this thread owns the mutex
            // afterwards, so it is marked acquired and gets released in Dispose.
            Logger.Error("Acquired a mutex that was abandoned: " + _name);
            _acquired = true;
        }
    }

    public void Dispose()
    {
        if (_acquired)
        {
            Logger.Debug("mutex releasing: " + _name);

            // ReleaseMutex must run on the thread that acquired the mutex, so dispose on the
            // creating thread.
            _value?.ReleaseMutex();
        }

        _value?.Dispose();
    }
}
