/*
 * Runs the event providers over the stand-in manager in stubs/, each created from its event
 * interface's ComEventInterface attribute as the runtime creates it.
 */
namespace AnalystService.Tests
{
  using System;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using Xunit;

  public class EventProviderTests
  {
    /// <summary>
    /// xUnit builds a new instance of the class for every fact, so each test gets a fresh manager
    /// whose cookies start at 1 and whose AskedIids list starts empty; the cookie and lookup-count
    /// assertions rely on that.
    /// </summary>
    private readonly PluginManager.Manager manager = new PluginManager.Manager();

    /// <summary>
    /// Creates the provider that the event interface T names, over the stand-in manager.
    /// </summary>
    private T Events<T>()
    {
      Type provider = typeof(T).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
      // NonPublic is in the binding flags so that a provider constructor that is not public is
      // still found.
      return (T)Activator.CreateInstance(provider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { manager }, null);
    }

    [Fact]
    public void InitAndShutdownReachOnlyTheirOwnHandler()
    {
      IComponentMgt_Event events = Events<IComponentMgt_Event>();
      int inits = 0, shutdowns = 0;
      events.Init += () => inits++;
      events.Shutdown += () => shutdowns++;

      manager.RaiseInit();
      Assert.Equal((1, 0), (inits, shutdowns));
      manager.RaiseShutdown();
      Assert.Equal((1, 1), (inits, shutdowns));
      // Two handlers were added but only one lookup is recorded, so the provider asks for the
      // connection point once and then keeps using it.
      Assert.Equal(new[] { typeof(IComponentMgt).GUID }, manager.AskedIids);
    }

    [Fact]
    public void RemoveUnadvisesExactlyThatHandlersCookie()
    {
      IComponentMgt_Event events = Events<IComponentMgt_Event>();
      string fired = "";
      IComponentMgt_InitEventHandler first = () => fired += "first ";
      IComponentMgt_InitEventHandler second = () => fired += "second ";
      events.Init += first;
      events.Init += second;

      // The first handler took cookie 1 and the second took cookie 2, so removing the second must
      // leave only cookie 1.
      events.Init -= second;
      Assert.Equal(new[] { 1 }, manager.ComponentMgt.Cookies);
      // A delegate that was never added, and a removal from Shutdown with nothing subscribed, must
      // neither throw nor unadvise anything.
      events.Init -= () => fired += "never added ";
      events.Shutdown -= () => { };
      Assert.Equal(new[] { 1 }, manager.ComponentMgt.Cookies);
      manager.RaiseInit();
      Assert.Equal("first ", fired);
    }

    [Fact]
    public void QueriesReturnTheirHandlersValuesAndOtherSinksAnswerNothing()
    {
      IComponentMgt2_Event queries = Events<IComponentMgt2_Event>();
      queries.GetDependencies += (out uint count, IntPtr items) => count = 3;
      queries.GetROTRegType += (out uint regType) => regType = 2;
      queries.IsSingleton += (out uint flag) => flag = 1;
      queries.GetInstName += (out string name) => name = "instance";

      // Each handler is advised as its own sink with cookies 1 to 4, and Ask answers in cookie
      // order. A sink whose query has no handler leaves its out value at 0 or null.
      Assert.Equal(new uint[] { 3, 0, 0, 0 }, manager.GetDependencies());
      Assert.Equal(new uint[] { 0, 2, 0, 0 }, manager.GetROTRegType());
      Assert.Equal(new uint[] { 0, 0, 1, 0 }, manager.IsSingleton());
      Assert.Equal(new[] { null, null, null, "instance" }, manager.GetInstName());
      Assert.Equal(new[] { typeof(IComponentMgt2).GUID }, manager.AskedIids);
    }

    [Fact]
    public void FailedLookupThrowsFromAddAndTheNextAddRetries()
    {
      IComponentMgt_Event events = Events<IComponentMgt_Event>();
      manager.FailNextLookup = true;

      // The failed lookup's COMException comes out of the += itself, and no sink is advised.
      Assert.Throws<COMException>(() => events.Shutdown += () => { });
      Assert.Equal(0, manager.ComponentMgt.SinkCount);
      bool fired = false;
      events.Init += () => fired = true;
      manager.RaiseInit();
      Assert.True(fired);
      // One lookup failed and one was retried by the next add, so two interface ids are recorded.
      Assert.Equal(2, manager.AskedIids.Count);
    }
  }
}
