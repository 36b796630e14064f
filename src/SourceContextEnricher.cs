/*
 * Sets SourceContext on log events that lack it, by walking the current call stack for the first
 * type whose full name starts with the prefix checked below.
 */
using Serilog.Core;
using Serilog.Events;
using System.Diagnostics;

namespace Obrolia.Tools.Log
{
    public class SourceContextEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // Skipped when SourceContext already exists, so a context set through ForContext, as
            // the interceptors do, always wins.
            if (!logEvent.Properties.TryGetValue("SourceContext", out var existing))
            {
                var stackTrace = new StackTrace();

                var frames = stackTrace.GetFrames();

                if (frames != null)
                {
                    // Frames run innermost first, so Enrich and Serilog's own frames come before
                    // the caller's.
                    foreach (var frame in frames)
                    {
                        var methodBase = frame.GetMethod();

                        if (methodBase is null)
                        {
                            continue;
                        }

                        var declaringType = methodBase.DeclaringType;

                        if (declaringType is null)
                        {
                            continue;
                        }

                        var fullName = declaringType.FullName;

                        if (fullName is null)
                        {
                            continue;
                        }

                        // The enricher's own frame matches the prefix and is excluded by name;
                        // with no matching frame, the event stays without SourceContext.
                        if (fullName.StartsWith("Obrolia") && fullName != typeof(SourceContextEnricher).FullName)
                        {
                            logEvent.AddOrUpdateProperty(new LogEventProperty(
                                "SourceContext",
                                new ScalarValue(fullName)));
                            break;
                        }
                    }
                }
            }
        }
    }
}
