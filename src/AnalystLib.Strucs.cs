/*
 * Defines the WSINFO record that IPoliceMan.GetSecurityInfo reads and fills in place; its
 * sequential 4-byte-packed layout must match the native struct field by field.
 */
using System;
using System.Runtime.InteropServices;

namespace AnalystService
{
    #region WSINFO (Remote)
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct WSINFO
    {
        [MarshalAs(UnmanagedType.BStr)]
        public String isName;
        [MarshalAs(UnmanagedType.BStr)]
        public String guk;
        [ComAliasName("ROTMANLib.EXPORT_FLAG")]
        public ROTMANLib.EXPORT_FLAG exportFlag;
    };
    #endregion
}
