/*
 * Attribute that, read from a service's class, appends one TimerInterceptor using the global
 * Serilog logger to that service's interceptor list.
 */
using Obrolia.Tools.Log.Interceptors;
using Serilog;
using Castle.DynamicProxy;

namespace Obrolia.Tools.Log.Attributes;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class LogAttribute : ObroliaInterceptorAttribute
{
    public override void ApplyInterceptor(object service, List<IInterceptor> interceptors)
    {
        interceptors.Add(new TimerInterceptor(Serilog.Log.Logger));
    }
}
