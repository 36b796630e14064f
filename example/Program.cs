/*
 * Runs the example from start to end. It reads appsettings.json from the binary's directory, sets
 * up logging, resolves Invoices and Shipping from Kernel.Instance, resolves an IGreeter through
 * CustomServiceProviderFactory, calls a method on each, and then flushes Serilog. Shipping.Ship
 * always throws, so Main catches the exception and prints its message before it calls Track.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Ninject;
using Ninject.Extensions.Interception;
using Ninject.Extensions.Interception.Attributes;
using Ninject.Extensions.Interception.Request;
using Obrolia.Example.Billing;
using Obrolia.Tools.Log;
using Obrolia.Tools.Log.Attributes;
using Obrolia.Tools.Log.Factory;
using Obrolia.Tools.Log.Interceptors;

namespace Obrolia.Example;

/// <summary>
/// Uses each feature of the library once; the logs go to logs/ under the working directory.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var config = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json")
            .Build();
        // Logs are written under the relative path logs, which resolves against the current
        // working directory, and every file name starts with example.
        Kernel.SetupLogging(config, "logs", "example", "Billing");

        Console.WriteLine($"Invoice total: {Kernel.Instance.Get<Invoices>().Total(100m)}");

        var shipping = Kernel.Instance.Get<Shipping>();
        try
        {
            // Ship always throws, and catching the exception lets Main go on to Track and the
            // greeter.
            shipping.Ship("nowhere");
        }
        catch (InvalidOperationException e)
        {
            Console.WriteLine($"Caught: {e.Message}");
        }
        shipping.Track(42);

        // ProxyGenerator is registered next to the service, as in every other use of
        // CustomServiceProviderFactory in these files.
        var services = new ServiceCollection()
            .AddSingleton<Castle.DynamicProxy.ProxyGenerator>()
            .AddTransient<IGreeter, Greeter>();
        var provider = new CustomServiceProviderFactory().CreateServiceProvider(services);
        Console.WriteLine(provider.GetRequiredService<IGreeter>().Greet("world"));

        // Closes and flushes the static logger, so the file sinks finish writing before Main
        // returns and anything reads the files.
        Serilog.Log.CloseAndFlush();
    }
}

/// <summary>
/// Attaches the library's LogInterceptor, for which the library has no attribute of its own.
/// </summary>
public class TraceAttribute : InterceptAttribute
{
    /// <summary>
    /// Each intercepted call builds a new LogInterceptor directly instead of resolving it from the
    /// kernel.
    /// </summary>
    public override IInterceptor CreateInterceptor(IProxyRequest request) => new LogInterceptor();
}

public class Shipping
{
    [LogError]
    public virtual void Ship(string destination) =>
        throw new InvalidOperationException($"No route to {destination}");

    [Trace]
    public virtual string Track(int parcel) => $"Parcel {parcel} is on its way";
}

public interface IGreeter
{
    string Greet(string name);
}

[Log]
public class Greeter : IGreeter
{
    public string Greet(string name) => $"Hello, {name}";
}
