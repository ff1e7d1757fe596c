using System;
using System.Runtime.InteropServices;


public class UsbX : IDisposable
{
    #region Class members

    public UsbX() {}

    public virtual void Dispose()
    {
        Dispose(true); 
    }
    
    public void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing) 
        {
            GC.SuppressFinalize(this);
        } 
    }
    #endregion
    /// <summary>
    /// Timeouts apply through the driver as a whole, not to a single device.
    /// </summary>
    public int SetTimeouts(uint readTimeout, uint writeTimeout)
    {
        // The driver's status code is returned unchanged rather than turned into an exception.
        return Module.SI_SetTimeouts(readTimeout, writeTimeout);
    }
    public void __dtor()
    {
        GC.SuppressFinalize(this);
    }
}
