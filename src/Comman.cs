/*
 * Declares the managed view of a COM plug-in manager object and connects its callbacks to .NET
 * delegates. ConManClass has no managed code: its extern members are forwarded by the runtime to
 * the COM object, and each one matches a method of an interface the class lists. For each of the
 * two outgoing interfaces there is a sink helper and an event provider. The sink helper implements
 * the interface and passes each callback on to a stored delegate. The event provider wraps the COM
 * object as a connection point container: on the first add it finds the connection point, then
 * advises one new sink per handler and keeps those sinks with their cookies. A remove unadvises
 * the matching sink, and when the last sink goes the connection point is released, so the next add
 * starts over from lookup.
 */
namespace AnalystService
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;


  /// <summary>
  /// The coclass interface: `new ConMan()` creates a ConManClass through COM activation. It carries
  /// the Guid of the default interface IPoliceMan and adds the Init and Shutdown events.
  /// </summary>
  [ComImport]
  [Guid("FD6CC32E-98B9-11D1-950D-00805F298269")]
  [CoClass(typeof(ConManClass))]
  public interface ConMan : IPoliceMan, IComponentMgt_Event
  {
  }

  // Analyst Plugin Manager
  // This class raises IComponentMgt and IComponentMgt2 events and implements IAnalystLogOut and IAnalystLicense
  [ComImportAttribute()]
  [GuidAttribute("AA8F055F-9831-11D1-950D-00805F298269")]
  [ComSourceInterfaces("AnalystService.IComponentMgt\0AnalystService.IComponentMgt2\0\0")]
  [ClassInterface(ClassInterfaceType.None)]
  [TypeLibType(TypeLibTypeFlags.FCanCreate)]
  public class ConManClass : IPoliceMan, ConMan, IComponentMgt_Event, ROTMANLib.IConMan, IAnalystLogOut, IAnalystLicense, IComponentMgt2_Event
  {
    /// <summary>
    /// Every member of ConManClass is extern with InternalCall, so there is no managed body; the
    /// runtime sends each call to the COM object through the implemented interface that declares
    /// the same name and signature. The ComSourceInterfaces string names the two outgoing
    /// interfaces, separated and ended by null characters. A failing HRESULT from any of these
    /// calls is raised as an exception rather than returned.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void Attach([MarshalAs(UnmanagedType.IUnknown)] out object ppQSD);

    /// <summary>
    /// pcItems comes back as a count. ppSAT is passed by value, so the callee can write only into
    /// memory that the caller's pointer already addresses; the IntPtr variable itself is never
    /// changed.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void Login(out uint pcItems, [Out] System.IntPtr ppSAT);

    /// <summary>
    /// The struct is marshaled to the callee and back, so fields set before the call are visible to
    /// COM and the caller's copy is overwritten on return.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void GetSecurityInfo([In, Out] ref WSINFO pWsinfo);

    /// <summary>
    /// Same shape as Login: a count comes back through the out parameter, and any item data goes to
    /// the memory that the by-value pointer addresses.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void GetISList(out uint pcWis, [Out] System.IntPtr ppWis);

    /// <summary>
    /// The marshaler turns the returned BSTR into a managed string and frees the BSTR; a null BSTR
    /// arrives as null.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void GetSystemGUK([Out(), MarshalAs(UnmanagedType.BStr)] out string pGuk);

    /// <summary>
    /// A BSTR is allocated for the call and freed afterwards; a null string is passed as a null
    /// BSTR.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void SetSystemGUK([In(), MarshalAs(UnmanagedType.BStr)] string guk);

    /// <summary>
    /// Only the one MULTI_OBJ the ref points at is copied in and back out.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void GetObjectEx([In] uint cMultiObj, [In, Out] ref ROTMANLib.MULTI_OBJ pMultiObj);

    /// <summary>
    /// The enumerator arrives wrapped in a runtime callable wrapper, which holds a COM reference
    /// until it is released or collected.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void GetEnumObjects([Out(), MarshalAs(UnmanagedType.Interface)] out ROTMANLib.IEnumObject ppEnum);

    /// <summary>
    /// Both Guids go by ref, so COM receives pointers to the caller's values; the name and object
    /// are both returned through out parameters.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void GetObject([In] ref System.Guid rclsid, [In] ref System.Guid instID, [Out(), MarshalAs(UnmanagedType.BStr)] out string instName, [Out(), MarshalAs(UnmanagedType.IUnknown)] out object pUnk);

    /// <summary>
    /// This public member implements IAnalystLogOut.OnAnalystLogout by matching its name and
    /// signature, so callers can reach it through either the class or the interface.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void OnAnalystLogout([In] uint dwTimeout, [In] uint dwPID, [In] uint dwFlags);

    /// <summary>
    /// The int result is the callee's return value, not the HRESULT.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern int IsAnalystClientRunning([In] uint dwPID, [In] int bIgnorePID, out uint pdwPID);

    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern int IsAnalystLauncherRunning();

    /// <summary>
    /// This member and the license members after it implement IAnalystLicense with the same
    /// signatures; the returned BSTR is converted and freed by the marshaler.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public virtual extern string CheckOut([In, MarshalAs(UnmanagedType.BStr)] string feature, out int daysBeforeExpired);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public virtual extern string TestCheckOut([In, MarshalAs(UnmanagedType.BStr)] string feature);

    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void CheckIn([In, MarshalAs(UnmanagedType.BStr)] string feature);

    /// <summary>
    /// Two results come back together: a numeric code through errorCode and a text through error,
    /// both for the named feature.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void GetLastLicenseError([In, MarshalAs(UnmanagedType.BStr)] string feature, out int errorCode, [Out(), MarshalAs(UnmanagedType.BStr)] out string error);

    /// <summary>
    /// Four values come back in one call; the two borrow strings arrive as converted BSTRs, null if
    /// COM returns null.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void GetLicenseDetails([Out(), MarshalAs(UnmanagedType.BStr)] out string activationID, out int IsRemote, [Out(), MarshalAs(UnmanagedType.BStr)] out string borrowStart, [Out(), MarshalAs(UnmanagedType.BStr)] out string borrowEnd);

    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void StarBorrow();

    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void EndBorrow();

    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern int QETQTRAPLicenseAvailable();

    /// <summary>
    /// These events implement IComponentMgt_Event and IComponentMgt2_Event; the runtime joins a
    /// subscription to the event provider that the event interface names.
    /// </summary>
    public virtual extern event IComponentMgt_InitEventHandler Init;
    public virtual extern event IComponentMgt_ShutdownEventHandler Shutdown;
    public virtual extern event IComponentMgt2_GetDependenciesEventHandler GetDependencies;
    public virtual extern event IComponentMgt2_GetROTRegTypeEventHandler GetROTRegType;
    public virtual extern event IComponentMgt2_IsSingletonEventHandler IsSingleton;
    public virtual extern event IComponentMgt2_GetInstNameEventHandler GetInstName;
  };

  //C# typelib helper code

  // Summary:
  //     Serves as the prototype for methods that handle the IComponentMgt::Init event.
  [ComVisible(false)]
  public delegate void IComponentMgt_InitEventHandler();

  //
  // Summary:
  //     Serves as the prototype for methods that handle the IComponentMgt::Shutdown
  //     event.
  [ComVisible(false)]
  public delegate void IComponentMgt_ShutdownEventHandler();

  /// <summary>
  /// Because this interface derives from IUnknown, declaration order fixes the vtable slots: Init
  /// comes first and Shutdown second, and COM calls them by slot.
  /// </summary>
  [ComImport]
  [Guid("BC84E572-97FC-11D1-A6C4-00805FD912CE")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IComponentMgt
  {

    [MethodImpl(MethodImplOptions.InternalCall)]
    void Init();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void Shutdown();
  };

  /// <summary>
  /// The event view of IComponentMgt: subscribing to an event of the COM object creates an
  /// IComponentMgt_EventProvider over it, whose accessors advise and unadvise the sinks.
  /// </summary>
  [ComEventInterface(typeof(IComponentMgt), typeof(IComponentMgt_EventProvider))]
  [ComVisible(false)]
  public interface IComponentMgt_Event
  {
    event IComponentMgt_InitEventHandler Init;
    event IComponentMgt_ShutdownEventHandler Shutdown;
  }

  /// <summary>
  /// COM calls back into an instance of this class. Each instance is advised separately and holds
  /// the delegate for one handler.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [TypeLibType(TypeLibTypeFlags.FHidden)]
  public sealed class IComponentMgt_SinkHelper : IComponentMgt
  {
    /// <summary>
    /// This is the cookie Advise returned for this sink; Unadvise needs it to detach exactly this
    /// sink.
    /// </summary>
    public int m_dwCookie;
    /// <summary>
    /// Only one of the two delegates is set, by the add accessor for its event; the other stays
    /// null.
    /// </summary>
    public IComponentMgt_InitEventHandler m_InitDelegate;
    public IComponentMgt_ShutdownEventHandler m_ShutdownDelegate;

    public void Init()
    {
      // COM calls every advised sink for each event. A sink created for a Shutdown handler has no
      // Init delegate, so it ignores this call.
      if (m_InitDelegate != null)
        m_InitDelegate();
    }

    public void Shutdown()
    {
      if (m_ShutdownDelegate != null)
        m_ShutdownDelegate();
    }

    /// <summary>
    /// Being internal, sinks are created only within this assembly, in practice by the event
    /// provider.
    /// </summary>
    internal IComponentMgt_SinkHelper()
    {
      m_dwCookie = 0;
      m_InitDelegate = null;
      m_ShutdownDelegate = null;
    }
  }

  /// <summary>
  /// Bridges delegate subscriptions to connection point advise and unadvise calls on one COM
  /// object; all state changes run under a lock on the provider.
  /// </summary>
  internal sealed class IComponentMgt_EventProvider : IComponentMgt_Event, IDisposable
  {
    event IComponentMgt_InitEventHandler IComponentMgt_Event.Init { add { add_Init(value); } remove { remove_Init(value); } }
    event IComponentMgt_ShutdownEventHandler IComponentMgt_Event.Shutdown { add { add_Shutdown(value); } remove { remove_Shutdown(value); } }

    /// <summary>
    /// The sink list and the connection point are either both null (before the first add, and after
    /// the last remove or Dispose) or both set.
    /// </summary>
    private System.Collections.ArrayList m_aEventSinkHelpers;
    private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
    private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

    /// <summary>
    /// Looks up the connection point for IComponentMgt's interface id. If FindConnectionPoint
    /// throws, m_ConnectionPoint stays null, so the next add tries again.
    /// </summary>
    private void Init()
    {
      Guid g = typeof(IComponentMgt).GUID;
      m_ConnectionPointContainer.FindConnectionPoint(ref g, out m_ConnectionPoint);
      // The list is created here together with the connection point, which keeps the
      // both-null-or-both-set rule.
      m_aEventSinkHelpers = new System.Collections.ArrayList();
    }

    /// <summary>
    /// Holding the lock for the whole add keeps Init, Advise and the list update atomic with
    /// respect to removes.
    /// </summary>
    public void add_Init(IComponentMgt_InitEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        // m_ConnectionPoint being null is the signal that the connection needs setting up, either
        // for the first time or again after the last remove released it.
        if (m_ConnectionPoint == null)
          Init();
        IComponentMgt_SinkHelper sinkHelper = new IComponentMgt_SinkHelper();
        // Advise runs before the delegate is stored. A callback arriving in between finds a null
        // delegate and does nothing.
        m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
        sinkHelper.m_InitDelegate = handler;
        // If Advise throws, this line is never reached, so the list never holds a sink without a
        // cookie.
        m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Searches for the first sink whose Init delegate equals the handler. Delegate equality
    /// compares target and method, so if handler h was added twice, one remove takes out one sink
    /// and the other still fires.
    /// </summary>
    public void remove_Init(IComponentMgt_InitEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (m_aEventSinkHelpers != null)
        {
          int cEventSinkHelpers = m_aEventSinkHelpers.Count;
          for (int i = 0; i < cEventSinkHelpers; i++)
          {
            IComponentMgt_SinkHelper sinkHelper = (IComponentMgt_SinkHelper)m_aEventSinkHelpers[i];
            // Sinks made for Shutdown have a null Init delegate and are skipped here.
            if ((sinkHelper.m_InitDelegate != null) && sinkHelper.m_InitDelegate.Equals(handler))
            {
              // The loop breaks right after RemoveAt, so the shifted indexes are never read.
              m_aEventSinkHelpers.RemoveAt(i);
              m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
              // cEventSinkHelpers was counted before the removal, so 1 means the list is now
              // empty. For example, with one Init sink and one Shutdown sink the count is 2, and
              // removing the Init handler keeps the connection point open for the Shutdown sink.
              if (cEventSinkHelpers == 1)
              {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
              }
              break;
            }
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Shares the list and connection point with the Init accessors, so sinks for both events count
    /// together toward the last-sink release.
    /// </summary>
    public void add_Shutdown(IComponentMgt_ShutdownEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (m_ConnectionPoint == null)
          Init();
        IComponentMgt_SinkHelper sinkHelper = new IComponentMgt_SinkHelper();
        m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
        sinkHelper.m_ShutdownDelegate = handler;
        m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Works like remove_Init, matching on the Shutdown delegate instead.
    /// </summary>
    public void remove_Shutdown(IComponentMgt_ShutdownEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (m_aEventSinkHelpers != null)
        {
          int cEventSinkHelpers = m_aEventSinkHelpers.Count;
          for (int i = 0; i < cEventSinkHelpers; i++)
          {
            IComponentMgt_SinkHelper sinkHelper = (IComponentMgt_SinkHelper)m_aEventSinkHelpers[i];
            if ((sinkHelper.m_ShutdownDelegate != null) && sinkHelper.m_ShutdownDelegate.Equals(handler))
            {
              m_aEventSinkHelpers.RemoveAt(i);
              m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
              if (cEventSinkHelpers == 1)
              {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
              }
              break;
            }
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// The cast throws InvalidCastException if the object does not expose
    /// IConnectionPointContainer. Nothing is connected until the first add.
    /// </summary>
    public IComponentMgt_EventProvider(object container)
    {
      m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
    }

    /// <summary>
    /// Unadvises every sink still advised and releases the connection point, as the last remove
    /// does, then suppresses finalization.
    /// </summary>
    public void Dispose()
    {
      lock (this)
        if (m_ConnectionPoint != null)
        {
          foreach (IComponentMgt_SinkHelper sinkHelper in m_aEventSinkHelpers)
            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
          System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
          m_ConnectionPoint = null;
          m_aEventSinkHelpers = null;
        }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// ComConversionLoss marks that some type information was lost when this interface was imported.
  /// The declaration order below fixes its four vtable slots.
  /// </summary>
  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("A2413B62-326C-11D4-80E1-00C04F232018")]
  [ComConversionLoss]
  public interface IComponentMgt2
  {
    /// <summary>
    /// ppComp is passed by value, so results can only be written into memory that the pointer
    /// already addresses.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetDependencies(out uint pcItems, [Out] System.IntPtr ppComp);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetROTRegType(out uint pRegType);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void IsSingleton(out uint pSFlag);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetInstName([Out, MarshalAs(UnmanagedType.BStr)] out string pInstanceName);
  }

  //
  // Summary:
  //     Serves as the prototype for methods that handle the IComponentMgt2::GetDependencies
  //     event.
  [ComVisible(false)]
  public delegate void IComponentMgt2_GetDependenciesEventHandler(out uint pcItems, [Out] System.IntPtr ppComp);

  //
  // Summary:
  //     Serves as the prototype for methods that handle the IComponentMgt2::GetInstName
  //     event.
  [ComVisible(false)]
  public delegate void IComponentMgt2_GetInstNameEventHandler([MarshalAs(UnmanagedType.BStr)] out string pInstanceName);

  //
  // Summary:
  //     Serves as the prototype for methods that handle the IComponentMgt2::GetROTRegType
  //     event.
  [ComVisible(false)]
  public delegate void IComponentMgt2_GetROTRegTypeEventHandler(out uint pRegType);

  /// <summary>
  /// All four delegate types match their interface methods, so a handler supplies the out values
  /// that go back to COM.
  /// </summary>
  [ComVisible(false)]
  public delegate void IComponentMgt2_IsSingletonEventHandler(out uint pSFlag);

  /// <summary>
  /// The event view of IComponentMgt2, one event per method, served by IComponentMgt2_EventProvider.
  /// </summary>
  [ComEventInterface(typeof(IComponentMgt2), typeof(IComponentMgt2_EventProvider))]
  [ComVisible(false)]
  public interface IComponentMgt2_Event
  {
    event IComponentMgt2_GetDependenciesEventHandler GetDependencies;
    event IComponentMgt2_GetROTRegTypeEventHandler GetROTRegType;
    event IComponentMgt2_IsSingletonEventHandler IsSingleton;
    event IComponentMgt2_GetInstNameEventHandler GetInstName;
  }

  /// <summary>
  /// Forwards the four IComponentMgt2 calls to delegates; the add accessor sets at most one of them
  /// per instance.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [TypeLibType(TypeLibTypeFlags.FHidden)]
  public sealed class IComponentMgt2_SinkHelper : IComponentMgt2
  {
    public int m_dwCookie;
    public IComponentMgt2_GetDependenciesEventHandler m_GetDependenciesDelegate;
    public IComponentMgt2_GetInstNameEventHandler m_GetInstNameDelegate;
    public IComponentMgt2_GetROTRegTypeEventHandler m_GetROTRegTypeDelegate;
    public IComponentMgt2_IsSingletonEventHandler m_IsSingletonDelegate;

    public void GetDependencies(out uint pcItems, IntPtr ppComp)
    {
      // The out value is zeroed first, so a sink without this delegate answers 0 items and leaves
      // ppComp's memory untouched.
      pcItems = 0;
      if (m_GetDependenciesDelegate != null)
        m_GetDependenciesDelegate(out pcItems, ppComp);
    }

    public void GetROTRegType(out uint pRegType)
    {
      // A sink without a handler reports 0.
      pRegType = 0;
      if (m_GetROTRegTypeDelegate != null)
        m_GetROTRegTypeDelegate(out pRegType);
    }

    public void IsSingleton(out uint pSFlag)
    {
      // A sink without a handler reports 0.
      pSFlag = 0;
      if (m_IsSingletonDelegate != null)
        m_IsSingletonDelegate(out pSFlag);
    }

    public void GetInstName(out string pInstanceName)
    {
      // A sink without a handler returns null, which is marshaled as a null BSTR.
      pInstanceName = null;
      if (m_GetInstNameDelegate != null)
        m_GetInstNameDelegate(out pInstanceName);
    }

    internal IComponentMgt2_SinkHelper()
    {
      m_dwCookie = 0;
      m_GetDependenciesDelegate = null;
      m_GetROTRegTypeDelegate = null;
      m_IsSingletonDelegate = null;
      m_GetInstNameDelegate = null;
    }
  }

  /// <summary>
  /// Uses the same pattern as IComponentMgt_EventProvider: all four event kinds share one sink list
  /// and one connection point.
  /// </summary>
  internal sealed class IComponentMgt2_EventProvider : IComponentMgt2_Event, IDisposable
  {
    event IComponentMgt2_GetDependenciesEventHandler IComponentMgt2_Event.GetDependencies { add { add_GetDependencies(value); } remove { remove_GetDependencies(value); } }
    event IComponentMgt2_GetROTRegTypeEventHandler IComponentMgt2_Event.GetROTRegType { add { add_GetROTRegType(value); } remove { remove_GetROTRegType(value); } }
    event IComponentMgt2_IsSingletonEventHandler IComponentMgt2_Event.IsSingleton { add { add_IsSingleton(value); } remove { remove_IsSingleton(value); } }
    event IComponentMgt2_GetInstNameEventHandler IComponentMgt2_Event.GetInstName { add { add_GetInstName(value); } remove { remove_GetInstName(value); } }

    private System.Collections.ArrayList m_aEventSinkHelpers;
    private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
    private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

    /// <summary>
    /// The connection point id is IComponentMgt2's interface id. A lookup failure leaves the
    /// provider unconnected, so the next add retries.
    /// </summary>
    private void Init()
    {
      Guid g = typeof(IComponentMgt2).GUID;
      m_ConnectionPointContainer.FindConnectionPoint(ref g, out m_ConnectionPoint);
      m_aEventSinkHelpers = new System.Collections.ArrayList();
    }

    /// <summary>
    /// Lazily connects, advises a new sink into its cookie, then stores the handler under the
    /// provider lock.
    /// </summary>
    public void add_GetDependencies(IComponentMgt2_GetDependenciesEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (m_ConnectionPoint == null)
          Init();
        IComponentMgt2_SinkHelper sinkHelper = new IComponentMgt2_SinkHelper();
        m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
        sinkHelper.m_GetDependenciesDelegate = handler;
        m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Removes the first sink holding an equal GetDependencies delegate and unadvises it by its
    /// cookie.
    /// </summary>
    public void remove_GetDependencies(IComponentMgt2_GetDependenciesEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (m_aEventSinkHelpers != null)
        {
          int cEventSinkHelpers = m_aEventSinkHelpers.Count;
          for (int i = 0; i < cEventSinkHelpers; i++)
          {
            IComponentMgt2_SinkHelper sinkHelper = (IComponentMgt2_SinkHelper)m_aEventSinkHelpers[i];
            if ((sinkHelper.m_GetDependenciesDelegate != null) && sinkHelper.m_GetDependenciesDelegate.Equals(handler))
            {
              m_aEventSinkHelpers.RemoveAt(i);
              m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
              // The count is taken before removal. For example, with three sinks of mixed kinds,
              // removing one leaves two and the connection stays open; only removing the sole
              // remaining sink releases it.
              if (cEventSinkHelpers == 1)
              {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
              }
              break;
            }
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same steps as add_GetDependencies, filling the GetROTRegType slot instead.
    /// </summary>
    public void add_GetROTRegType(IComponentMgt2_GetROTRegTypeEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (m_ConnectionPoint == null)
          Init();
        IComponentMgt2_SinkHelper sinkHelper = new IComponentMgt2_SinkHelper();
        m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
        sinkHelper.m_GetROTRegTypeDelegate = handler;
        m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Skips sinks whose GetROTRegType delegate is null, that is, sinks advised for the other three
    /// events.
    /// </summary>
    public void remove_GetROTRegType(IComponentMgt2_GetROTRegTypeEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (m_aEventSinkHelpers != null)
        {
          int cEventSinkHelpers = m_aEventSinkHelpers.Count;
          for (int i = 0; i < cEventSinkHelpers; i++)
          {
            IComponentMgt2_SinkHelper sinkHelper = (IComponentMgt2_SinkHelper)m_aEventSinkHelpers[i];
            if ((sinkHelper.m_GetROTRegTypeDelegate != null) && sinkHelper.m_GetROTRegTypeDelegate.Equals(handler))
            {
              m_aEventSinkHelpers.RemoveAt(i);
              m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
              if (cEventSinkHelpers == 1)
              {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
              }
              break;
            }
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same steps as add_GetDependencies, filling the IsSingleton slot.
    /// </summary>
    public void add_IsSingleton(IComponentMgt2_IsSingletonEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (m_ConnectionPoint == null)
          Init();
        IComponentMgt2_SinkHelper sinkHelper = new IComponentMgt2_SinkHelper();
        m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
        sinkHelper.m_IsSingletonDelegate = handler;
        m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Removes one matching IsSingleton sink per call and releases the connection point when it was
    /// the last sink of any kind.
    /// </summary>
    public void remove_IsSingleton(IComponentMgt2_IsSingletonEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (m_aEventSinkHelpers != null)
        {
          int cEventSinkHelpers = m_aEventSinkHelpers.Count;
          for (int i = 0; i < cEventSinkHelpers; i++)
          {
            IComponentMgt2_SinkHelper sinkHelper = (IComponentMgt2_SinkHelper)m_aEventSinkHelpers[i];
            if ((sinkHelper.m_IsSingletonDelegate != null) && sinkHelper.m_IsSingletonDelegate.Equals(handler))
            {
              m_aEventSinkHelpers.RemoveAt(i);
              m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
              if (cEventSinkHelpers == 1)
              {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
              }
              break;
            }
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same steps as add_GetDependencies, filling the GetInstName slot.
    /// </summary>
    public void add_GetInstName(IComponentMgt2_GetInstNameEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (m_ConnectionPoint == null)
          Init();
        IComponentMgt2_SinkHelper sinkHelper = new IComponentMgt2_SinkHelper();
        m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
        sinkHelper.m_GetInstNameDelegate = handler;
        m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Removes one matching GetInstName sink per call; a handler that was never added leaves
    /// everything unchanged.
    /// </summary>
    public void remove_GetInstName(IComponentMgt2_GetInstNameEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (m_aEventSinkHelpers != null)
        {
          int cEventSinkHelpers = m_aEventSinkHelpers.Count;
          for (int i = 0; i < cEventSinkHelpers; i++)
          {
            IComponentMgt2_SinkHelper sinkHelper = (IComponentMgt2_SinkHelper)m_aEventSinkHelpers[i];
            if ((sinkHelper.m_GetInstNameDelegate != null) && sinkHelper.m_GetInstNameDelegate.Equals(handler))
            {
              m_aEventSinkHelpers.RemoveAt(i);
              m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
              if (cEventSinkHelpers == 1)
              {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
              }
              break;
            }
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// The cast fails at once if the object is not a connection point container; the connection is
    /// made later, on the first add.
    /// </summary>
    public IComponentMgt2_EventProvider(object container)
    {
      m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
    }

    /// <summary>
    /// Unadvises every sink still advised and releases the connection point, then suppresses
    /// finalization.
    /// </summary>
    public void Dispose()
    {
      lock (this)
        if (m_ConnectionPoint != null)
        {
          foreach (IComponentMgt2_SinkHelper sinkHelper in m_aEventSinkHelpers)
            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
          System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
          m_ConnectionPoint = null;
          m_aEventSinkHelpers = null;
        }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// An IUnknown-based interface, so declaration order fixes the three vtable slots; ConManClass
  /// implements it with matching extern members.
  /// </summary>
  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("8E356054-9B0D-4403-BF71-42CD79C0E5EF")]
  public interface IAnalystLogOut
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    void OnAnalystLogout([In] uint dwTimeout, [In] uint dwPID, [In] uint dwFlags);

    /// <summary>
    /// Returns the callee's int result directly; pdwPID carries a second result back.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    int IsAnalystClientRunning([In] uint dwPID, [In] int bIgnorePID, out uint pdwPID);

    [MethodImpl(MethodImplOptions.InternalCall)]
    int IsAnalystLauncherRunning();
  }

  // Analyst Plugin Manager License
  // This interface declares checkout/ checkin and other license/borrow related methods
  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("C63F2DED-8130-4B32-AFF9-5A092339DD31")]
  public interface IAnalystLicense
  {
    /// <summary>
    /// Declaration order fixes the eight vtable slots, so adding or reordering members here shifts
    /// every later slot that COM relies on.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string CheckOut([In, MarshalAs(UnmanagedType.BStr)] string feature, [Out] out int daysBeforeExpired);
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string TestCheckOut([In, MarshalAs(UnmanagedType.BStr)] string feature);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void CheckIn([In, MarshalAs(UnmanagedType.BStr)] string feature);

    /// <summary>
    /// Takes a feature name and returns the code and text as separate out values.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetLastLicenseError([In, MarshalAs(UnmanagedType.BStr)] string feature, [Out] out int errorCode, [Out, MarshalAs(UnmanagedType.BStr)] out string error);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetLicenseDetails([Out, MarshalAs(UnmanagedType.BStr)] out string activationID, [Out] out int IsRemote, [Out, MarshalAs(UnmanagedType.BStr)] out string borrowStart, [Out, MarshalAs(UnmanagedType.BStr)] out string borrowEnd);

    /// <summary>
    /// Takes no arguments and returns nothing; any failure comes back as an exception from the
    /// HRESULT.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void StarBorrow();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void EndBorrow();

    /// <summary>
    /// The int is the callee's return value; a failing HRESULT is raised as an exception instead.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    int QETQTRAPLicenseAvailable();
  }
}
