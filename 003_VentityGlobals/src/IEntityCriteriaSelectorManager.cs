/*
 * Exposes a criteria-changed event and a raise method that reports a state flag through an out
 * parameter.
 */
using System;

namespace VentityGlobals
{
    public interface IEntityCriteriaSelectorManager
    {
        void RaiseOnCriteriaChanged(Object sender, out bool state);
        event CriteriaChangedEventHandler OnCriteriaChanged;
    }
}
