/*
 * Writes a Debug entry before and after each intercepted call, since SimpleInterceptor calls
 * BeforeInvoke, then proceeds, then AfterInvoke, each under a logger whose SourceContext is the
 * target's runtime type.
 */
using Ninject.Extensions.Interception;
using Serilog;

namespace Obrolia.Tools.Log.Interceptors
{
    public class LogInterceptor : SimpleInterceptor
    {
        public LogInterceptor()
        {
        }

        protected override void BeforeInvoke(IInvocation invocation)
        {
            // Template holes bind by position: className receives the target object itself, Name
            // the method name, Arguments the destructured argument array.
            Serilog.Log.ForContext(invocation.Request.Target.GetType())
                .Debug(
                    messageTemplate:
                        "[{className}] " +
                        " Begin Method: {Name} " +
                        "with arguments {@Arguments} " +
                        "returned {@ReturnValue}",
                    invocation.Request.Target,
                    invocation.Request.Method.Name,
                    invocation.Request.Arguments,
                    invocation.ReturnValue);
        }

        protected override void AfterInvoke(IInvocation invocation)
        {
            // Same template and property names as BeforeInvoke, so the begin and end entries of
            // one call line up in queries.
            Serilog.Log.ForContext(invocation.Request.Target.GetType()).Debug(
                messageTemplate:
                "[{className}] " +
                "End Method: {Name} " +
                "with arguments {@Arguments} " +
                "returned {@ReturnValue}",
                invocation.Request.Target,
                invocation.Request.Method.Name,
                invocation.Request.Arguments,
                invocation.ReturnValue);
        }
    }
}
