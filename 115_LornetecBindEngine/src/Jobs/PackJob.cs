using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Matter.Schema;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using Microsoft.Data.Sqlite;

namespace Lornetec.Bind.Engine.Jobs;

internal static class PackJob {
    static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(PackJob));

    public const string Download = "download";

    /// <summary>Vacuums the session's current state into `copy` and returns the contents to pack. While a stand-in (intake bytes not durable yet) is still awaiting its content or being prepared, emits `download` progress and waits for the next preparation change before trying again.
    /// </summary>
    /// <param name="session">The live session; read only to take the ViewState and to vacuum it into the copy.
    /// </param>
    /// <param name="jobId">The job the progress is reported for.
    /// </param>
    /// <param name="copy">Path of the copy to vacuum into.
    /// </param>
    static async Task<IReadOnlyList<PackContent>> ResolveContentsAsync (BindEngine engine, MatterSession session, Func<IMatterSession, OperationEngine> ops, string jobId, string copy, CancellationToken ct) {
        var held = new HashSet<string> (StringComparer.Ordinal);
        while (true) {
            // Taken before the view is read, so a preparation change that lands during the check
            // still ends the wait below.
            var changed = engine.Prepared.Changed;
            var (contents, fresh) = await session.RunAsync<(IReadOnlyList<PackContent>?, List<string>)>(_ => {
                var view = ViewHandlers.Read(session, ops, out _);
                var waiting = view.Library.Where(d => d.Versions.Any(v => IntakePreparation.IsStandIn(v.Sha256)
                    && engine.Prepared.Of(d.Id, v.Version)?.State is PreparationState.AwaitingContent or PreparationState.Preparing)).Select(d => d.Id).ToList();
                if (waiting.Count > 0) return (null, waiting);
                session.VacuumInto(copy, engine.Options.AppVersion);
                return (ExportViews.PackContents(view), waiting);
            }, ct).ConfigureAwait(false);
            if (contents is not null) return contents;
            held.UnionWith(fresh);
            // held keeps every id ever waited on, so Total never shrinks and Done counts those no
            // longer waiting. For example, 3 waiting gives 0/3, and 1 still waiting in the next
            // round gives 2/3.
            engine.Changes.Progress(new JobProgressDto { JobId = jobId, Phase = Download, Done = held.Count - fresh.Count, Total = held.Count });
            await changed.WaitAsync(ct).ConfigureAwait(false);
        }
    }

    /// <summary>Inserts into the copy the content of each packed file found under `packDir` by its hash, and sets the copy's display name. A file that is neither found there nor already held by the copy comes back as missing.
    /// </summary>
    /// <param name="copy">Path of the copy.
    /// </param>
    /// <param name="packDir">Folder holding the content by hash.
    /// </param>
    /// <param name="id">Id of the copy's matter.
    /// </param>
    /// <param name="name">The copy's display name.
    /// </param>
    static List<PackContent> ImportContents (string copy, string packDir, IReadOnlyList<PackContent> contents, string id, string name, CancellationToken ct) {
            using var conn = MatterStore.Connect (copy);
            using var tx = conn.BeginTransaction ();
            var missing = new List<PackContent> ();
            foreach (var c0 in contents.Where (c => Sha256Hex.IsValid (c.Sha256) || IntakePreparation.IsStandIn (c.Sha256))) {
                ct.ThrowIfCancellationRequested ();
                var sha = c0.Sha256;
                if (Sha256Hex.IsValid (sha)) {
                    // Content is stored under two levels of hash prefix, e.g. "ab/cd/abcd…" for a
                    // hash starting "abcd".
                    var path = Path.Combine (packDir, sha[..2], sha[2..4], sha);
                    if (File.Exists (path)) {
                        MatterSchema.InsertContent (conn, tx, sha, File.ReadAllBytes (path));
                        continue;
                    }
                }
                if (!ContentExists (conn, tx, sha)
                    && !missing.Any (s => s.Title == c0.Title && s.Version == c0.Version)) {
                  missing.Add (c0);
                }
            }
            // The copy's display name is set on its own matter and baseMatter
            foreach (var table in new[] { SnapshotEntities.Matter.Table, SnapshotEntities.Matter.BaseTable }) {
                using var update = conn.CreateCommand ();
                update.Transaction = tx;
                update.CommandText = "UPDATE " + table + " SET json = json_set(json, '$.name', $name) WHERE id = $id";
                update.Parameters.AddWithValue ("$name", name);
                update.Parameters.AddWithValue ("$id", id);
                update.ExecuteNonQuery ();
            }
            // Content inserts and both renames commit together. Cancelling before this point
            // leaves the copy unchanged.
            tx.Commit ();
            return missing;
        }

    static bool ContentExists (SqliteConnection conn, SqliteTransaction tx, string sha256) {
        using var cmd = conn.CreateCommand ();
        cmd.Transaction = tx;
        cmd.CommandText = "SELECT 1 FROM content WHERE sha256 = $sha";
        cmd.Parameters.AddWithValue ("$sha", sha256);
        // ExecuteScalar gives null when no row matches.
        return cmd.ExecuteScalar () is not null;
    }

    /// <summary>Marks every added source in the copy as left with the sender, empties the sources' base table, then rebuilds the copy's state from its operations.
    /// </summary>
    static async Task MarkLeftWithSenderAsync (string copy, CancellationToken ct) {
            // The connection is disposed before the session opens, so the rebuild reads the edited
            // ops.
            using (var conn = MatterStore.Connect (copy)) {
                MatterSchema.Exec (conn, "UPDATE ops SET payload = json_set(payload, '$.leftWithSender', json('true')) WHERE kind = 'addSource'");
                MatterSchema.Exec (conn, "DELETE FROM " + SnapshotEntities.Source.BaseTable);
            }
            var packed = new MatterSession (MatterStore.Connect (copy), Path.GetFileName (copy), copy, false, _ => ValueTask.CompletedTask);
            await using (packed.ConfigureAwait (false)) {
                await packed.RunAsync (_ => {
                    OperationEngine.Rebuild (packed);
                    return 0;
                }, ct).ConfigureAwait (false);
            }
        }

    static void Vacuum (string copy) {
            using (var conn = MatterStore.Connect (copy)) {
              MatterSchema.Exec (conn, "VACUUM");
            }
        }

    static (ExportDestinationDto, string, string) DmsDestination (PackOptionsDestinationDmsDto dms, string name) {
            var named = new ExportDestinationDmsDto {
                System = dms.System, WorkspaceId = dms.WorkspaceId,
                WorkspaceName = dms.WorkspaceName, Folder = dms.Folder
            };
            // The file name adds " - shared.bind" to the name given.
            return (named, ExportHandlers.DestinationName (named), name + " - shared.bind");
        }

    /// <summary>The copy's display name: the matter's name followed by a sharing note with the local day and month of the given instant.
    /// </summary>
    static string CopyName (string name, System.DateTimeOffset at) {
            // Invariant culture keeps the month abbreviation the same on every machine, e.g.
            // "Brief (copy for sharing, 5 Mar)".
            return name + " (copy for sharing, " + at.ToLocalTime ().ToString ("d MMM", CultureInfo.InvariantCulture) + ")";
        }

}
