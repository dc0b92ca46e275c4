/*
 * Immutable event payload describing an activation change: whether the product is active, its
 * product key, and whether listeners should react silently. All three values are fixed in the
 * constructor.
 */
using System;

namespace Lornetec.CompareTool.Licensing;

public class ActivationDetailsEventArgs : EventArgs
{
    private readonly bool isActive;

    private readonly bool isSilent;

    private readonly string productKey;

    public bool IsActive => isActive;

    public bool IsSilent => isSilent;

    public string ProductKey => productKey;

    public ActivationDetailsEventArgs(bool isActive, string productKey, bool isSilent = false)
    {
        this.isActive = isActive;
        this.productKey = productKey;
        this.isSilent = isSilent;
    }
}
