/*
 * Wraps cloud server API calls and converts their DataSet responses into Server objects. Each
 * request method passes a request type and a Server to the connection manager's DoWebRequest, then
 * returns the raw DataSet or a flag. Row parsing goes through GetSpecificServerValueFromRow, which
 * reads one column into a fresh Server, plus relation walks that collect IP addresses.
 * LoadServerValues also resolves flavor and image names from the lists it is given. Admin
 * passwords are kept across sessions by writing ServerValues lines to isolated storage and
 * matching them back by HostId.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Gallerel;
using Gallerel.CloudServer;
using Gallerel.CloudServer.Elements;
using Gallerel.CloudServer.Elements.Config;
using Gallerel.CloudServer.Elements.Common;
using Gallerel.CloudServer.Elements.CloudServerEntities;



namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
public class ServerManager : IServers
{
    #region SERVER PRIVATE CLASS MEMBERS

    // POTENTIAL CACHE OF SERVER VALUES
    private static  Dictionary<int, Server>     smServers       = new Dictionary<int, Server>();
    /// <summary>
    /// Name of the isolated storage file used by both the save and the restore methods; values
    /// saved under another name are not found on restore.
    /// </summary>
    public const    string                      ServerStorageFileName = "AmberServersPasswords";

    private         GalleRelConnectionManager  rcm;

    #endregion SERVER PRIVATE CLASS MEMBERS

    public ServerManager()
    {
        rcm = new GalleRelConnectionManager();
    }

    /// <summary>
    /// Unpaged list request; no Server argument is sent.
    /// </summary>
    public DataSet GetServerList(Connection con)
    {
        return rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.ListServers, null);
    }

    public DataSet GetServerListDetails(Connection con)
    {
        // Fetches all servers in pages of 1000 records each.
        return GetPagedServerListDetails(con, 1000);        
    }

    /// <summary>
    /// Pages are requested by setting ServerLimit and ServerOffset on a placeholder Server passed
    /// as the request argument. pageLimits must be above zero. The loop ends only on a page shorter
    /// than pageLimits or on a response without a "server" table.
    /// </summary>
    public DataSet GetPagedServerListDetails(Connection con, int pageLimits)
    {
        DataSet     ds;
        DataSet     curDS;
        Server      aServer     = new Server();
        int         recordCount = 0;

        aServer.ServerLimit     = pageLimits;
        aServer.ServerOffset    = 0;
        aServer.Id              = 0;
        aServer.Name            = "PagedRequest";

        curDS = rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.ListPagedServerDetails, aServer);
        // A first response without a "server" table counts as zero records and is returned
        // unchanged.
        if(curDS.Tables.Contains("server") == true)
            recordCount = curDS.Tables["server"].Rows.Count;

        //*************************************************************************************
        // IF THERE IS FEWER RECORDS RETRIEVED THAN THE REQUESTED PAGE LIMITS
        if(recordCount < pageLimits)
            return curDS;

        //*************************************************************************************
        // OTHERWISE LOAD ALL ADDITIONAL PAGES AND APPEND TO THE ORIGINAL
        int     pageCnt         = 1;
        bool    endOfRecords    = false;

        aServer.ServerLimit = pageLimits;
        do
        {
            // Offsets step by the page size. With pageLimits 1000 and 2500 servers, the first call
            // returns 1000 rows. Offset 1000 then returns 1000 and offset 2000 returns 500, which
            // ends the loop with 2500 rows merged.
            aServer.ServerOffset = (pageLimits * pageCnt);
            ds = rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.ListPagedServerDetails, aServer);

            if(ds.Tables.Contains("server") == true)
            {
                recordCount = ds.Tables["server"].Rows.Count;
                if(recordCount < pageLimits)
                    endOfRecords = true;

                // Later pages are merged into the first response DataSet, which is the one
                // returned to the caller.
                curDS.Merge(ds);
                curDS.AcceptChanges();
            }
            else
            {
                endOfRecords = true;
            }

            pageCnt++;
        } while(endOfRecords == false);

        // Marks every merged row as unchanged, so the result carries no pending row states.
        curDS.AcceptChanges();

        return curDS;
    }

    public DataSet GetSpecificServerDetail(Connection aCon, Server aServer)
    {
        return rcm.DoWebRequest(aCon, CloudServerRequests.CloudServerRequestTypes.GetSpecificServerDetail, aServer);
    }

    public DataSet CreateServer(Connection con, Server aServer)
    {
        return rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.CreateServer, aServer);
    }

    /// <summary>
    /// Returns false if the request throws for any reason and true otherwise; the response DataSet
    /// is discarded.
    /// </summary>
    public bool DeleteServer(Connection con, Server aServer)
    {
        try
        {
            rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.DeleteServer, aServer);
        }
        catch(System.Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true whenever DoWebRequest returns, and discards the response. Any exception the
    /// request throws reaches the caller. The same holds for the other action methods that follow.
    /// </summary>
    public bool ResizeServer(Connection con, Server aServer)
    {
        rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.ReSizeServer, aServer);

        return true;
    }

    public bool RevertServerResize(Connection con, Server aServer)
    {
        rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.RevertServerResize, aServer);

        return true;
    }

    public bool ConfirmServerResize(Connection con, Server aServer)
    {
        rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.ConfirmServerResize, aServer);

        return true;
    }

    public bool RebuildServer(Connection con, Server aServer)
    {
        rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.RebuildServer, aServer);

        return true;
    }

    public bool RebootServerHard(Connection con, Server aServer)
    {
        rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.RebootServerHard, aServer);

        return true;
    }

    public bool RebootServerSoft(Connection con, Server aServer)
    {
        rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.RebootServerSoft, aServer);

        return true;
    }

    public bool ChangeServerNameAndAdminPassword(Connection con, Server aServer)
    {
        rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.ChangeServerPassword, aServer);

        return true;
    }

    /// <summary>
    /// Returns a new Server with only the field for cName set; all other fields keep their
    /// defaults. A column missing from the row's table gives "" for text, 0 for numbers and empty
    /// lists for addresses and metadata. Numeric columns go through Convert.ToInt32, so a present
    /// but DBNull or non-numeric value throws.
    /// </summary>
    public Server GetSpecificServerValueFromRow(DataRow serverRow, Server.ServerColNames cName)
    {
        bool        cExists;
        Server      aServer = new Server();

        cExists = ServerResponseColumnExists(serverRow, cName);

        switch(cName)
        {
            // The check here is for a column named "addresses" on the server table, while the IP
            // lists themselves come from child relations.
            case Server.ServerColNames.addresses:
                if(cExists == false)
                {
                    aServer.PublicIPAddress     = new List<string>();
                    aServer.PrivateIPAddress    = new List<string>();
                }
                else
                {
                    aServer.PublicIPAddress     = GetServerPublicIPAddress(serverRow);
                    aServer.PrivateIPAddress    = GetServerPrivateIPAddress(serverRow);
                }
                break;
            case Server.ServerColNames.adminPass:
                if(cExists == false)
                    aServer.AdminPass = "";
                else
                    aServer.AdminPass = serverRow[Server.ServerColNames.adminPass.ToString()].ToString();
                break;
            case Server.ServerColNames.flavorId:
                if(cExists == false)
                    aServer.FlavorId = 0;    
                else
                    aServer.FlavorId = Convert.ToInt32(serverRow[Server.ServerColNames.flavorId.ToString()]);
                break;
            case Server.ServerColNames.hostId:
                if(cExists == false)
                    aServer.HostId = "";    
                else
                    aServer.HostId = serverRow[Server.ServerColNames.hostId.ToString()].ToString();
                break;
            case Server.ServerColNames.id:
                if(cExists == false)
                    aServer.Id = 0;    
                else
                    aServer.Id = Convert.ToInt32(serverRow[Server.ServerColNames.id.ToString()]);
                break;
            case Server.ServerColNames.imageId:
                if(cExists == false)
                    aServer.ImageId = 0;    
                else
                    aServer.ImageId = Convert.ToInt32(serverRow[Server.ServerColNames.imageId.ToString()]);
                break;
            case Server.ServerColNames.metadata:
                if(cExists == false)
                    aServer.MetaDataList = new List<GalleRelMetaData>();    
                else
                    aServer.MetaDataList = ExtractMetaDataFromResponse(serverRow);
                break;
            case Server.ServerColNames.name:
                if(cExists == false)
                    aServer.Name = ""; 
                else
                    aServer.Name = serverRow[Server.ServerColNames.name.ToString()].ToString();
                break;
            case Server.ServerColNames.progress:
                if(cExists == false)
                    aServer.Progress = 0;    
                else
                    aServer.Progress = Convert.ToInt32(serverRow[Server.ServerColNames.progress.ToString()]);
                break;
            case Server.ServerColNames.server_Id:
                if(cExists == false)
                    aServer.ServerId = 0; 
                else
                    aServer.ServerId = Convert.ToInt32(serverRow[Server.ServerColNames.server_Id.ToString()]);
                break;
            case Server.ServerColNames.status:
                if(cExists == false)
                    aServer.Status = "";     
                else
                    aServer.Status = serverRow[Server.ServerColNames.status.ToString()].ToString();
                break;
            // Any other column name yields a Server with no field set.
            default:
                break;
        }

        return aServer;
    }

    /// <summary>
    /// Builds a full Server by calling GetSpecificServerValueFromRow once per field and taking only
    /// that field, so each field follows that method's defaults for missing columns. The IP lists
    /// are read from the relations directly, without the column check.
    /// </summary>
    public Server LoadServerValuesFromRow(DataRow serverRow, Connection con)
    {
        Server aServer = new Server()
                        {
                            PrivateIPAddress = GetServerPrivateIPAddress(serverRow),
                            PublicIPAddress  = GetServerPublicIPAddress(serverRow),
                            AdminPass = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.adminPass).AdminPass,
                            FlavorId = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.flavorId).FlavorId,
                            HostId = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.hostId).HostId,
                            Id = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.id).Id,
                            ImageId = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.imageId).ImageId,
                            MetaDataList = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.metadata).MetaDataList,
                            Name = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.name).Name,
                            Progress = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.progress).Progress,
                            ServerId = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.server_Id).ServerId,
                            Status = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.status).Status
                        };
	    return aServer;
    }

    /// <summary>
    /// Loads fields the same way as LoadServerValuesFromRow, and also looks up flavor and image
    /// names in the supplied lists.
    /// </summary>
    public Server LoadServerValues(DataRow serverRow, Connection con, List<Flavor> Flavors, List<GallerelImage> Images)
    {
        Server     curServer    = new Server();


        curServer.PrivateIPAddress  = GetServerPrivateIPAddress(serverRow);
        curServer.PublicIPAddress   = GetServerPublicIPAddress(serverRow);
        curServer.AdminPass         = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.adminPass).AdminPass;
        curServer.FlavorId          = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.flavorId).FlavorId;
        // Flavor ids are compared as strings, so a FlavorId of 3 matches a Flavor whose Id equals
        // "3". When no flavor matches, the name gets a fallback text and RAM and disk are set to
        // "0".
        Flavor             myFlavor = Flavors.Find(m => m.Id.Equals(curServer.FlavorId.ToString()));
        if(myFlavor == null)
        {
            curServer.FlavorName = "Invalid Flavor for Windows Servers Found";
            curServer.FlavorRAM  = "0";
            curServer.FlavorDisk = "0";
        }
        else
        {
            curServer.FlavorName = myFlavor.Name;
            curServer.FlavorRAM  = myFlavor.Ram;
            curServer.FlavorDisk = myFlavor.Disk;
        }
        curServer.HostId            = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.hostId).HostId;
        curServer.Id                = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.id).Id;
        curServer.ImageId           = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.imageId).ImageId;
        // Images are matched the same way, on the text of ImageId; no match gives a fallback name.
        GallerelImage   myImage    = Images.Find(m => m.ImageId.Equals(curServer.ImageId.ToString()));
        if(myImage == null)
            curServer.ImageName     = "Invalid Image for this Server found.";
        else
            curServer.ImageName     = myImage.Name;
        curServer.MetaDataList      = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.metadata).MetaDataList;
        curServer.Name              = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.name).Name;
        curServer.Progress          = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.progress).Progress;
        curServer.ServerId          = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.server_Id).ServerId;
        curServer.Status            = GetSpecificServerValueFromRow(serverRow, Server.ServerColNames.status).Status;

        return curServer;
    }

    /// <summary>
    /// Returns the list unchanged when the storage file is absent or cannot be opened. Otherwise
    /// each stored line is parsed into ServerValues and applied to the first server with an equal
    /// HostId. Lines with no matching server are ignored.
    /// </summary>
    public List<Server> RestoreServerValuesFromStorage(List<Server> curServerList)
    {
        List<string>    serverStorageInfo       = new List<string>();
        StorageManager  myAdaptor               = new StorageManager();
        int             foundIndex;

        if(myAdaptor.CheckFileExists(ServerStorageFileName) == false)
            return curServerList;


        if(myAdaptor.OpenDesiredFileForReading(ServerStorageFileName) == false)
            return curServerList;

        serverStorageInfo = myAdaptor.ReadFileContents();

        foreach(string curLine in serverStorageInfo)
        {
            ServerValues curServerValue = new ServerValues(curLine);
            foundIndex = curServerList.FindIndex(m => m.HostId.Equals(curServerValue.HostId));
            // Only the admin password is copied back, through ServerValues.RestoreServerValues.
            if(foundIndex != -1)
                curServerList[foundIndex]       = curServerValue.RestoreServerValues(curServerList[foundIndex]);
        }
        
        // ReadFileContents has already closed the reader; this call closes the stream field.
        myAdaptor.CloseISOFile();

        return curServerList;
    }

    /// <summary>
    /// Replaces the whole storage file: the old file is deleted, then a new one is created with one
    /// comma-separated line per server.
    /// </summary>
    public void SaveServerValuesToStorage(List<Server> _serverList)
    {
        StorageManager          myAdaptor   = new StorageManager();
        List<string>            serverStorageList = new List<string>();

        foreach(Server myServer in _serverList)
        {
            ServerValues        curServerValue = new ServerValues(myServer);
            serverStorageList.Add(curServerValue.CreateStringForStorage());
        }

        // DeleteISOFile also fetches the isolated store that OpenDesiredFileForWriting needs, so
        // this call must come first.
        myAdaptor.DeleteISOFile(ServerStorageFileName);
        myAdaptor.OpenDesiredFileForWriting(ServerStorageFileName);

        myAdaptor.Write2File(serverStorageList);

        myAdaptor.CloseISOFile();
    }

    /// <summary>
    /// Returns a new list holding the result of FindServerIPGroupMatch for each server, in input
    /// order.
    /// </summary>
    public List<Server> LoadIPGroups(List<Server> srvrList, List<SharedIPGroup> shrdIpGrpList)
    {
        List<Server>    servers = new List<Server>();
        Server          svr;

        foreach(Server curServer in srvrList)
        {
            svr = FindServerIPGroupMatch(shrdIpGrpList, curServer);
            servers.Add(svr);
        }

        return servers;
    }

    #region Private Methods

    /// <summary>
    /// Scans every group for curServer.Id in its servers list and copies that group's id and name
    /// onto the server. The break leaves only the inner loop, so if several groups list the server,
    /// the last one wins. With no match, the group fields are left as they were.
    /// </summary>
    private Server FindServerIPGroupMatch(List<SharedIPGroup> sigList, Server curServer)
    {
        foreach(SharedIPGroup curGrp in sigList)
        {
            if(curGrp.servers.Count > 0)
            {
                foreach(int curVal in curGrp.servers)
                {
                    if(curVal == curServer.Id)
                    {
                        curServer.SharedIPGroupId   = curGrp.Id;
                        curServer.SharedIPGroupName = curGrp.Name;
                        break;
                    }
                }
            }
        }

        return curServer;
    }

    /// <summary>
    /// The column is looked up by the enum member's name, so ServerColNames members must spell the
    /// response column names.
    /// </summary>
    private bool ServerResponseColumnExists(DataRow therow, Server.ServerColNames whichColumn)
    {
        if(therow.Table.Columns.Contains(whichColumn.ToString()))
            return true;

        return false;
    }

    private List<GalleRelMetaData> ExtractMetaDataFromResponse(DataRow serverRow)
    {
        List<GalleRelMetaData>    metaList = new List<GalleRelMetaData>();

        return metaList;
    }

    /// <summary>
    /// Walks the relations "server_addresses", then "addresses_private", then "private_ip", and
    /// collects each "addr" value. A server with no address rows gives an empty list. All three
    /// relations must be defined in the DataSet.
    /// </summary>
    private List<string> GetServerPrivateIPAddress(DataRow curSvrRow)
    {
        List<string>    therows = new List<string>();
        DataRow[]       nestedRows;
        DataRow[]       nestedRows2;

        therows.Clear();

        nestedRows = curSvrRow.GetChildRows("server_addresses");
        foreach (DataRow row in nestedRows)
        {
            nestedRows2 = row.GetChildRows("addresses_private");
            foreach (DataRow row2 in nestedRows2)
            {
                DataRow[] nestedRowsA = row2.GetChildRows("private_ip");
                foreach (DataRow row3 in nestedRowsA)
                {
                    therows.Add(row3["addr"].ToString());
                }
            }
        }

        return therows;
    }

    /// <summary>
    /// Same walk as the private lookup, but through "addresses_public" and "public_ip".
    /// </summary>
    private List<string> GetServerPublicIPAddress(DataRow curSvrRow)
    {
        List<string>    therows = new List<string>();
        DataRow[]       nestedRows;
        DataRow[]       nestedRows2;

        therows.Clear();

        nestedRows = curSvrRow.GetChildRows("server_addresses");
        foreach (DataRow row in nestedRows)
        {
            nestedRows2 = row.GetChildRows("addresses_public");
            foreach (DataRow row2 in nestedRows2)
            {
                DataRow[] nestedRowsA = row2.GetChildRows("public_ip");
                foreach (DataRow row3 in nestedRowsA)
                {
                    therows.Add(row3["addr"].ToString());
                }
            }
        }

        return therows;
    }

    #endregion Private Methods
}
}
