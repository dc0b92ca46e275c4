using System;

namespace Lornetec.Licensing
{
    /// <summary>
    /// Raised by <see cref="Validator.ActivateChanged"/> with the activation state after a change.
    /// </summary>
    public class ActivationDetailsArgs : EventArgs
    {
        public ActivationDetailsArgs(bool isActive, string productKey, bool isSilent)
        {
            IsActive = isActive;
            ProductKey = productKey;
            IsSilent = isSilent;
        }

        public bool IsActive { get; }

        public string ProductKey { get; }

        public bool IsSilent { get; }
    }
}
