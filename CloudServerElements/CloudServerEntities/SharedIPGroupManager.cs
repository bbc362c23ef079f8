using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Gallerel.CloudServer.Elements.Common;
using System.Net; 

namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
    /// <summary>
    /// Wraps the shared IP group requests. Missing or unexpected responses come back as null or
    /// false rather than as exceptions.
    /// </summary>
    public class SharedIPGroupManager
    {
        private GalleRelConnectionManager rcm;
        public SharedIPGroupManager()
        {
            //initialize our connection manager
            rcm = new GalleRelConnectionManager();
        }

        /// <summary>
        /// Returns null, not an empty list, when there is no DataSet or no "sharedIpGroup" table. A
        /// table with no rows gives an empty list.
        /// </summary>
        public List<SharedIPGroup> GetSharedIPGroups(Connection con)
        {
            List<SharedIPGroup> ipGroups = new List<SharedIPGroup>();
            DataSet ds = rcm.DoWebRequest(
                                                                  con, 
                                                                  CloudServerRequests.CloudServerRequestTypes.ListAllSharedIPGroupsDetails,
                                                                  null);
            if (ds == null)
                return null;
            if (!ds.Tables.Contains("sharedIpGroup"))
                return null;

            foreach (DataRow dr in ds.Tables["sharedIpGroup"].Rows)
            {
                SharedIPGroup asIPGroup = new SharedIPGroup(dr);
                ipGroups.Add(asIPGroup);
            }
            return ipGroups;
        }

        #region IP Group Management methods

        /// <summary>
        /// To AVOID TIMEOUTS on this call you should call this in a thread
        /// Creates a new (empty) shared IP Group
        /// </summary>
        /// <param name="con"></param>
        /// <param name="aServer"></param>
        /// <returns></returns>
        public SharedIPGroup CreateSharedIPGroup(Connection con, Server aServer)
        {
            DataSet ds = rcm.DoWebRequest(
                                                                  con, 
                                                                  CloudServerRequests.CloudServerRequestTypes.CreateSharedIPGroup,
                                                                  aServer);
            if (ds == null)
                return null;
            
            if (!ds.Tables.Contains("sharedIpGroup"))
                return null;

            // With several rows only the last one is returned. With zero rows the result is null.
            SharedIPGroup asIPGroup = null;
            foreach (DataRow dr in ds.Tables["sharedIpGroup"].Rows)
            {
                asIPGroup = new SharedIPGroup(dr);
            }
            return asIPGroup;
        }

        /// <summary>
        /// To AVOID TIMEOUTS on this call you should call this in a thread
        /// Deletes an entire shared IP Group
        /// </summary>
        /// <param name="con"></param>
        /// <param name="aServer"></param>
        /// <returns></returns>
        public bool DeleteSharedIPGroup(Connection con, Server aServer)
        {
                rcm.DoWebRequest(
                                                          con, 
                                                          CloudServerRequests.CloudServerRequestTypes.DeleteSharedIPGroup,
                                                          aServer);
                // Only exactly 200 OK counts as success, so a 202 or 204 reply returns false.
                if (con.ReturnStatusCode == HttpStatusCode.OK)
                    return true;
                return false;
        }

        /// <summary>
        /// To AVOID TIMEOUTS on this call you should call this in a thread
        /// Returns the Shared IP Group in which a Server is a member of (if it is a member of one)
        /// </summary>
        /// <param name="con"></param>
        /// <param name="aServer"></param>
        /// <returns></returns>
        public SharedIPGroup GetSharedIPGroupForSpecificServer(Connection con, Server aServer)
        {
            //First get the details of the server's shared IP Group
            DataSet ds = rcm.DoWebRequest(
                                                                  con, 
                                                                  CloudServerRequests.CloudServerRequestTypes.ListSpecificSharedIPGroupDetail,
                                                                  aServer);
            // Null has three meanings here: no response, no "sharedIpGroup" table, or the server
            // is not listed in any group.
            if (ds == null)
                return null;
                    
            if (!ds.Tables.Contains("sharedIpGroup"))
                return null;
            
            SharedIPGroup asIPGroup = null;
            //Look in each IP Group to see if it contains the specified server id
            //if it does return the IP group it is a member of

            foreach (DataRow dr in ds.Tables["sharedIpGroup"].Rows)
            {
                asIPGroup = new SharedIPGroup(dr);
                // Ids are compared as integers against the ids parsed from the child rows. The
                // first group that lists aServer.Id wins.
                foreach (int aS_id in asIPGroup.servers)
                {
                    if (aS_id == aServer.Id)
                        return asIPGroup;
                }
            }

            //If we get here the specified server is not in any IP Group
            return null;
        }

        /// <summary>
        /// To AVOID TIMEOUTS on this call you should call this in a thread
        /// UnSahres a specific server from a shared IP
        /// </summary>
        /// <param name="con"></param>
        /// <param name="aServer"></param>
        /// <returns></returns>
        public bool UnshareServer(Connection con, Server aServer)
        {
            rcm.DoWebRequest(
                                                                  con, 
                                                                  CloudServerRequests.CloudServerRequestTypes.UnShareIPGroupFromServer,
                                                                  aServer);
            // As with delete, any status other than 200 OK returns false.
            if (con.ReturnStatusCode == HttpStatusCode.OK)
                return true;
            return false;
        }

        /// <summary>
        /// To AVOID TIMEOUTS on this call you should call this in a thread
        /// Causes the server to share a shared group and new eth1 interface is configured
        /// </summary>
        /// <param name="con"></param>
        /// <param name="aServer"></param>
        public void ShareAndConfigureServer(Connection con, Server aServer)
        {
            // Nothing is returned, so the outcome can only be read afterwards from
            // con.ReturnStatusCode.
            rcm.DoWebRequest(
                                                  con, 
                                                  CloudServerRequests.CloudServerRequestTypes.ShareAndConfigureIPGroupToServer,
                                                  aServer);
        }

        /// <summary>
        /// To AVOID TIMEOUTS on this call you should call this in a thread
        /// Causes the server to Share a group There is no action on the server such as bringing eth1 up
        /// </summary>
        /// <param name="con"></param>
        /// <param name="aServer"></param>
        public void ShareNoConfigureServer(Connection con, Server aServer)
        {
            // Builds the same URL as ShareAndConfigureServer. The two calls differ only in the
            // request type passed.
            rcm.DoWebRequest(
                                                  con, 
                                                  CloudServerRequests.CloudServerRequestTypes.ShareNoConfigureIPGroupToServer,
                                                  aServer);
        }
       
        #endregion
    } //class
} //namespace
