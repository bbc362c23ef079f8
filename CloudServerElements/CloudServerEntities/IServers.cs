/*
 * Declares the server operations a cloud backend supplies, each taking a Connection and, for
 * per-server actions, a Server.
 */
using System.Data;
using Gallerel.CloudServer.Elements.Common;

namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
    public interface IServers
    {
        DataSet GetServerList(Connection aCon);
        DataSet GetServerListDetails(Connection aCon);
        DataSet GetSpecificServerDetail(Connection aCon, Server aServer);
        /// <summary>
        /// Creation returns the reply as a DataSet, while deletion, renaming, resizing, rebuilding
        /// and rebooting report only a success flag.
        /// </summary>
        DataSet CreateServer(Connection con, Server aServer);
        bool DeleteServer(Connection con, Server aServer);
        bool ChangeServerNameAndAdminPassword(Connection con, Server aServer);
        bool ResizeServer(Connection con, Server aServer);
        bool RebuildServer(Connection con, Server aServer);
        bool RebootServerHard(Connection con, Server aServer);
        bool RebootServerSoft(Connection con, Server aServer);
    }
}
