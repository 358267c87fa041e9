/*
 * Stand-in for the ROTMANLib type library's interop, an outside library that can't be had here.
 * It declares only what AnalystService uses: IConMan, whose three methods ConManClass implements
 * with its extern members, and the types those methods and WSINFO name. The Guid is this
 * stand-in's own, not the type library's.
 */
namespace ROTMANLib
{
  using System.Runtime.InteropServices;

  /// <summary>
  /// An IUnknown-based interface, so declaration order fixes the three vtable slots; the methods
  /// match ConManClass's GetObjectEx, GetEnumObjects and GetObject.
  /// </summary>
  [ComImport]
  [Guid("5B0E3A9C-3C1F-4E57-9D2A-6F1C8B7E4D21")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IConMan
  {
    void GetObjectEx([In] uint cMultiObj, [In, Out] ref ROTMANLib.MULTI_OBJ pMultiObj);

    void GetEnumObjects([Out(), MarshalAs(UnmanagedType.Interface)] out ROTMANLib.IEnumObject ppEnum);

    void GetObject([In] ref System.Guid rclsid, [In] ref System.Guid instID, [Out(), MarshalAs(UnmanagedType.BStr)] out string instName, [Out(), MarshalAs(UnmanagedType.IUnknown)] out object pUnk);
  }

  /// <summary>
  /// The running-object enumerator that GetEnumObjects returns; no member of it is called here.
  /// </summary>
  public interface IEnumObject
  {
  }

  /// <summary>
  /// The record GetObjectEx copies in and back out by ref; no field of it is read here.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 4)]
  public struct MULTI_OBJ
  {
  }

  /// <summary>
  /// The type of WSINFO.exportFlag; no value of it is named here.
  /// </summary>
  public enum EXPORT_FLAG
  {
  }
}
