/*
 * Exercises the disposal base classes and collections. Counting and Lockable subclass the bases
 * and record each PerformDispose call in a list, and Recorder logs its name when disposed; the
 * tests then compare those logs with the expected order. The Lockable tests run Dispose on a pool
 * thread while the test thread holds a handle from PreventDispose. They sleep briefly, then check
 * that disposal does not finish until the handle is released. Parent and child Lockable objects
 * are linked through the constructor's parent argument.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard.Disposable;
using Xunit;

namespace Lornetec.Base.Tests;

public class DisposableTests
{
    private sealed class Counting : DisposableBase
    {
        /// <summary>
        /// Records the disposing flag of each PerformDispose call, so the entries show how often
        /// disposal ran and by which path.
        /// </summary>
        public readonly List<bool> Calls = new();
        protected override void PerformDispose(bool disposing) => Calls.Add(disposing);
    }

    private sealed class Lockable : LockableDisposableBase
    {
        private readonly List<string> log;
        private readonly string name;

        public Lockable(List<string> log, string name, LockableDisposableBase? parent = null)
            : base(parent)
        {
            this.log = log;
            this.name = name;
        }

        /// <summary>
        /// Exposes the protected check so a test can prove it throws once disposal has begun.
        /// </summary>
        public void Check() => ThrowIfDisposalStarted();

        protected override void PerformDispose(bool disposing)
        {
            // PerformDispose may run on the Task.Run thread while the test thread reads the log,
            // so the write is taken under the log's lock.
            lock (log)
                log.Add(name);
        }
    }

    private sealed class Recorder(List<string> log, string name) : IDisposable
    {
        public void Dispose() => log.Add(name);
    }

    [Fact]
    public void DisposableBase_runs_PerformDispose_once_and_throws_afterwards()
    {
        var d = new Counting();
        d.ThrowIfDisposed();
        d.Dispose();
        d.Dispose();
        // Two Dispose calls leave a single entry, true: the second call is ignored, and the first
        // came through the managed path.
        Xunit.Assert.Equal(new[] { true }, d.Calls);
        Xunit.Assert.True(d.Disposed);
        Xunit.Assert.Throws<ObjectDisposedException>(() => d.ThrowIfDisposed());
    }

    [Fact]
    public void DisposableCollection_disposes_newest_first_and_only_once()
    {
        var log = new List<string>();
        var collection = new DisposableCollection<IDisposable>();
        collection.Add(new Recorder(log, "a"));
        collection.Add(new Recorder(log, "b"));
        collection.Dispose();
        collection.Dispose();
        // Items are disposed newest first, so "b", added last, logs first; the second Dispose adds
        // nothing.
        Xunit.Assert.Equal(new[] { "b", "a" }, log);
    }

    [Fact]
    public void DisposableCollection_disposes_all_items_when_one_throws()
    {
        var log = new List<string>();
        var collection = new DisposableCollection();
        collection.Add(new Recorder(log, "a"));
        collection.Add(new Throwing());
        // Throwing was added last, so it is disposed first. Its exception still propagates out of
        // Dispose, but "a" must be disposed anyway.
        Xunit.Assert.Throws<InvalidOperationException>(() => collection.Dispose());
        Xunit.Assert.Equal(new[] { "a" }, log);
    }

    private sealed class Throwing : IDisposable
    {
        public void Dispose() => throw new InvalidOperationException();
    }

    [Fact]
    public void Lockable_dispose_waits_for_open_dispose_lock()
    {
        var log = new List<string>();
        var obj = new Lockable(log, "obj");
        // While this handle is held, disposal from another thread must block.
        var held = obj.PreventDispose();

        var disposing = Task.Run(obj.Dispose);
        // The sleep gives the disposal task time to reach its wait; the checks below expect it
        // still blocked and PerformDispose not yet called.
        Thread.Sleep(100);
        Xunit.Assert.False(disposing.IsCompleted);
        Xunit.Assert.Empty(log);

        held.Dispose();
        // Releasing the handle lets the pending Dispose finish; the five-second bound keeps a
        // deadlock from hanging the test run.
        Xunit.Assert.True(disposing.Wait(TimeSpan.FromSeconds(5)));
        Xunit.Assert.Equal(new[] { "obj" }, log);
        // After disposal, both taking a new handle and the disposal-started check raise
        // ObjectDisposedException.
        Xunit.Assert.Throws<ObjectDisposedException>(() => obj.PreventDispose());
        Xunit.Assert.Throws<ObjectDisposedException>(() => obj.Check());
    }

    [Fact]
    public void Lockable_thread_may_dispose_object_it_has_locked_itself()
    {
        var log = new List<string>();
        var obj = new Lockable(log, "obj");
        // A thread that holds its own handle may dispose the object without deadlocking, and
        // PerformDispose still runs once.
        using (obj.PreventDispose())
            obj.Dispose();
        Xunit.Assert.Equal(new[] { "obj" }, log);
    }

    [Fact]
    public void Lockable_parent_disposes_children_first_and_child_lock_holds_parent()
    {
        var log = new List<string>();
        var parent = new Lockable(log, "parent");
        var child = new Lockable(log, "child", parent);

        // A lock held on the child must also hold back disposal of the parent.
        var held = child.PreventDispose();
        var disposing = Task.Run(parent.Dispose);
        Thread.Sleep(100);
        Xunit.Assert.False(disposing.IsCompleted);

        held.Dispose();
        Xunit.Assert.True(disposing.Wait(TimeSpan.FromSeconds(5)));
        // The child is disposed before its parent.
        Xunit.Assert.Equal(new[] { "child", "parent" }, log);
    }

    [Fact]
    public void DisposableList_disposes_every_item()
    {
        var log = new List<string>();
        // Unlike DisposableCollection, the list disposes in its own order, "a" before "b".
        using (new DisposableList<Recorder>(new[] { new Recorder(log, "a"), new Recorder(log, "b") }))
        {
        }

        Xunit.Assert.Equal(new[] { "a", "b" }, log);
    }
}
