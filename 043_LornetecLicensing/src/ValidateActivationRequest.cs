/*
 * Immutable request body that names an existing activation to be checked. Newtonsoft.Json
 * serializes it using the property names given in the attributes. FromActivation copies the
 * activation id, signature and system id from a stored Activation.
 */
using Newtonsoft.Json;

namespace Lornetec.Licensing
{
	public class ValidateActivationRequest
	{
		private readonly int version;
		private readonly string licenseActivationId;
		private readonly string licenseActivationSig;
		private readonly string licenseSystemId;

		public ValidateActivationRequest(
			int version,
			string licenseActivationId,
			string licenseActivationSig,
			string licenseSystemId)
		{
			this.version = version;
			this.licenseActivationId = licenseActivationId;
			this.licenseActivationSig = licenseActivationSig;
			this.licenseSystemId = licenseSystemId;
		}

		[JsonProperty("version")]
		public int Version => version;

		[JsonProperty("license_activationId")]
		public string LicenseActivationId => licenseActivationId;

		[JsonProperty("license_activationSig")]
		public string LicenseActivationSig => licenseActivationSig;

		[JsonProperty("license_systemId")]
		public string LicenseSystemId => licenseSystemId;

		/// <summary>
		/// The version sent is always 2, whatever the Activation's own Version field holds.
		/// </summary>
		public static ValidateActivationRequest FromActivation(Activation activation)
		{
			return new ValidateActivationRequest(
				2,
				activation.LicenseActivationId,
				activation.LicenseActivationSig,
				activation.LicenseSystemId);
		}
	}
}
