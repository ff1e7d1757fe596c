using System;

/// <summary>
/// Wraps one device handle; only Close closes it, Dispose leaves it open.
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
    
    public void Dispose(bool disposing)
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
    public unsafe int FlushBuffers() { return SiUSBXp.SI_FlushBuffers(hUSBDevice_, 0, 0); }
    public unsafe int Write(byte[] buf, uint n, out uint written) { fixed (byte* p = buf) fixed (uint* w = &written) { return SiUSBXp.SI_Write(hUSBDevice_, p, n, w); } }
    public unsafe int Read(byte[] buf, uint n, out uint read) { fixed (byte* p = buf) fixed (uint* r = &read) { return SiUSBXp.SI_Read(hUSBDevice_, p, n, r); } }
    public unsafe int CheckRXQueue(out uint queued, out uint status) { fixed (uint* q = &queued) fixed (uint* s = &status) { return SiUSBXp.SI_CheckRXQueue(hUSBDevice_, q, s); } }
    public unsafe int Close() { fixed (void** h = &hUSBDevice_) { return SiUSBXp.SI_Close(h); } }
   
    public void __dtor()
    {
        GC.SuppressFinalize(this);
    }
}
