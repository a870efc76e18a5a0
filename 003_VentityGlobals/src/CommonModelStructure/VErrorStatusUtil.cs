/*
 * Combines two error statuses by keeping whichever has the larger underlying integer value.
 */
using System;

namespace VentityGlobals.CommonModelStructure
{
    public static class VErrorStatusUtil
    {
        public static VErrorStatus MaxStatus(VErrorStatus status1, VErrorStatus status2)
        {
            return (VErrorStatus)Math.Max((int)status1, (int)status2);
        }
    }
}
