/*
 * Lists when a model action can run; each member carries an Implemented flag, true only for Never,
 * PeriodStart, PeriodEnd and ModelStartUp.
 */
namespace VentityGlobals.CommonModelStructure
{
    public enum ActionScheduleTypes
    {
        [Implemented(true)]
        Never = 0,
        [Implemented(true)]
        PeriodStart,
        [Implemented(true)]
        PeriodEnd,
        [Implemented(false)]
        ScheduledTime,
        [Implemented(false)]
        OnCondition,
        [Implemented(false)]
        OnCreate,
        [Implemented(false)]
        OnDelete,
        [Implemented(true)]
        ModelStartUp,
    }
}
