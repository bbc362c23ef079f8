/*
 * Packs a server's admin password, host id, id, name and server id into one comma-separated line
 * for storage, and parses such a line back. Only the admin password is restored onto a Server.
 */
using System;



namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
public class ServerValues
{
	/// <summary>
	/// Expects five comma-separated fields in the order CreateStringForStorage writes them, e.g.
	/// "x,h1,5,web,7". Fewer fields throw IndexOutOfRangeException, and a comma inside any field
	/// shifts the later ones.
	/// </summary>
	public ServerValues(string serverInfo)
	{
        string[]    attributes = serverInfo.Split(',');

        _adminPass  = attributes[0];
        _hostId     = attributes[1];
        _id         = attributes[2];
        _name       = attributes[3];
        _serverId   = attributes[4];
	}
    public ServerValues(Server aServer)
    {
        _adminPass  = aServer.AdminPass;
        _hostId     = aServer.HostId;
        _id         = aServer.Id.ToString();
        _name       = aServer.Name;
        _serverId   = aServer.ServerId.ToString();
    }

    public string CreateStringForStorage()
    {
        return AdminPass + "," + HostId + "," + Id + "," + Name + "," + ServerId;
    }

    /// <summary>
    /// Copies only AdminPass. HostId is used by the caller for matching, and the other stored
    /// values are not written back.
    /// </summary>
    public Server RestoreServerValues(Server aServer)
    {
        aServer.AdminPass = AdminPass;

        return aServer;
    }

    #region PRIVATE CLASS MEMBERS

    private string  _adminPass;
    private string  _hostId;
    private string  _id;
    private string  _name;
    private string  _serverId;

    #endregion PRIVATE CLASS MEMBERS

    #region PUBLIC CLASS MEMBERS

    public string AdminPass
    {
        get { return _adminPass; }
        set { _adminPass = value; }
    }

    public string HostId
    {
        get { return _hostId; }
        set { _hostId = value; }
    }

    public string Id
    {
        get { return _id; }
        set { _id = value; }
    }

    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    public string ServerId
    {
        get { return _serverId; }
        set { _serverId = value; }
    }

    #endregion PUBLIC CLASS MEMBERS

}
}
