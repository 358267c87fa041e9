/*
 * Subscribes to the plug-in manager's callbacks through the library's event providers, over the
 * stand-in manager in stubs/. On Windows the runtime creates the provider when a caller subscribes
 * to an event of the COM object; here the example does that part itself, from the event
 * interface's ComEventInterface attribute.
 */
namespace Example
{
  using System;
  using System.Reflection;
  using System.Runtime.InteropServices;

  public static class Program
  {
    /// <summary>
    /// Creates the event provider that the event interface T names, over the given container, as
    /// the runtime does.
    /// </summary>
    private static T Events<T>(object container)
    {
      Type provider = typeof(T).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
      return (T)Activator.CreateInstance(provider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { container }, null);
    }

    /// <summary>
    /// Subscribes Init and Shutdown handlers and three IComponentMgt2 handlers, lets the stand-in
    /// call them, prints what each side saw, then removes one handler while another remains.
    /// </summary>
    public static void Main()
    {
      PluginManager.Manager manager = new PluginManager.Manager();

      AnalystService.IComponentMgt_Event events = Events<AnalystService.IComponentMgt_Event>(manager);
      AnalystService.IComponentMgt_InitEventHandler onInit = () => Console.WriteLine("Init handler: Init received");
      events.Init += onInit;
      events.Shutdown += () => Console.WriteLine("Shutdown handler: Shutdown received");
      manager.RaiseInit();
      manager.RaiseShutdown();

      AnalystService.IComponentMgt2_Event queries = Events<AnalystService.IComponentMgt2_Event>(manager);
      queries.GetInstName += (out string name) => name = "Analyst example";
      queries.GetROTRegType += (out uint regType) => regType = 2;
      queries.IsSingleton += (out uint flag) => flag = 1;
      Console.WriteLine("Manager got instance names: " + string.Join(", ", manager.GetInstName().ConvertAll(n => n ?? "(null)")));
      Console.WriteLine("Manager got ROT registration types: " + string.Join(", ", manager.GetROTRegType()));
      Console.WriteLine("Manager got singleton flags: " + string.Join(", ", manager.IsSingleton()));

      events.Init -= onInit;
      Console.WriteLine("IComponentMgt sinks after removing the Init handler: " + manager.ComponentMgt.SinkCount);
    }
  }
}
