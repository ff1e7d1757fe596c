/*
 * Declares the native calls used to count boards, open and close a handle, move bytes, flush and
 * query queues and set timeouts. Out values go through pointers to the caller's variables, so
 * callers need unsafe code, and SuppressUnmanagedCodeSecurity drops the per-call security stack
 * walk.
 */
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Native entry points of the USBXpress driver. Each returns the driver's raw status code and
/// never throws on failure.
/// </summary>
internal class SiUSBXp
{
    [DllImport("SiUSBXp.dll")]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_GetNumDevices(uint* numDevices);

    [DllImport("SiUSBXp.dll")]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_GetProductString(uint deviceNum, void* productString, uint flags);

    /// <summary>
    /// Takes no handle, so it can be set before any board is opened.
    /// </summary>
    [DllImport("SiUSBXp.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SI_SetTimeouts(uint readTimeout, uint writeTimeout);

    [DllImport("SiUSBXp.dll")]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_GetTimeouts(uint* readTimeout, uint* writeTimeout);

    /// <summary>
    /// Receives the address of the handle variable, like SI_Open, rather than the handle itself.
    /// </summary>
    [DllImport("SiUSBXp.dll")]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_Close(void** handle);

    /// <summary>
    /// bytesReturned receives the number of bytes actually read.
    /// </summary>
    [DllImport("SiUSBXp.dll")]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_Read(void* handle, void* buffer, uint bytesToRead, uint* bytesReturned);

    [DllImport("SiUSBXp.dll")]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_Write(void* handle, void* buffer, uint bytesToWrite, uint* bytesWritten);

    [DllImport("SiUSBXp.dll")]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_FlushBuffers(void* handle, byte flushTransmit, byte flushReceive);

    [DllImport("SiUSBXp.dll")]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_CheckRXQueue(void* handle, uint* numBytesInQueue, uint* queueStatus);

    [DllImport("SiUSBXp.dll")]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_Open(uint deviceNum, void** handle);
}
