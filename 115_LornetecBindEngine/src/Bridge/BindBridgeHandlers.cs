/*
 * Builds the engine's command surface by registering operation, view, generation, finalise,
 * export, intake, find, matter and settings handlers on its router. The handlers share one
 * OperationsOptions and one Ops factory, which builds an OperationEngine for each session. Because
 * the options callbacks are created before intake registration returns its IntakePreparation, that
 * value is captured and filled in later. Changes to the page text then re-derive owed work and
 * refresh the people index.
 */
using System.Linq;
using log4net;

namespace Lornetec.Bind.Engine.Bridge;

using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Settings;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

/// Registers every bridge-facing handler on an engine's router. Where
/// the router itself knows nothing about jobs or documents, this
/// does -- it is the engine's command surface, and is untouched by
/// which host process attached.
public static class BindBridgeHandlers
{
    private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(BindBridgeHandlers));

    public static void Register(BindEngine engine)
    {
        var router = engine.Router;
        // Stays null until IntakeHandlers.Register returns, so the VersionInUse and UnlockChanged
        // callbacks below read it through ?. and yield null for any call made before then.
        IntakePreparation? intake = null;
        var options = new OperationsOptions(engine.Clock, engine.Options.Actor)
        {
            Changed = (_, changed) => { engine.Changes.Announce(changed); if (changed.Kinds.Contains(MatterChangeKind.ARTIFACTS)) engine.People.Refresh(); },
            Aligner = engine.Options.Aligner,
            Text = engine.Options.Text,
            VersionInUse = (session, documentId, version, doc) => intake?.InUse(
                session, documentId, version, doc),
            UnlockChanged = (session, documentId, doc, version) => intake?.UnlockChanged(
                session, documentId, doc, version),
            Settings = engine.Settings,
            Pii = engine.Options.Pii,
            People = engine.People,
            Background = task => engine.Work.Track(task)
        };
        OperationHandlers.Register(router, options);

        // Casts to MatterSession, so passing any other IMatterSession implementation throws
        // InvalidCastException when a handler asks for an engine.
        OperationEngine Ops(IMatterSession session) =>
            OperationEngine.For((MatterSession)session, options);

        engine.Operations = Ops;
        ViewHandlers.Register(router, Ops, engine.Options.Generate,
            engine.Settings, engine.Prepared.Of);
        ViewHandlers.RegisterPreviews(router, Ops);
        GenerateHandlers.Register(engine, Ops);
        FinaliseHandlers.Register(engine, Ops);
        ExportHandlers.Register(engine, Ops);
        AuditReportJob.Register(engine, Ops);
        intake = IntakeHandlers.Register(engine, Ops);
        // An explicitly configured TextPreparation wins; otherwise the intake preparation returned
        // above serves find.
        FindRunner.Register(engine, Ops,
            engine.Options.TextPreparation ?? intake);
        PageThumbnails.Register(engine);
        PeopleIndex.Register(engine);
        FrontMatterPreview.Register(engine);
        engine.Retries.Register(engine);
        router.HandleCommand<JobCancelCommand>("job.cancel",
            (_, command, _) => engine.RunningJobs.Cancel(command.JobId));
        engine.Matters = new MatterHandlers(router, engine.Sessions,
            engine.Options.NewMatter, engine.Options.Actor,
            afterSign: session => EmbedJob.QueueAsync(engine, session),
            afterUnsign: session => EmbedJob.Interrupted(engine, session),
            view: session => ViewHandlers.Read(session, Ops, out _),
            outputs: engine.Options.Outputs);
        engine.Matters.Register();
        BindSettingsStore.Register(router, engine.Settings);

        // A change of the page text re-derives the open matter's owed
        // work and refreshes the people index.
        var text = engine.Options.Text;
        if (text != null)
        {
            // Handing the task to engine.Work keeps it tracked, and RederiveOwedAsync catches its
            // own failures, so this handler never throws back into the text source.
            text.Changed += () => engine.Work.Track(RederiveOwedAsync(engine, Ops));
            text.Changed += engine.People.Refresh;
        }
    }

    /// Re-derives the owed work of the current matter, logging a
    /// failure rather than raising it.
    private static async System.Threading.Tasks.Task RederiveOwedAsync(
        BindEngine engine, System.Func<IMatterSession, OperationEngine> ops)
    {
        // With no open MatterSession there is nothing to re-derive, so the call ends quietly.
        if (engine.Sessions.Current is not MatterSession session) return;
        try
        {
            // Runs through the session's RunAsync with no cancellation; the lambda returns 0 only
            // because RunAsync expects a result.
            await session.RunAsync(_ => { ops(session).RederiveOwed(); return 0; },
                System.Threading.CancellationToken.None).ConfigureAwait(false);
        }
        catch (System.Exception error)
        {
            Log.Warn($"owed re-derives of {session.MatterId} not run\n{FailureCause.Of(error)}");
        }
    }
}
