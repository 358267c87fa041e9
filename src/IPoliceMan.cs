/*
 * Declares a COM interface bound through IUnknown, where calls go by vtable slot in declaration
 * order, so reordering these methods would invoke the wrong native function.
 */
using System;
using System.Runtime.InteropServices;

namespace AnalystService
{
    #region IPoliceMan (Remote)

    [ComImport,
    Guid("FD6CC32E-98B9-11D1-950D-00805F298269"),
    ComConversionLoss,
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPoliceMan
    {
        void Attach([MarshalAs(UnmanagedType.IUnknown)] out object ppQSD);
        /// <summary>
        /// ppSAT is passed by value, so the callee can only fill memory the caller already points
        /// it at.
        /// </summary>
        void Login(out UInt32 pcItems, [Out] IntPtr ppSAT);
        void GetSecurityInfo([In, Out] ref WSINFO pWsinfo);
        void GetISList(out UInt32 pcWis, [Out] IntPtr ppWis);
        void GetSystemGUK([MarshalAs(UnmanagedType.BStr)] out string pGuk);
        void SetSystemGUK([In, MarshalAs(UnmanagedType.BStr)] string guk);
    }

    #endregion
}
