/*
 * Builds the default container from the unchanged service collection, then wraps it so resolved
 * services can be proxied.
 */
using Obrolia.Tools.Log.Interceptors;
using Microsoft.Extensions.DependencyInjection;
using Castle.DynamicProxy;

namespace Obrolia.Tools.Log.Factory;

public class CustomServiceProviderFactory : IServiceProviderFactory<IServiceCollection>
{
    public IServiceCollection CreateBuilder(IServiceCollection services)
    {
        return services;
    }

    public IServiceProvider CreateServiceProvider(IServiceCollection containerBuilder)
    {
        var serviceProvider = containerBuilder.BuildServiceProvider();
        // A ProxyGenerator must be registered in the collection, or this throws.
        var proxyGenerator = serviceProvider.GetRequiredService<ProxyGenerator>();

        return new CustomServiceProvider(serviceProvider, proxyGenerator);
    }
}
