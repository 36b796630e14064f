/*
 * Checks, through objects resolved from Kernel.Instance, that the library's attributes work on
 * Ninject proxies. LogError must log and rethrow, LogTimer must return the result and print a
 * timing report, nested timers must share one report, and a caller's own InterceptAttribute must
 * be able to run LogInterceptor. Each test opens a Capture first, so its events and console output
 * land in lists the test can read. Intercepted members are virtual, except on Account, which is
 * reached only through its interface.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Ninject;
using Ninject.Extensions.Interception;
using Ninject.Extensions.Interception.Attributes;
using Ninject.Extensions.Interception.Request;
using Obrolia.Tools.Log.Attributes;
using Obrolia.Tools.Log.Interceptors;
using Serilog.Events;
using Xunit;

namespace Obrolia.Tools.Log.Tests;

public class NinjectInterceptionTests
{
    [Fact]
    public void LogErrorLogsTheExceptionAndRethrowsTheSameObject()
    {
        using var capture = new Capture();
        // Because the service is an interface, Castle builds an interface proxy, so
        // Account.Withdraw needs no virtual modifier; Ledger is resolved as its own class and
        // therefore needs Post to be virtual.
        Kernel.Instance.Bind<IAccount>().To<Account>();

        var fromClass = Assert.Throws<InvalidOperationException>(() => Kernel.Instance.Get<Ledger>().Post("rent"));
        var fromInterface = Assert.Throws<InvalidOperationException>(() => Kernel.Instance.Get<IAccount>().Withdraw(5));

        // Assert.Same requires the exact thrown object to come back, not a wrapper or a new
        // exception.
        Assert.Same(Ledger.Failure, fromClass);
        Assert.Same(Account.Failure, fromInterface);
        // Only error-level events are kept. Each must carry the thrown exception, a message with
        // the method name and the bracketed arguments (strings quoted), and a SourceContext equal
        // to the target class's full name.
        Assert.Collection(capture.Events.Where(e => e.Level == LogEventLevel.Error),
            e => AssertError(e, Ledger.Failure, typeof(Ledger), "Error at Method: \"Post\" Arguments: [\"rent\"]"),
            e => AssertError(e, Account.Failure, typeof(Account), "Error at Method: \"Withdraw\" Arguments: [5]"));
    }

    [Fact]
    public void LogTimerReturnsTheResultAndReportsUnderItsName()
    {
        using var capture = new Capture();
        var calculator = Kernel.Instance.Get<Calculator>();

        Assert.Equal(4, calculator.Square(2));
        Assert.Equal(27, calculator.Cube(3));

        // A named timer reports under its TimerName, and an unnamed one reports under
        // Class.Method, as in Calculator.Square.
        var messages = capture.Events.Where(e => e.Level == LogEventLevel.Debug).Select(e => e.RenderMessage()).ToList();
        Assert.Contains("Intercepting: \"Calculator.Square\"", messages);
        Assert.Contains("Intercepting: \"Cubing\"", messages);
        Assert.Contains(messages, m => m.StartsWith("Method \"Cubing\" executed in "));
        var report = capture.ConsoleLines;
        // Two separate top-level timed calls are expected to produce two separate reports.
        Assert.Equal(2, report.Count(l => l.Contains("Full Timing Report")));
        Assert.Contains(report, l => l.StartsWith("Total execution time of Calculator.Square : "));
        Assert.Contains(report, l => l.StartsWith("Total execution time of Cubing : "));
        // A lone call, however short, is its whole time; none is tracked inside it.
        Assert.Equal(2, report.Count(l => l.StartsWith("Untracked time within execution : ") && l.EndsWith("ms - ~100%")));
    }

    [Fact]
    public void NestedTimersGiveOneReportWithTheInnerShare()
    {
        using var capture = new Capture();

        Kernel.Instance.Get<Orders>().Place();

        // Lines before the heading are dropped, so report[1], report[2] and report[3] are the
        // inner timer, the total and the untracked line, in that order.
        var report = capture.ConsoleLines.SkipWhile(l => !l.Contains("Full Timing Report")).ToArray();
        Assert.Single(report, l => l.Contains("Full Timing Report"));
        var inner = Regex.Match(report[1], @"^Payment : (.+)ms - ~(\d+)%$");
        var total = Regex.Match(report[2], @"^Total execution time of Orders.Place : (.+)ms $");
        var untracked = Regex.Match(report[3], @"^Untracked time within execution : (.+)ms - ~(\d+)%$");
        Assert.True(inner.Success && total.Success && untracked.Success, string.Join("\n", report));
        // Untracked time must equal total minus inner to six decimal places; for example, a total
        // of 30.5 and an inner of 20.3 must give 10.2.
        Assert.Equal(Number(total) - Number(inner), Number(untracked), 6);
        // Each percentage is rounded on its own, so the sum may come to 99 or 101 instead of
        // exactly 100.
        Assert.InRange(int.Parse(inner.Groups[2].Value) + int.Parse(untracked.Groups[2].Value), 99, 101);
    }

    [Fact]
    public void LogInterceptorLogsBeginAndEndOfTheCall()
    {
        using var capture = new Capture();

        Assert.Equal("item 7", Kernel.Instance.Get<Catalog>().Find(7));

        // Exactly two events are expected: the begin line with the arguments, then the end line
        // with the returned value quoted.
        Assert.Collection(capture.Events,
            e => Assert.Contains("Begin Method: \"Find\" with arguments [7]", e.RenderMessage()),
            e => Assert.Contains("End Method: \"Find\" with arguments [7] returned \"item 7\"", e.RenderMessage()));
        Assert.All(capture.Events, e => Assert.Equal(LogEventLevel.Debug, e.Level));
    }

    /// <summary>
    /// The indexer or the cast throws, and so fails the test, if SourceContext is missing or is not
    /// a scalar.
    /// </summary>
    private static void AssertError(LogEvent logEvent, Exception exception, Type target, string message)
    {
        Assert.Same(exception, logEvent.Exception);
        Assert.Equal(message, logEvent.RenderMessage());
        Assert.Equal(target.FullName, ((ScalarValue)logEvent.Properties["SourceContext"]).Value);
    }

    /// <summary>
    /// Parses with the current culture, so the decimal separator must match the one the report was
    /// printed with.
    /// </summary>
    private static double Number(Match match) => double.Parse(match.Groups[1].Value, CultureInfo.CurrentCulture);
}

public class Ledger
{
    /// <summary>
    /// A single shared instance lets the test compare by reference against what Assert.Throws
    /// caught.
    /// </summary>
    public static readonly InvalidOperationException Failure = new InvalidOperationException("closed");

    [LogError]
    public virtual void Post(string entry) => throw Failure;
}

public interface IAccount
{
    void Withdraw(int amount);
}

public class Account : IAccount
{
    public static readonly InvalidOperationException Failure = new InvalidOperationException("overdrawn");

    [LogError]
    public void Withdraw(int amount) => throw Failure;
}

public class Calculator
{
    [LogTimer]
    public virtual int Square(int x) => x * x;

    [LogTimer(TimerName = "Cubing")]
    public virtual int Cube(int x) => x * x * x;
}

public class Orders
{
    private readonly Payment _payment;

    public Orders(Payment payment)
    {
        _payment = payment;
    }

    [LogTimer]
    public virtual void Place()
    {
        // Place spends 10 ms of its own before Payment's 20 ms, so the untracked share of the
        // report is above zero.
        Thread.Sleep(10);
        _payment.Pay();
    }
}

public class Payment
{
    [LogTimer(TimerName = "Payment")]
    public virtual void Pay() => Thread.Sleep(20);
}

/// <summary>
/// A caller's own attribute for LogInterceptor, which the library has none for.
/// </summary>
public class TracedAttribute : InterceptAttribute
{
    /// <summary>
    /// Resolves LogInterceptor from the request's kernel instead of constructing it directly.
    /// </summary>
    public override IInterceptor CreateInterceptor(IProxyRequest request) => request.Kernel.Get<LogInterceptor>();
}

public class Catalog
{
    [Traced]
    public virtual string Find(int id) => $"item {id}";
}
