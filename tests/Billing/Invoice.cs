namespace Obrolia.Tools.Log.Tests.Billing;

/// <summary>
/// Logs through Serilog.Log, with no context of its own, from a namespace that holds Billing.
/// </summary>
public class Invoice
{
    public void Issue() => Serilog.Log.Information("Invoice issued");
}
