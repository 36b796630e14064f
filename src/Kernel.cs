using Microsoft.Extensions.Configuration;
using Ninject;
using Serilog;
using Obrolia.Tools.Log.Enrichers;

namespace Obrolia.Tools.Log;

/// <summary>
/// Holds one lazily created Ninject kernel for the whole process, with interception through
/// DynamicProxy.
/// </summary>
public static class Kernel
{
    private static IKernel _kernel;
    private static readonly object _kernelLock = new object();
    /// <summary>
    /// Assure toi d'initialiser un logger seul en premier au temps de compilation via Log.Logger = new LoggerConfiguration(). etc.. 
    /// </summary>
    public static IKernel Instance
    {
        get
        {
            // Locked, so two threads reaching it first share one kernel.
            lock (_kernelLock)
            {
                if (_kernel == null)
                {
                    Console.WriteLine("Creating new Ninject kernel...");
                    _kernel = new StandardKernel(
                        new NinjectSettings { LoadExtensions = false },
                        new Ninject.Extensions.Interception.DynamicProxyModule()
                    );
                }
                return _kernel;
            }
        }
    }

    /// <summary>
    /// Without a chosen domain, a placeholder becomes the domain name so the third file's filter
    /// matches only source contexts containing that text.
    /// </summary>
    public static void SetupLogging(IConfigurationRoot config, string logPath, string logFile) {
        SetupLogging(config, logPath, logFile, "lineToAvoidUsingSpeficFile");
    }

    /// <summary>
    /// Config writes must come before ReadFrom.Configuration, which reads the sink paths and filter
    /// once. Sink indexes 1 to 3 must match the order of Serilog:WriteTo in configuration.
    /// </summary>
    public static void SetupLogging(IConfigurationRoot config, string logPath, string logFile, string specificDomain) {
        config["Serilog:WriteTo:1:Args:configureLogger:WriteTo:0:Args:path"] = Path.Combine(logPath, logFile + "_debug_.log");
        config["Serilog:WriteTo:2:Args:configureLogger:WriteTo:0:Args:path"] = Path.Combine(logPath, logFile + "_error_.log");
        // For logFile "app" and domain "Billing" this gives "app_Billing_.log", and the filter
        // below keeps events whose SourceContext contains "Billing".
        config["Serilog:WriteTo:3:Args:configureLogger:WriteTo:0:Args:path"] = Path.Combine(logPath, logFile + "_" + specificDomain + "_.log");
        config["Serilog:WriteTo:3:Args:configureLogger:Filter:0:Args:expression"] = "Contains(SourceContext, '" + specificDomain + "')";

        Serilog.Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(config)
            .Enrich.FromLogContext()
            .Enrich.With<SourceContextEnricher>() // Add the custom source context enricher
            .CreateLogger();

        // Prints the debug file path, which takes every event.
        Serilog.Log.Logger.Debug("Writing logs to {Config}", config["Serilog:WriteTo:1:Args:configureLogger:WriteTo:0:Args:path"]);
    }
}
