using SynoLio.Utils;

namespace SynoLio
{
    /// <summary>
    /// This is a list of different types of actions. They control when the action is executed.
    /// </summary>
    public enum ActionScheduleTypes
    {
        /// <summary>
        /// Will never execute (essentially disables the action without deleting it)
        /// </summary>
        [Implemented(true)]
        Never,

        /// <summary>
        /// Executes at the start of period
        /// </summary>
        [Implemented(true)]
        PeriodStart,

        /// <summary>
        /// Executes at the end of period.
        /// </summary>
        [Implemented(true)]
        PeriodEnd,

        /// <summary>
        /// Not implemented.
        /// </summary>
        [Implemented(false)]
        ScheduledTime, // not supported currently

        /// <summary>
        /// Not Implemented
        /// </summary>
        [Implemented(false)]
        OnCondition, // not supported currently

        /// <summary>
        /// Not implemented
        /// </summary>
        [Implemented(false)]
        OnCreate,

        /// <summary>
        /// not implemented
        /// </summary>
        [Implemented(false)]
        OnDelete, // not supported currently

        /// <summary>
        /// Executes at the beginning of the run
        /// </summary>
        [Implemented(true)]
        ModelStartUp

    }

}
