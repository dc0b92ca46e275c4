/*
 * Seven ways numbering can treat a removal, including Forbidden.
 */
namespace Lornetec.Bind.Engine.Views.Numbering;

internal enum RemovalAction
{
    Exclude,
    Remove,
    RemoveListed,
    WithdrawSlipSheet,
    StrikeOut,
    RetireGap,
    Forbidden,
}
