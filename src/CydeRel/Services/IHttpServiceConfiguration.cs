/*
 * Supplies the service base URL that BaseApiService reads once when it is constructed.
 */
namespace CydeRel.Services
{
    public interface IHttpServiceConfiguration
    {
        string ServiceBaseUrl { get; }
    }
}
