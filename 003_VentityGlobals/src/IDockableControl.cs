/*
 * Contract for dockable panels, which carry the app command target and a window style proxy.
 */
using System;

namespace VentityGlobals {    
    public interface IDockableControl
    {
        IWinStyleProxy WinProxy { get; set; }
        IAppCommandTarget App { get; set; }        
        void UpdateWindowDressing();
        Boolean Equals(IDockableControl panel);
    }
}
