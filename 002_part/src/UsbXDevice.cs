using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps one device handle; the handle is never closed here, so closing it stays with the caller.
/// </summary>
public class UsbXDevice : IDisposable
{
    // device # within the application
    private int devInt_;
    // handle used to address the device
    unsafe private void* hUSBDevice_;
    // serial number
    private string pSnumString_;

    // function to construct the object and set the device handle
    public unsafe UsbXDevice(void* hUSBDevice) { devInt_ = -1; hUSBDevice_ = hUSBDevice; }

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
 
    /// <summary>
    /// Copies the null-terminated bytes into a managed string, so the caller's buffer need not
    /// outlive this call.
    /// </summary>
    public unsafe void SetSnumString(sbyte* snumString) { pSnumString_ = new string(snumString); }
    public string GetSnumString() { return pSnumString_; }
    public void SetDeviceInt(int i) { devInt_ = i; }
    public int GetDeviceInt() { return devInt_; }
    /// <summary>
    /// Both flush flags are passed as zero; the driver's status code is returned unchanged.
    /// </summary>
    public unsafe int FlushBuffers() { return Module.SI_FlushBuffers(hUSBDevice_, 0, 0); }
   
    public void __dtor()
    {
        GC.SuppressFinalize(this);
    }
}
