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
        Assert.Equal(12, clock.Hour());
        Assert.Same(plain, provider.GetService<Plain>());
        Assert.Equal(1, plain.Count());
        Assert.Null(provider.GetService<ServiceProviderFactoryTests>());

        var report = capture.ConsoleLines;
        Assert.Equal(2, report.Count(l => l.Contains("Full Timing Report")));
        Assert.Contains(report, l => l.StartsWith("Total execution time of Greeter.Greet : "));
        Assert.Contains(report, l => l.StartsWith("Total execution time of Clock.Hour : "));
        Assert.Equal(2, report.Count(l => l.StartsWith("Untracked time within execution : ")));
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
    public virtual int Hour() => 12;
}

public class Plain
{
    public int Count() => 1;
}
