/*
 * A parameterless callback signalling that use of some data has finished.
 */
namespace VentityGlobals
{
    public delegate void UsingDataFinishedEventHandler();
}
