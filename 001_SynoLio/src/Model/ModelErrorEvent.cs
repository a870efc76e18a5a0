/*
 * Two delegate types for handlers that receive a runtime error or a runtime warning object and
 * return nothing.
 */
using System.Collections.Concurrent;
using SynoLio.Model;
using SynoLio.Utils;
using SynoLio.Entity;
using SynoLio.Variables;
using SynoLio.Results;

namespace SynoLio.Model
{
    public delegate void ModelErrorEvent(VModelRuntimeError ime);
    public delegate void ModelWarningEvent(VModelRuntimeError imw);

}
