using Castle.DynamicProxy;
using Serilog;

namespace Obrolia.Tools.Log.Interceptors;

using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Times intercepted calls and, when the outermost one ends, prints each method's last duration as
/// a share of that outermost call.
/// </summary>
public class TimerInterceptor : IInterceptor, Ninject.Extensions.Interception.IInterceptor
{
    // Ces variables devraient être statiques pour persister tout au long de l'exécution du processus
    // cela permet de compter les appels des fonctions dans le cas de fonctions qui s'appellent entre elles
    // pour calculer le temps d'execution hors overhead de l'intermédiaire + orchestrateur 
    // Each thread keeps its own, so concurrent calls neither mix their nesting nor share a report.
    [ThreadStatic]
    private static Stack<Stopwatch> _stopwatches;
    /// <summary>
    /// Keyed by Class.Method, so a method called twice in one outer call keeps only its latest
    /// duration.
    /// </summary>
    [ThreadStatic]
    private static Dictionary<string, TimeSpan> _methodTimings;

    [ThreadStatic]
    private static double TrackedTime;

    private readonly ILogger _logger;

    /// <summary>
    /// Names the timer in place of Class.Method when set.
    /// </summary>
    private readonly string _timerName;

    public TimerInterceptor(ILogger logger)
    {
        if (logger == null)
        {
            throw new ArgumentNullException(nameof(logger), "Logger cannot be null.");
        }

        _logger = logger.ForContext<TimerInterceptor>();
        _logger.Debug("TimerInterceptor instantiated with _logger.");
    }

    /// <summary>
    /// Used by LogTimerAttribute through Ninject, which has no binding for ILogger.
    /// </summary>
    public TimerInterceptor(string timerName) : this(Serilog.Log.Logger)
    {
        _timerName = timerName;
    }

    public void Intercept(IInvocation invocation)
    {
        var className = invocation.InvocationTarget.GetType().Name;
        var methodName = invocation.Method.Name;

        // Each call pushes a stopwatch and pops one in finally, so the stack depth tracks nesting
        // even when the call throws.
        StartLogExecution(className, methodName, out var timerName, out var stopwatch);

        try
        {
            invocation.Proceed();
        }
        finally
        {
            StopLogExecution(timerName, stopwatch);
        }
    }

    public void Intercept(Ninject.Extensions.Interception.IInvocation invocation)
    {
        var className = invocation.Request.Target.GetType().Name;
        var methodName = invocation.Request.Method.Name;

        StartLogExecution(className, methodName, out var timerName, out var stopwatch);

        try
        {
            invocation.Proceed();
        }
        finally
        {
            StopLogExecution(timerName, stopwatch);
        }
    }

    private void StartLogExecution(string className, string methodName, out string timerName, out Stopwatch stopwatch)
    {
        timerName = _timerName ?? $"{className}.{methodName}";
        stopwatch = Stopwatch.StartNew();
        _stopwatches ??= new Stack<Stopwatch>();
        _methodTimings ??= new Dictionary<string, TimeSpan>();
        _stopwatches.Push(stopwatch);
        _logger.Debug("Intercepting: {MethodName}", timerName);
    }

    private void StopLogExecution(string timerName, Stopwatch stopwatch)
    {
        stopwatch.Stop();
        _stopwatches.Pop();
        _methodTimings[timerName] = stopwatch.Elapsed;
        _logger.Debug("Method {MethodName} executed in {ElapsedMilliseconds} ms", timerName, stopwatch.ElapsedMilliseconds);

        // An empty stack means the outermost intercepted call just finished.
        if (_stopwatches.Count == 0)
        {
            var mainCallTime = stopwatch.Elapsed.TotalMilliseconds;
            Console.WriteLine("-------------------------- Full Timing Report --------------------------");

            foreach (var entry in _methodTimings)
            {
                var percent = (int)Math.Round(100.0 * entry.Value.TotalMilliseconds / mainCallTime);

                // An entry rounding to 100% is treated as the outermost call. With main 200ms and
                // one inner 50ms, inner shows 25% and untracked is 150ms, provided the inner entry
                // is listed before the outer one.
                if (percent != 100)
                {
                    Console.WriteLine($"{entry.Key} : {entry.Value.TotalMilliseconds}ms - ~{percent}%");
                    TrackedTime += entry.Value.TotalMilliseconds;
                }
                else
                {
                    var untrackedTime = mainCallTime - TrackedTime;
                    Console.WriteLine($"Total execution time of {entry.Key} : {entry.Value.TotalMilliseconds}ms ");

                    percent = (int)Math.Round(100.0 * untrackedTime / mainCallTime);
                    Console.WriteLine($"Untracked time within execution : {untrackedTime}ms - ~{percent}%");
                }
            }

            // Cleared so the next outermost call reports only its own methods.
            _methodTimings.Clear();
            TrackedTime = 0;
        }
    }

}
