/*
 * Contract for a platform-specific check of whether internet access is available.
 */
namespace Jaldatra.CydeTro.Dependency_Services
{
    public interface INetworkConnection
    {
        bool CheckInternetConnection();
    }
}
