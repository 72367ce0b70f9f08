/*
 * Registers ModalService as a scoped service, giving each dependency-injection scope one instance,
 * and returns the collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;

using CyteNix.Services;

namespace CyteNix.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazorModal(this IServiceCollection services)
        {
            return services.AddScoped<ModalService>();
        }
    }
}
