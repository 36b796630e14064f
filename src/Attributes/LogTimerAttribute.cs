/*
 * Attaches TimerInterceptor to the marked target, resolved from the request's kernel with
 * TimerName passed in as a constructor argument.
 */
using Obrolia.Tools.Log.Interceptors;
using Ninject;
using Ninject.Extensions.Interception;
using Ninject.Extensions.Interception.Attributes;
using Ninject.Extensions.Interception.Request;
using Ninject.Parameters;

namespace Obrolia.Tools.Log.Attributes
{
    public class LogTimerAttribute : InterceptAttribute
    {
        public string TimerName { get; set; }

        public override IInterceptor CreateInterceptor(IProxyRequest request)
        {
            // Ninject matches ConstructorArgument by parameter name, so the value reaches only a
            // parameter named timerName; an unset TimerName passes null.
            return request.Kernel.Get<TimerInterceptor>(new ConstructorArgument(name: "timerName", value: TimerName));
        }
    }
}
