/*
 * Holds the metadata of one document version and derives a display version string from it, which
 * FindByLabel uses as a fallback match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;

namespace Lornetec.Dms.NetDocuments.Models
{
	public class NetDocsDocumentVersion
	{
		public string FlexStoreId { get; set; }
		public string MipPolicyName { get; set; }
		public DateTime Created { get; set; }
		public string CreatedBy { get; set; }
		public string CreatedByGuid { get; set; }
		public bool DeliveryRevoked { get; set; }
		public string Description { get; set; }
		public string Extension { get; set; }
		public bool IsLatest { get; set; }
		public bool Locked { get; set; }
		public DateTime Modified { get; set; }
		public string ModifiedBy { get; set; }
		public string ModifiedByGuid { get; set; }
		public int Number { get; set; }
		public bool Official { get; set; }
		public string VerName { get; set; }
		public string VersionLabel { get; set; }

		[JsonIgnore]
		public string VersionReal {
			// Example with Number 3: a VersionLabel of "3" is skipped, so a VerName of "Draft"
			// gives "Draft"; if VerName is blank the result is "3". A label "Final" is returned as
			// is.
			get {
				if (!string.IsNullOrWhiteSpace(VersionLabel) &&
					VersionLabel != Number.ToString(CultureInfo.InvariantCulture)) // ignore VersionLabel if its just the number
					return VersionLabel;

				if (!string.IsNullOrWhiteSpace(VerName))
					return VerName;

				return Number.ToString(CultureInfo.InvariantCulture);
			}
		}

		internal static NetDocsDocumentVersion FindByLabel(IEnumerable<NetDocsDocumentVersion> versions, string label)
		{
			// Materializes the input once, because it is enumerated up to twice below.
			var list = versions as IReadOnlyCollection<NetDocsDocumentVersion> ?? versions.ToList();
			// Exact ordinal match on the raw VersionLabel wins first, then the derived
			// VersionReal. Returns null when neither matches.
			return list.FirstOrDefault(v => string.Equals(v.VersionLabel, label, StringComparison.Ordinal))
				?? list.FirstOrDefault(v => string.Equals(v.VersionReal, label, StringComparison.Ordinal));
		}
	}

}
