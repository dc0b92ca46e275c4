namespace Lornetec.Bind.Engine.Operations;

using Lornetec.Bind.Types;
using System.Text.Json.Nodes;

internal record MarkInfo(PreviousDecisionDto? Previous = null)
{
    public double? OcrConfidence { get; init; }
}

// Typed payload, read once then memoised on the instance.
internal record OperationCheck(OperationEngine Engine, string Scope, JsonObject Target, string Kind, JsonObject Payload)
{
    public JsonObject Matter => this.Engine.Snapshot;

    internal object? Typed { get; set; }
}

// Checked-output verifier result: a refusal, else an optional redaction payload.
internal record Checked(RefusalDto? Refused, JsonObject? Payload = null)
{
    public static readonly Checked Ok = new((RefusalDto?)null);

    public static Checked Refuse(string reasonKey, IReadOnlyDictionary<string, object?>? parameters = null) =>
        new(new RefusalDto { ReasonKey = reasonKey, Params = parameters }, null);
}

// A kind's declared effect on the operation's own scope.
internal record Projection(OperationEngine Engine, JsonObject Matter, Op Op)
{
    public JsonObject? Bundle => this.Op.Scope == "bundle" ? MatterJson.Bundle(this.Matter, this.Op.BundleId) : null;

    public JsonObject? Doc => MatterJson.Doc(this.Matter, this.Op.DocumentId);

    public string[] IdsFor(Func<string[]> make) => this.Engine.IdsFor(this.Op, make);
}

// A kind owns its op: payload shape, refusals, bundle invariant and a projection of
// each effect. Payloads are read lazily, when a check first needs them.
internal abstract class OperationKind<TPayload> : IOperationKind<TPayload>, IOperationKind
{
    private bool? projects;

    private bool? ownsState;

    protected OperationKind(string name, params string[] scopes)
    {
        this.Name = name;
        this.Scopes = scopes;
    }

    public string Name { get; }

    public IReadOnlyList<string> Scopes { get; }

    public virtual bool Redaction => false;

    public bool Projects => this.projects ??=
        new Action<Projection, TPayload>(this.Project).Method.DeclaringType != typeof(OperationKind<TPayload>);

    public bool OwnsState => this.ownsState ??=
        new Func<OperationCheck, JsonObject, TPayload, Checked?>(this.CheckState).Method.DeclaringType != typeof(OperationKind<TPayload>);

    public virtual string CheckSent(System.Text.Json.Nodes.JsonNode payload) => null;

    public virtual bool KeepsSentPayload => false;

    private static TPayload Typed(OperationCheck check) =>
        (TPayload)(check.Typed ??= Typed(check.Payload));

    private static TPayload Typed(JsonObject payload) => MatterJson.Read<TPayload>(payload);

    public virtual Lornetec.Bind.Types.RefusalDto? Check(OperationCheck check, TPayload payload) => null;

    public RefusalDto? Check(OperationCheck check) => this.Check(check, Typed(check));

    public virtual JsonObject? Normalise(OperationCheck check, TPayload payload) => null;

    public JsonObject? Normalise(OperationCheck check) => this.Normalise(check, Typed(check));

    // A state refusal over the bundle, plus an optional payload replacement.
    public virtual Checked? CheckState(OperationCheck check, JsonObject bundle, TPayload payload) => null;

    public Checked? CheckState(OperationCheck check, JsonObject bundle) => this.CheckState(check, bundle, Typed(check));

    public virtual string EntryId(TPayload payload) => null;

    public string EntryId(JsonObject payload) => this.EntryId(Typed(payload));

    public virtual Lornetec.Bind.Types.RefusalDto? CheckNode(OperationCheck check, JsonObject node, TPayload payload) => null;

    public RefusalDto? CheckNode(OperationCheck check, JsonObject node) => this.CheckNode(check, node, Typed(check));

    public virtual Checked CheckBundle(OperationCheck check, JsonObject bundle, TPayload payload) => Checked.Ok;

    public Checked CheckBundle(OperationCheck check, JsonObject bundle) => this.CheckBundle(check, bundle, Typed(check));

    // The batch this op may only run inside, or null when it stands alone (a batch never
    // nests).
    public virtual string BatchTarget(OperationEngine engine, Op op, TPayload payload) => null;

    public string BatchTarget(OperationEngine engine, Op op) => this.BatchTarget(engine, op, Typed(op.Payload));

    public virtual void Project(Projection projection, TPayload payload) { }

    public void Project(Projection projection) => this.Project(projection, Typed(projection.Op.Payload));

    // The payload-free compensation verdicts: a decision kind's transfer about to
    // revert, and a deprecate's named predecessor changing first.
    public virtual Lornetec.Bind.Types.RefusalDto? CheckReversal(OperationEngine engine, Op op, string to) => null;
}
