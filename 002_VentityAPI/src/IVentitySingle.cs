namespace VentityAPI
{
    /// <summary>
    /// Batch-mode contract: LoadModel must succeed before RunModel, because running works on the
    /// loaded model.
    /// </summary>
    public interface IVentitySingle
    {
        /// <summary>
        /// Loads the model ventity file specified into the model manager
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="modelfilepath"></param>
        /// <returns></returns>
        int LoadModel(int sessionID, string modelfilepath);

        /// <summary>
        /// Executes the loaded model.
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        int RunModel(int sessionID);

    }
}
