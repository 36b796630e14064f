/*
 * Base for attributes whose subclasses append interceptors the custom provider wraps services
 * with.
 */
using Castle.DynamicProxy;

namespace Obrolia.Tools.Log.Attributes;

public abstract class ObroliaInterceptorAttribute : Attribute
{
    public abstract void ApplyInterceptor(object service, List<IInterceptor> interceptors);
}
