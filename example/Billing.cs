/*
 * Computes an invoice total as the amount plus a 20% tax, so Total(100m) returns 120. Both methods
 * are virtual and carry LogTimer, and the tax call is timed under the name Tax.
 */
using Obrolia.Tools.Log.Attributes;

namespace Obrolia.Example.Billing;

public class Invoices
{
    private readonly TaxRates _taxRates;

    public Invoices(TaxRates taxRates)
    {
        _taxRates = taxRates;
    }

    [LogTimer]
    public virtual decimal Total(decimal amount)
    {
        var total = amount + _taxRates.Tax(amount);
        Serilog.Log.Information("Invoice total {Total}", total);
        return total;
    }
}

public class TaxRates
{
    [LogTimer(TimerName = "Tax")]
    public virtual decimal Tax(decimal amount)
    {
        Thread.Sleep(20);
        return amount * 0.2m;
    }
}
