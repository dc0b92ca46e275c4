/*
 * Holds an observable percentage that only rises and never goes above 100. Derived classes either
 * raise PropertyChanged themselves or leave it to another source to raise it for them.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lornetec.CompareTool.ComparisonProgress;

public abstract class TaskProgressSource : ObservableObject {
    private int _progress;

    public int Progress => System.Threading.Volatile.Read(ref _progress);

    /// <summary>
    /// Rejects values above 100 and values not above the current one. The compare-exchange loop
    /// retries if another thread changed the value between the read and the write, and true means
    /// the stored value rose.
    /// </summary>
    protected bool SetProgress(int newValue) {
        if (newValue > 100) {
            return false;
        }

        int currentValue;

        do {
            currentValue = System.Threading.Volatile.Read(ref _progress);

            if (newValue <= currentValue) {
                return false;
            }
        } while (System.Threading.Interlocked.CompareExchange(ref _progress, newValue, currentValue) != currentValue);

        return true;
    }

    protected void SetProgressAndNotify(int newValue) {
        if (SetProgress(newValue)) {
            OnPropertyChanged(nameof(Progress));
        }
    }

    protected static void NotifyProgressChanges(IEnumerable<TaskProgressSource> taskProgressSources) {
        foreach (var taskProgressSource in taskProgressSources) {
            taskProgressSource.OnPropertyChanged(nameof(Progress));
        }
    }
}
