/*
 * Activation checks: signature and system-id verification, expiry, and the check-period and grace
 * windows. The window checks are measured against a UTC time the caller passes in.
 */
using System;

namespace Lornetec.Licensing
{
	public interface IActivationService
	{
		bool ValidateActivation(Activation activation);

		bool VerifySystemId(string responseSystemId);

		bool VerifyActivationSignature(Activation activation);

		bool IsValidWithGracePeriod(Activation activation, DateTime utcNow);

		bool IsAfterGracePeriod(Activation activation, DateTime utcNow);

		bool IsPastCheckPeriod(Activation activation, DateTime utcNow);

		bool IsExpired(Activation activation, DateTime utcNow);
	}
}
