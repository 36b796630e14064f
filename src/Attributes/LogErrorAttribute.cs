/*
 * Attaches LogErrorInterceptor to the marked target, resolving it from the proxy request's kernel
 * each time a proxy needs one.
 */
using Obrolia.Tools.Log.Interceptors;
using Ninject;
using Ninject.Extensions.Interception;
using Ninject.Extensions.Interception.Attributes;
using Ninject.Extensions.Interception.Request;

namespace Obrolia.Tools.Log.Attributes
{
    public class LogErrorAttribute : InterceptAttribute
    {
        public override IInterceptor CreateInterceptor(IProxyRequest request)
        {
            return request.Kernel.Get<LogErrorInterceptor>();
        }
    }
}
