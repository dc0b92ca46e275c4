/*
 * Collects the product keys that apply to this installation. The activated key returned by the
 * configured callback comes first, tagged PolicyType.None, followed by whatever the policy reader
 * yields for the configured namespace. Each source is read inside its own try/catch, so a failure
 * is logged, passed to ExceptionsPubSub and does not stop the other source. The caller gets
 * whatever was gathered, possibly an empty list.
 */
using System;
using System.Collections.Generic;
using log4net;
using Lornetec.ExceptionHandling;

namespace Lornetec.Licensing.Desktop
{
	public class ProductKeyReaderConfig
	{
		/// <summary>
		/// The default callback returns null, which GetProductKeys treats as having no activated
		/// key.
		/// </summary>
		public Func<string> GetActivatedProductKeyFunc { get; set; } = () => null;
		public string PolicyNamespace { get; set; } = string.Empty;
	}

	public class ProductKeyReader : IProductKeyReader
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ProductKeyReader));

		private readonly ProductKeyReaderConfig _config;
		private readonly IProductKeyPolicyReader _policyReader;

		public ProductKeyReader(ProductKeyReaderConfig config, IProductKeyPolicyReader policyReader = null)
		{
			_config = config ?? throw new ArgumentNullException(nameof(config));
			// Without an injected reader, the shared platform reader is used, so construction on
			// an unsupported OS throws PlatformNotSupportedException.
			_policyReader = policyReader ?? ProductKeyPolicyReaderFactory.Current;
		}

		public IEnumerable<ProductKeyPair> GetProductKeys()
		{
			var keys = new List<ProductKeyPair>();

			try
			{
				var activatedProductKey = GetActivatedProductKey();
				if (!string.IsNullOrWhiteSpace(activatedProductKey))
					keys.Add(new ProductKeyPair(PolicyType.None, activatedProductKey));
			}
			catch (Exception ex)
			{
				Log.Error("Error while trying to read ActivatedProductKey", ex);
				ExceptionsPubSub.Instance.RequestHandling(ex);
			}

			try
			{
				// PolicyNamespace defaults to an empty string, so the lookup then falls back to
				// the bare Lornetec policy path or key.
				keys.AddRange(_policyReader.ReadPolicyKeys(_config.PolicyNamespace));
			}
			catch (Exception ex)
			{
				Log.Error("Error while trying to read policy ProductKey", ex);
				ExceptionsPubSub.Instance.RequestHandling(ex);
			}

			return keys;
		}

		private string GetActivatedProductKey()
		{
			try
			{
				var activatedPKey = _config.GetActivatedProductKeyFunc.Invoke();

				// A blank result becomes null, and anything else is uppercased invariantly, e.g.
				// "abc-12" becomes "ABC-12", matching how the policy readers normalise keys.
				return 	String.IsNullOrWhiteSpace(activatedPKey) ? 
							null : 
							activatedPKey.ToUpperInvariant();
			}
			catch (Exception ex)
			{
				Log.Error("Error while trying to read ActivatedProductKey", ex);
				ExceptionsPubSub.Instance.RequestHandling(ex);
			}

			return null;
		}
	}
}
