/*
 * Logs any exception thrown by the intercepted call, with the method name and arguments, then
 * rethrows it.
 */
using System;
using Ninject.Extensions.Interception;
using Serilog;

namespace Obrolia.Tools.Log.Interceptors
{
    public class LogErrorInterceptor : IInterceptor
    {
        public LogErrorInterceptor()
        {
        }

        public void Intercept(IInvocation invocation)
        {
            try
            {
                invocation.Proceed();
            }
            catch (Exception e)
            {
                Serilog.Log.ForContext(invocation.Request.Target.GetType())
                    .Error(e, "Error at Method: {@Name} Arguments: {@Arguments}",
                        invocation.Request.Method.Name,
                        invocation.Request.Arguments);
                // A bare throw keeps the original stack trace, so callers see the same exception
                // as without the interceptor.
                throw;
            }
        }
    }
}
