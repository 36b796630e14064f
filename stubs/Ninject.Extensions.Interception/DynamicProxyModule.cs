/*
 * Stand-in for the Ninject.Extensions.Interception.DynamicProxy package, which no registry here
 * serves: once loaded, an activated instance whose class or one of whose methods carries an
 * InterceptAttribute is handed out as a Castle DynamicProxy proxy of the requested service.
 */
using System.Reflection;
using Castle.DynamicProxy;
using Ninject.Activation;
using Ninject.Activation.Strategies;
using Ninject.Extensions.Interception.Attributes;
using Ninject.Extensions.Interception.Request;
using Ninject.Modules;

namespace Ninject.Extensions.Interception
{
    public class DynamicProxyModule : NinjectModule
    {
        public override void Load()
        {
            Kernel.Components.Add<IActivationStrategy, ProxyActivationStrategy>();
        }
    }

    public class ProxyActivationStrategy : ActivationStrategy
    {
        private readonly ProxyGenerator _generator = new ProxyGenerator();

        public override void Activate(IContext context, InstanceReference reference)
        {
            var type = reference.Instance.GetType();
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (!type.IsDefined(typeof(InterceptAttribute), true) && !methods.Any(m => m.IsDefined(typeof(InterceptAttribute), true)))
            {
                return;
            }

            var service = context.Request.Service;
            var interceptor = new InterceptorChain(context.Kernel);
            if (service.IsInterface)
            {
                reference.Instance = _generator.CreateInterfaceProxyWithTarget(service, reference.Instance, interceptor);
                return;
            }

            // The class proxy runs a constructor of its own; its dependencies come from the kernel.
            var constructor = service.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => context.Kernel.Get(p.ParameterType)).ToArray();
            reference.Instance = _generator.CreateClassProxyWithTarget(service, reference.Instance, arguments, interceptor);
        }
    }

    /// <summary>
    /// Runs, for each call, the interceptors that the attributes on the target's class and on the
    /// called method create, then the target's method.
    /// </summary>
    internal class InterceptorChain : Castle.DynamicProxy.IInterceptor
    {
        private readonly IKernel _kernel;

        public InterceptorChain(IKernel kernel)
        {
            _kernel = kernel;
        }

        public void Intercept(Castle.DynamicProxy.IInvocation invocation)
        {
            var method = invocation.MethodInvocationTarget;
            var request = new ProxyRequest(_kernel, invocation.InvocationTarget, method, invocation.Arguments);
            var interceptors = invocation.InvocationTarget.GetType().GetCustomAttributes<InterceptAttribute>(true)
                .Concat(method.GetCustomAttributes<InterceptAttribute>(true))
                .Select(attribute => attribute.CreateInterceptor(request))
                .ToArray();
            new Invocation(invocation, request, interceptors).Proceed();
        }
    }

    internal record ProxyRequest(IKernel Kernel, object Target, MethodInfo Method, object[] Arguments) : IProxyRequest;

    internal class Invocation : IInvocation
    {
        private readonly Castle.DynamicProxy.IInvocation _invocation;
        private readonly IInterceptor[] _interceptors;
        private int _next;

        public Invocation(Castle.DynamicProxy.IInvocation invocation, IProxyRequest request, IInterceptor[] interceptors)
        {
            _invocation = invocation;
            _interceptors = interceptors;
            Request = request;
        }

        public IProxyRequest Request { get; }

        public object ReturnValue
        {
            get => _invocation.ReturnValue;
            set => _invocation.ReturnValue = value;
        }

        public void Proceed()
        {
            if (_next < _interceptors.Length)
            {
                _interceptors[_next++].Intercept(this);
            }
            else
            {
                _invocation.Proceed();
            }
        }
    }
}
