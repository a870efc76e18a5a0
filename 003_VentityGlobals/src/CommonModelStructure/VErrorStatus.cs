namespace VentityGlobals.CommonModelStructure
{
    /// <summary>
    ///  The model status.
    /// </summary>
    public enum VErrorStatus
    {
        /// <summary>
        /// No error or warning state.
        /// </summary>
        None = 0,

        /// <summary>
        /// Warning state.
        /// </summary>
        Warning,

        /// <summary>
        /// Fatal error state.
        /// </summary>
        Fatal
    }
}
