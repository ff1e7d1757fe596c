/*
 * Wraps the SiUSBXp native calls for counting attached devices, setting read and write timeouts,
 * and opening a device by index as a UsbXDevice that holds the raw handle; disposing only
 * suppresses finalization.
 */
using System;


public class UsbX : IDisposable
{
    #region Class members

    public UsbX() {}

    public virtual void Dispose()
    {
        Dispose(true); 
    }
    
    public void Dispose(bool disposing)
    {
        if (disposing) 
        {
            GC.SuppressFinalize(this);
        } 
    }
    #endregion
    public int SetTimeouts(uint readTimeout, uint writeTimeout)
    {
        return SiUSBXp.SI_SetTimeouts(readTimeout, writeTimeout);
    }
    public unsafe uint GetNumDevices()
    {
        uint n = 0;
        SiUSBXp.SI_GetNumDevices(&n);
        return n;
    }
    public unsafe UsbXDevice Open(uint index)
    {
        void* handle = null;
        int status = SiUSBXp.SI_Open(index, &handle);
        // Any nonzero status throws, so no UsbXDevice is built from a failed open.
        if (status != 0)
            throw new ApplicationException("SI_Open failed with status: " + status);
        return new UsbXDevice(handle);
    }
    public void __dtor()
    {
        GC.SuppressFinalize(this);
    }
}
