using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Jobs {

	/// <summary>
	/// What admission needs of a task: the spec the worker runs, a queue class,
	/// a weight, the worker pools it may occupy, a memory estimate and the model
	/// it is warm on. Immutable.
	/// </summary>
	public sealed record DispatchRequest(TaskSpec Spec, PriorityClass Priority) {

		/// <summary>
		/// The task's weight against the core budget; PiiScan takes it from its "threads" option.
		/// </summary>
		public int Tokens { get; init; } = 1;

		/// <summary>
		/// Every worker pool the task occupies, taken together.
		/// </summary>
		public IReadOnlyList<WorkerGate> Gates { get; init; } = [];

		/// <summary>
		/// Worst case for the task; PiiScan and Convert size theirs per task.
		/// </summary>
		public long EstimateBytes { get; init; } = DefaultEstimateBytes;

		/// <summary>
		/// The model the task is warm on.
		/// </summary>
		public string? Model { get; init; }

		/// <summary>
		/// Submission order.
		/// </summary>
		public int Order { get; init; }

		/// <summary>
		/// 64 MiB; a task that doesn't size its own estimate gets this.
		/// </summary>
		public const long DefaultEstimateBytes = 64 << 20;

		/// <summary>
		/// PiiScan's worst case.
		/// </summary>
		public const long PiiScanEstimateBytes = 96 << 20;

		public static DispatchRequest PiiScan(TaskSpec spec, PriorityClass priority) =>
			new(spec, priority) {
				Tokens = FakeOptions.Number(spec, "threads", 1),
				Gates = [WorkerGate.Onnx],
				Model = PiiScanOptions.WarmModel(spec.Options["modelSha256"]),
				EstimateBytes = PiiScanEstimateBytes,
			};

		/// <summary>
		/// Office conversions, and unlocks that name a format, occupy the
		/// convert pool; text conversions only size their estimate.
		/// </summary>
		public static DispatchRequest Convert(
			TaskSpec spec, PriorityClass priority, long sourceBytes
		) => spec.Kind switch {
			"unlock" =>
				spec.Options.ContainsKey("format")
					? new(spec, priority) {
						Gates = [WorkerGate.Convert],
						EstimateBytes = ConvertEstimateBytes(spec, sourceBytes),
					}
					: new(spec, priority),
			"convert.text" => new(spec, priority) {
				EstimateBytes = ConvertEstimateBytes(spec, sourceBytes),
			},
			"convert.office" => new(spec, priority) {
				Gates = [WorkerGate.Convert],
				EstimateBytes = ConvertEstimateBytes(spec, sourceBytes),
			},
			_ => new(spec, priority),
		};

		/// <summary>
		/// Worst case for a convert: a fixed floor, then a multiple of the
		/// source for the expansion the format allows. Text conversions get the
		/// widest multiple, cell formats the next; everything else stays tight.
		/// </summary>
		public static long ConvertEstimateBytes(TaskSpec spec, long sourceBytes) {
			string format = spec.Options.GetValueOrDefault(
				"format", ""
			);

			// The kind is checked before the format, so a text conversion keeps the 150 multiple
			// even when its format is a cell format.
			int multiplier = spec.Kind == "convert.text"
				? 150
				: ConvertOptions.CellFormats.Contains(format)
					? 80
					: 24;

			// Floor of 256 MiB plus the multiple; a 10 MiB text source gives 256 + 150 × 10 = 1756
			// MiB. sourceBytes is a long, so the product is computed in long arithmetic.
			return (256 << 20) + (multiplier * sourceBytes);
		}
	}

	public sealed record DispatchOutcome(
		TaskEvent Terminal,
		IReadOnlyList<WorkerId> Attempts,
		bool Suspect
	);

	public sealed class DispatcherOptions {
		/// <summary>
		/// Leaves one core for the host, but never drops below one on a single-core machine.
		/// </summary>
		public int Budget { get; init; } =
			Math.Max(1, Environment.ProcessorCount - 1);

		/// <summary>
		/// One cap per worker kind, PDFium never above one in flight.
		/// </summary>
		public IReadOnlyDictionary<WorkerGate, int> GateLimits { get; init; } =
			new Dictionary<WorkerGate, int> {
				[WorkerGate.Pdfium] = 1,
				[WorkerGate.Convert] = 1,
				[WorkerGate.Onnx] = 2,
			};

		/// <summary>
		/// The host's ceiling for one worker.
		/// </summary>
		public required long MemoryCapBytes { get; init; }
	}
}
