/*
 * Checks CustomServiceProviderFactory. Services whose class carries Log must come back as Castle
 * proxies that still return the right results and print one timing report per call. Other services
 * must resolve exactly as registered, and unregistered types must give null. The second test has
 * two threads inside the same timed method at once and expects each thread to get its own report.
 */
using Castle.DynamicProxy;
using Microsoft.Extensions.DependencyInjection;
using Obrolia.Tools.Log.Attributes;
using Obrolia.Tools.Log.Factory;
using Xunit;

namespace Obrolia.Tools.Log.Tests;

public class ServiceProviderFactoryTests
{
    [Fact]
    public void ProviderTimesLogServicesAndPassesTheOthersThrough()
    {
        using var capture = new Capture();
        var plain = new Plain();
        // Clock is a class service with a Plain constructor parameter, so its proxy is a class
        // proxy and Hour must be virtual.
        var services = new ServiceCollection()
            .AddSingleton<ProxyGenerator>()
            .AddTransient<IGreeter, Greeter>()
            .AddTransient<Clock>()
            .AddSingleton(plain);
        var provider = new CustomServiceProviderFactory().CreateServiceProvider(services);

        var greeter = provider.GetRequiredService<IGreeter>();
        var clock = provider.GetRequiredService<Clock>();
        Assert.True(ProxyUtil.IsProxy(greeter));
        Assert.IsAssignableFrom<Clock>(clock);
        Assert.True(ProxyUtil.IsProxy(clock));
        Assert.Equal("Hello, Ada", greeter.Greet("Ada"));
        // Hour returns 11 plus Plain.Count's 1, which gives 12; this shows the proxied Clock
        // received a working Plain.
        Assert.Equal(12, clock.Hour());
        Assert.Same(plain, provider.GetService<Plain>());
        // Plain has no Log attribute, so the registered instance comes back unchanged and its
        // non-virtual Count is called directly.
        Assert.Equal(1, plain.Count());
        // A type that was never registered yields null from GetService rather than an exception.
        Assert.Null(provider.GetService<ServiceProviderFactoryTests>());

        var report = capture.ConsoleLines;
        Assert.Equal(2, report.Count(l => l.Contains("Full Timing Report")));
        Assert.Contains(report, l => l.StartsWith("Total execution time of Greeter.Greet : "));
        Assert.Contains(report, l => l.StartsWith("Total execution time of Clock.Hour : "));
        Assert.Equal(2, report.Count(l => l.StartsWith("Untracked time within execution : ")));
    }

    [Fact]
    public void ConcurrentCallsEachGetTheirOwnReport()
    {
        using var capture = new Capture();
        var services = new ServiceCollection().AddSingleton<ProxyGenerator>().AddSingleton<Rendezvous>();
        var rendezvous = new CustomServiceProviderFactory().CreateServiceProvider(services).GetRequiredService<Rendezvous>();

        // The barrier with two participants holds each thread until both are inside Meet, so the
        // two timed calls overlap.
        var threads = new[] { new Thread(rendezvous.Meet), new Thread(rendezvous.Meet) };
        foreach (var thread in threads) thread.Start();
        foreach (var thread in threads) thread.Join();

        var report = capture.ConsoleLines;
        // Two reports instead of one merged report show that each thread keeps its own timing
        // state.
        Assert.Equal(2, report.Count(l => l.Contains("Full Timing Report")));
        Assert.Equal(2, report.Count(l => l.StartsWith("Total execution time of Rendezvous.Meet : ")));
    }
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

[Log]
public class Clock
{
    private readonly Plain _plain;

    public Clock(Plain plain) => _plain = plain;

    public virtual int Hour() => 11 + _plain.Count();
}

/// <summary>
/// Holds both calling threads inside Meet at once.
/// </summary>
[Log]
public class Rendezvous
{
    private readonly Barrier _barrier = new Barrier(2);

    public virtual void Meet() => _barrier.SignalAndWait();
}

public class Plain
{
    public int Count() => 1;
}
