/*
 * Declares token retrieval from user name and API key, plus version, listing, creation and
 * deletion calls.
 */
namespace Gallerel.CloudServer.Elements.Common
{
    public interface ICloudServerMethods
    {
        string GetAuthenticationToken(string userName, string apiKey);
        void GetAPIVersion();
        void ListAllServers();
        void ListAllServersDetail();
        void CreateServer();
        void DeleteServer(int serverID);
    }
}
