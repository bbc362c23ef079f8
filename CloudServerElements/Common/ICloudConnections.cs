/*
 * Internal contract for preparing a Connection and sending a typed request, optionally for one
 * Server, returning a DataSet.
 */
using System.Data;
using Gallerel.CloudServer.Elements.CloudServerEntities;

namespace Gallerel.CloudServer.Elements.Common
{
    internal interface ICloudConnections
    {
        Connection SetupCloudConnection(Connection con);
        DataSet DoWebRequest(Connection con, CloudServerRequests.CloudServerRequestTypes reqType, Server aServer); 
    }
}
