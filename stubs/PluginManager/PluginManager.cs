/*
 * Stand-in for the plug-in manager's connection points. The manager is a COM server that is not on
 * these machines; this class takes its place as the connection point container the event providers
 * are created over. It serves the connection points of IComponentMgt and IComponentMgt2, keeps the
 * sinks advised on each under their cookies, and calls those sinks the way the manager would. What
 * it reports back comes from the sinks.
 */
namespace PluginManager
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Answers FindConnectionPoint for IComponentMgt and IComponentMgt2, and raises their calls on
  /// every sink advised there.
  /// </summary>
  public sealed class Manager : System.Runtime.InteropServices.ComTypes.IConnectionPointContainer
  {
    /// <summary>
    /// CONNECT_E_NOCONNECTION, the HRESULT for an interface with no connection point and for a
    /// cookie that is not advised.
    /// </summary>
    internal const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

    /// <summary>
    /// The connection point for IComponentMgt, whose sinks receive Init and Shutdown.
    /// </summary>
    public ConnectionPoint ComponentMgt { get; } = new ConnectionPoint();

    /// <summary>
    /// The connection point for IComponentMgt2, whose sinks answer the four queries.
    /// </summary>
    public ConnectionPoint ComponentMgt2 { get; } = new ConnectionPoint();

    /// <summary>
    /// Every interface id FindConnectionPoint was asked for, in order.
    /// </summary>
    public System.Collections.Generic.List<Guid> AskedIids { get; } = new System.Collections.Generic.List<Guid>();

    /// <summary>
    /// When set, the next FindConnectionPoint fails as it does for an unknown interface, as a
    /// manager that cannot serve the lookup at that moment would; the flag then clears.
    /// </summary>
    public bool FailNextLookup { get; set; }

    /// <summary>
    /// Hands out the connection point for the two served interfaces and throws
    /// CONNECT_E_NOCONNECTION for any other.
    /// </summary>
    public void FindConnectionPoint(ref Guid riid, out System.Runtime.InteropServices.ComTypes.IConnectionPoint ppCP)
    {
      AskedIids.Add(riid);
      bool fail = FailNextLookup;
      FailNextLookup = false;
      if (!fail && riid == typeof(AnalystService.IComponentMgt).GUID)
        ppCP = ComponentMgt;
      else if (!fail && riid == typeof(AnalystService.IComponentMgt2).GUID)
        ppCP = ComponentMgt2;
      else
        throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
    }

    public void EnumConnectionPoints(out System.Runtime.InteropServices.ComTypes.IEnumConnectionPoints ppEnum)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Calls Init on every advised IComponentMgt sink.
    /// </summary>
    public void RaiseInit()
    {
      foreach (AnalystService.IComponentMgt sink in ComponentMgt.Sinks)
        sink.Init();
    }

    /// <summary>
    /// Calls Shutdown on every advised IComponentMgt sink.
    /// </summary>
    public void RaiseShutdown()
    {
      foreach (AnalystService.IComponentMgt sink in ComponentMgt.Sinks)
        sink.Shutdown();
    }

    /// <summary>
    /// Asks every IComponentMgt2 sink for its dependency count; no item memory is handed over.
    /// </summary>
    public System.Collections.Generic.List<uint> GetDependencies()
    {
      return Ask(sink => { sink.GetDependencies(out uint count, IntPtr.Zero); return count; });
    }

    /// <summary>
    /// Asks every IComponentMgt2 sink for its running object table registration type.
    /// </summary>
    public System.Collections.Generic.List<uint> GetROTRegType()
    {
      return Ask(sink => { sink.GetROTRegType(out uint regType); return regType; });
    }

    /// <summary>
    /// Asks every IComponentMgt2 sink whether it is a singleton.
    /// </summary>
    public System.Collections.Generic.List<uint> IsSingleton()
    {
      return Ask(sink => { sink.IsSingleton(out uint flag); return flag; });
    }

    /// <summary>
    /// Asks every IComponentMgt2 sink for its instance name.
    /// </summary>
    public System.Collections.Generic.List<string> GetInstName()
    {
      return Ask(sink => { sink.GetInstName(out string name); return name; });
    }

    /// <summary>
    /// Puts one query to every advised IComponentMgt2 sink and collects the answers in cookie order.
    /// </summary>
    private System.Collections.Generic.List<T> Ask<T>(Func<AnalystService.IComponentMgt2, T> query)
    {
      var answers = new System.Collections.Generic.List<T>();
      foreach (AnalystService.IComponentMgt2 sink in ComponentMgt2.Sinks)
        answers.Add(query(sink));
      return answers;
    }
  }

  /// <summary>
  /// One connection point: Advise keeps a sink under a new cookie, Unadvise removes exactly that
  /// cookie.
  /// </summary>
  public sealed class ConnectionPoint : System.Runtime.InteropServices.ComTypes.IConnectionPoint
  {
    private readonly System.Collections.Generic.SortedDictionary<int, object> m_Sinks = new System.Collections.Generic.SortedDictionary<int, object>();
    private int m_LastCookie;

    /// <summary>
    /// The advised sinks, in cookie order.
    /// </summary>
    public System.Collections.Generic.IEnumerable<object> Sinks => m_Sinks.Values;

    /// <summary>
    /// The cookies of the advised sinks, in order.
    /// </summary>
    public System.Collections.Generic.IEnumerable<int> Cookies => m_Sinks.Keys;

    /// <summary>
    /// The number of advised sinks.
    /// </summary>
    public int SinkCount => m_Sinks.Count;

    public void Advise(object pUnkSink, out int pdwCookie)
    {
      pdwCookie = ++m_LastCookie;
      m_Sinks.Add(pdwCookie, pUnkSink);
    }

    /// <summary>
    /// A cookie that is not advised is refused with CONNECT_E_NOCONNECTION.
    /// </summary>
    public void Unadvise(int dwCookie)
    {
      if (!m_Sinks.Remove(dwCookie))
        throw new COMException("Cookie " + dwCookie + " is not advised", Manager.CONNECT_E_NOCONNECTION);
    }

    public void GetConnectionInterface(out Guid pIID)
    {
      throw new NotImplementedException();
    }

    public void GetConnectionPointContainer(out System.Runtime.InteropServices.ComTypes.IConnectionPointContainer ppCPC)
    {
      throw new NotImplementedException();
    }

    public void EnumConnections(out System.Runtime.InteropServices.ComTypes.IEnumConnections ppEnum)
    {
      throw new NotImplementedException();
    }
  }
}
