namespace VentityGlobals
{
    /// <summary>
    /// A form that shows one diagram of the model.
    /// </summary>
    public interface IDiagramForm
    {
    }
}
