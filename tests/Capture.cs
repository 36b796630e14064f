using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

// Serilog.Log.Logger, Kernel.Instance, the timer's stack and the console are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrolia.Tools.Log.Tests;

/// <summary>
/// Points Serilog.Log.Logger and the console at lists that a test reads, until disposed.
/// </summary>
public sealed class Capture : ILogEventSink, IDisposable
{
    private readonly TextWriter _stdout = Console.Out;
    private readonly StringWriter _console = new StringWriter();

    public Capture()
    {
        Serilog.Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(this).CreateLogger();
        Console.SetOut(_console);
    }

    public List<LogEvent> Events { get; } = new List<LogEvent>();

    public string[] ConsoleLines => _console.ToString().Split(Environment.NewLine);

    public void Emit(LogEvent logEvent)
    {
        lock (Events) Events.Add(logEvent);
    }

    public void Dispose()
    {
        Console.SetOut(_stdout);
        Serilog.Log.CloseAndFlush();
    }
}
