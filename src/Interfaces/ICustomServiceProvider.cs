/*
 * IServiceProvider contract re-declaring GetService, implemented by the proxying provider.
 */
namespace Obrolia.Tools.Log.Interfaces;

public interface ICustomServiceProvider : IServiceProvider
{
    object GetService(Type serviceType);
}
