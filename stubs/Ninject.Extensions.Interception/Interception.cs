/*
 * Stand-in for the Ninject.Extensions.Interception package, which no registry here serves: only
 * the members that Obrolia.Tools.Log calls.
 */
using System.Reflection;
using Ninject.Extensions.Interception.Request;

namespace Ninject.Extensions.Interception
{
    public interface IInterceptor
    {
        void Intercept(IInvocation invocation);
    }

    public interface IInvocation
    {
        IProxyRequest Request { get; }

        object ReturnValue { get; set; }

        /// <summary>Runs the next interceptor, or the target's method after the last one.</summary>
        void Proceed();
    }

    public abstract class SimpleInterceptor : IInterceptor
    {
        public void Intercept(IInvocation invocation)
        {
            BeforeInvoke(invocation);
            invocation.Proceed();
            AfterInvoke(invocation);
        }

        protected virtual void BeforeInvoke(IInvocation invocation)
        {
        }

        protected virtual void AfterInvoke(IInvocation invocation)
        {
        }
    }
}

namespace Ninject.Extensions.Interception.Attributes
{
    /// <summary>On a class or method of an instance that the kernel activates, makes it a proxy.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public abstract class InterceptAttribute : Attribute
    {
        public abstract IInterceptor CreateInterceptor(IProxyRequest request);
    }
}

namespace Ninject.Extensions.Interception.Request
{
    public interface IProxyRequest
    {
        IKernel Kernel { get; }

        /// <summary>The activated instance itself, not its proxy.</summary>
        object Target { get; }

        MethodInfo Method { get; }

        object[] Arguments { get; }
    }
}
