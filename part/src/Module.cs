using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

/// <summary>
/// Native entry points of the USBXpress driver, bound as unmanaged methods with PreserveSig, so
/// each returns the driver's raw status code and never throws on failure.
/// </summary>
internal class Module
{
    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the per-call permission check, so callers of these
    /// methods get no stack walk.
    /// </summary>
    [DllImport("SiUSBXp.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_GetNumDevices(uint* p0);

    [DllImport("SiUSBXp.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_GetProductString(uint p0, void* p1, uint p2);

    [DllImport("SiUSBXp.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SI_SetTimeouts(uint p0, uint p1);

    [DllImport("SiUSBXp.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_GetTimeouts(uint* p0, uint* p1);

    /// <summary>
    /// Takes a pointer to the handle so the driver can update it in place.
    /// </summary>
    [DllImport("SiUSBXp.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_Close(void** p0);

    [DllImport("SiUSBXp.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_Read(void* p0, void* p1, uint p2, uint* p3);

    [DllImport("SiUSBXp.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_Write(void* p0, void* p1, uint p2, uint* p3);

    [DllImport("SiUSBXp.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_FlushBuffers(void* p0, byte p1, byte p2);

    [DllImport("SiUSBXp.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_CheckRXQueue(void* p0, uint* p1, uint* p2);

    /// <summary>
    /// Writes the new handle through the second pointer; the first argument is the device index.
    /// </summary>
    [DllImport("SiUSBXp.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern int SI_Open(uint p0, void** p1);
}
