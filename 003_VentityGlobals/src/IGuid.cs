/*
 * Exposes a settable string identifier named Guid.
 */
using System;

namespace VentityGlobals
{
    public interface IGuid
    {
        string Guid { get; set; }
    }
}
