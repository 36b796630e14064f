/*
 * Checks the file layout from Kernel.SetupLogging. A debug file takes every event, an error file
 * takes only errors, and a domain file takes events from the domain's namespace when a domain is
 * given. Each test uses a fresh temp directory and flushes Serilog before reading the files. The
 * second test runs the example's Main with the working directory moved into that temp directory.
 */
using Microsoft.Extensions.Configuration;
using Obrolia.Tools.Log.Tests.Billing;
using Xunit;

namespace Obrolia.Tools.Log.Tests;

public class SetupLoggingTests
{
    [Theory]
    [InlineData("Billing")]
    [InlineData(null)]
    public void SetupLoggingSplitsEventsAcrossTheThreeFiles(string domain)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var config = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
        // A null domain calls the overload without one, so the invoice event must not reach any
        // domain file.
        if (domain == null)
        {
            Kernel.SetupLogging(config, dir, "app");
        }
        else
        {
            Kernel.SetupLogging(config, dir, "app", domain);
        }

        // Invoice sits in a Billing namespace and logs without its own context, while the error
        // below is logged from outside any Billing namespace.
        new Invoice().Issue();
        Serilog.Log.Error("Parcel lost");
        Serilog.Log.CloseAndFlush();

        var debug = Read(dir, "app_debug_*.log");
        var error = Read(dir, "app_error_*.log");
        // Every file that is neither the debug nor the error file counts as domain output; with no
        // domain there is none, and the string is empty.
        var domainLog = string.Concat(Directory.GetFiles(dir).Where(f => !f.Contains("_debug_") && !f.Contains("_error_")).Select(File.ReadAllText));
        Assert.Contains("Writing logs to " + Path.Combine(dir, "app_debug_.log"), debug);
        Assert.Contains("Invoice issued", debug);
        Assert.Contains("Parcel lost", debug);
        Assert.DoesNotContain("Invoice issued", error);
        Assert.Contains("Parcel lost", error);
        Assert.Equal(domain != null, domainLog.Contains("Invoice issued"));
        Assert.DoesNotContain("Parcel lost", domainLog);
    }

    [Fact]
    public void ExampleRunsEachJobAndLeavesTheThreeLogFiles()
    {
        var previous = Directory.GetCurrentDirectory();
        var dir = Directory.CreateTempSubdirectory().FullName;
        using var capture = new Capture();
        // Main resolves logs against the current directory, so that directory is moved here and
        // restored in finally even if Main throws.
        Directory.SetCurrentDirectory(dir);
        try
        {
            Obrolia.Example.Program.Main();
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
        }

        var console = string.Join("\n", capture.ConsoleLines);
        Assert.Equal(2, capture.ConsoleLines.Count(l => l.Contains("Full Timing Report")));
        Assert.Contains("Tax : ", console);
        Assert.Contains("Caught: No route to nowhere", console);
        var logs = Path.Combine(dir, "logs");
        Assert.Contains("Begin Method", Read(logs, "example_debug_*.log"));
        Assert.Contains("Error at Method", Read(logs, "example_error_*.log"));
        Assert.Contains("Invoice total", Read(logs, "example_Billing_*.log"));
    }

    /// <summary>
    /// Single fails the test unless exactly one file matches the pattern.
    /// </summary>
    private static string Read(string dir, string pattern) => File.ReadAllText(Directory.GetFiles(dir, pattern).Single());
}
