/*
 * Immutable event data saying whether activation is active, which product key applies, and whether
 * the notification is silent, which defaults to false.
 */
using System;

namespace Lornetec.Licensing.Desktop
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
