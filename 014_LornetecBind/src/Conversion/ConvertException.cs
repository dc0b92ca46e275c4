using System;
using Aspose.Words;
using Orleans;

namespace Lornetec.Bind.Conversion
{
	/// <summary>
	/// A conversion that failed with a diagnosable cause rather than a crash. Carries an error key alongside the
	/// details message.
	/// </summary>
	[GenerateSerializer]
	public sealed class ConvertException(string errorKey, string details, Exception? inner = null)
		: Exception(details, inner)
	{
		/// <summary>
		/// Orleans serializer field id; changing it breaks reading values already serialized with
		/// it.
		/// </summary>
		[Id(0)]
		public string ErrorKey { get; } = errorKey;

		/// <summary>
		/// Whether this failure, or any exception it wraps, comes from the server's own environment rather than
		/// from the work given it. Such failures include a type that failed to initialise, a native library or
		/// assembly that is missing or won't load, a missing culture, and a missing entry point.
		/// </summary>
		public static bool IsEnvironmentFault(Exception e)
		{
			// Walks the whole InnerException chain, so a fault wrapped at any depth counts; a null
			// argument returns false.
			for (var x = e; x != null; x = x.InnerException)
			{
				if (x is TypeInitializationException || x is DllNotFoundException || x is BadImageFormatException ||
					x is System.IO.FileLoadException || x is global::System.Globalization.CultureNotFoundException ||
					x is EntryPointNotFoundException)
					return true;
			}

			return false;
		}
	}
}
