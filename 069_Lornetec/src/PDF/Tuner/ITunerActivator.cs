/*
 * Contract exposing one parameterless Activate operation for implementers to supply.
 */
namespace Lornetec.PDF.Tuner;

public interface ITunerActivator
{
    void Activate();
}
