/*
 * Immutable event data for ActivateChanged: whether a license is active, its product key, and a
 * silent flag that is false when omitted.
 */
using System;

namespace Lornetec.CompareTool.Licensing
{
    public class ActivationDetailsEventArgs : EventArgs
    {
        public ActivationDetailsEventArgs(bool isActive, string productKey, bool isSilent = false)
        {
            IsActive = isActive;
            ProductKey = productKey;
            IsSilent = isSilent;
        }

        public bool IsActive { get; }
        public bool IsSilent { get; }
        public string ProductKey { get; }
    }
}
