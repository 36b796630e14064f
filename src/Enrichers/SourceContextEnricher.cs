using Serilog.Core;
using Serilog.Events;
using System.Diagnostics;

namespace Obrolia.Tools.Log.Enrichers;

public class SourceContextEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // An existing SourceContext, set by ForContext or the log context, is left untouched.
        if (!logEvent.Properties.TryGetValue("SourceContext", out var sourceContextPropertyValue))
        {
            // If "SourceContext" property doesn't exist, check if it needs to be derived
            var stackTrace = new StackTrace();

            foreach (var frame in stackTrace.GetFrames()!)
            {
                var declaringType = frame.GetMethod()?.DeclaringType;
                var typeName = declaringType?.FullName;

                // Picks the nearest caller frame in a type under the Obrolia namespace, skipping
                // this enricher; walking the stack happens on every event lacking a context.
                if (typeName != null && typeName.StartsWith("Obrolia") && typeName != "Obrolia.Tools.Log.Enrichers.SourceContextEnricher")
                {
                    logEvent.AddOrUpdateProperty(new LogEventProperty("SourceContext", new ScalarValue(typeName)));
                    break;
                }
            }
        }
    }
}
