/*
 * Wraps an inner service provider: each resolved service's class is checked for interceptor
 * attributes, and if they add interceptors, a Castle proxy around the resolved instance is
 * returned in its place. Interface requests get an interface proxy; class requests get a subclass
 * proxy whose base constructor arguments come from the inner provider.
 */
using Castle.DynamicProxy;
using Obrolia.Tools.Log.Attributes;
using Obrolia.Tools.Log.Interfaces;

namespace Obrolia.Tools.Log.Interceptors;

public class CustomServiceProvider : ICustomServiceProvider
{
    private readonly IServiceProvider _innerServiceProvider;
    private readonly ProxyGenerator _proxyGenerator;

    public CustomServiceProvider(IServiceProvider serviceProvider, ProxyGenerator proxyGenerator)
    {
        _innerServiceProvider = serviceProvider;
        _proxyGenerator = proxyGenerator;
    }

    public object GetService(Type serviceType)
    {
        var service = _innerServiceProvider.GetService(serviceType);
        // Unresolved types stay null, with no attribute lookup.
        if (service == null) return null;

        List<IInterceptor> interceptors = new List<IInterceptor>();
        ApplyInterceptors(service, interceptors);

        if (interceptors.Count > 0)
        {
            // Only create a proxy for interface types
            if (serviceType.IsInterface)
            {
                return _proxyGenerator.CreateInterfaceProxyWithTarget(serviceType, service, interceptors.ToArray());
            }
            else
            {
                // Create a proxy for non-interface types by making use of inheritance; its base
                // constructor, the one with the fewest parameters, takes them from the container.
                var constructor = serviceType.GetConstructors().OrderBy(c => c.GetParameters().Length).FirstOrDefault();
                // With no public constructor, arguments is null; otherwise each parameter is
                // resolved separately from the inner provider.
                var arguments = constructor?.GetParameters().Select(p => _innerServiceProvider.GetService(p.ParameterType)).ToArray();
                return _proxyGenerator.CreateClassProxyWithTarget(serviceType, service, arguments, interceptors.ToArray());
            }
        }

        return service;
    }

    private static void ApplyInterceptors(object service, List<IInterceptor> interceptors)
    {
        // The true flag also searches base classes, but attributes declared with Inherited =
        // false, such as LogAttribute, are found only on the concrete class.
        var attributes = service.GetType().GetCustomAttributes(typeof(ObroliaInterceptorAttribute), true);
        foreach (ObroliaInterceptorAttribute attribute in attributes)
        {
            attribute.ApplyInterceptor(service, interceptors);
        }
    }
}
