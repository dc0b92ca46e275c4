/*
 * Carries the outcome of an activation attempt between wizard steps; the initial step stores it in
 * the transition's shared context.
 */
namespace Lornetec.CompareTool.Activation
{
    public class ActivationDetails
    {
        public string ProductName { get; set; }
        public string ProductKey { get; set; }
        public string Error { get; set; }
        public string ProductFor { get; set; }

        public int? LicenseRemaining { get; set; }

        public bool IsTrial { get; set; }
    }
}
