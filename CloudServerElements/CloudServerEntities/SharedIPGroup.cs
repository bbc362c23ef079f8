using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
    /// <summary>
    /// Built from one "sharedIpGroup" row of a DataSet read from the service XML. Any property
    /// whose column is absent from the row's table stays null.
    /// </summary>
    public class SharedIPGroup
    {
        //This property can be retrieved but not set
        public string SharedIpGroup_GroupId { get; set; }
        //PUT Properties
        public string Id { get; set; }
        //PUT Properties
        public string Name { get; set; }
        //PUT Properties
        public List<int> servers { get; set; } //Or these can be retrieved
        //This property can be retrieved but not set
        //The GET will be uncertain if there is a 'port' number all you need is ip address
        public string SharedIpGroup_IPAddress { get; set; }
        //This property can be retrieved but not set
        public string ServerCount { get; set; }


        public string SharedIpGroup2String
        {
            get
            {
                // Three spaces separate the two parts, and a null part adds nothing. For example,
                // Name "web" with no address gives "web   ".
                return Name + "   " + SharedIpGroup_IPAddress;
            }
            
        }


        public SharedIPGroup()
        {}
        
        /// <summary>
        /// Each scalar is copied only when its column exists, so a partial row leaves the rest
        /// null. servers is always set to a new list, even when there are no child rows.
        /// </summary>
        public SharedIPGroup(DataRow sharedIPGroupRow)
        {

            if (SharedIPGroupColumnExists(sharedIPGroupRow, SharedIPGroup.SharedIPGroupColNames.Id))
                Id = sharedIPGroupRow["Id"].ToString();

            if (SharedIPGroupColumnExists(sharedIPGroupRow, SharedIPGroup.SharedIPGroupColNames.name))
                Name = sharedIPGroupRow["name"].ToString();

            if (SharedIPGroupColumnExists(sharedIPGroupRow, SharedIPGroup.SharedIPGroupColNames.sharedIpGroup_Id))
                SharedIpGroup_GroupId = sharedIPGroupRow["sharedIpGroup_Id"].ToString();

            LoadServerList(sharedIPGroupRow);

        }
        void LoadServerList(DataRow sharedIPGroupRow)
        {
            servers = new List<int>();
            servers.Clear();

            //Look at the below data.
            //Servers_Id is the Parent Id; the servers_server relation
            //gives us the child rows holding the real server ids.
            /* 
            <servers>
              <Servers_Id>65</Servers_Id> -- Do Not Know what this means It isn't a server

               <server>  --Real server id starts here
                  <id>21742</id> 
               </server>

               <server>
                 <id>23931</id>  ---another rea server Id
               </server>            

              </servers>

             */

            foreach (DataRow drSvrIDs in sharedIPGroupRow.GetChildRows("sharedIpGroup_servers"))
            {

                // Ids sit two relations down: group row, then "sharedIpGroup_servers", then
                // "servers_server". A group with no such rows ends with an empty list, not null.
                foreach (DataRow drSvr in drSvrIDs.GetChildRows("servers_server"))
                {

                    if (SharedIPGroupColumnExists(sharedIPGroupRow, SharedIPGroup.SharedIPGroupColNames.sharedIpGroup_Id))
                        SharedIpGroup_GroupId = sharedIPGroupRow["sharedIpGroup_Id"].ToString();

                    //Now the drSvr has an element (named)'id'
                    //So make sure the 'id' column exists and store the value
                    if (drSvr.Table.Columns.Contains("id"))
                    {
                        // Convert.ToInt32 throws on DBNull or non-numeric text, so one bad id
                        // stops the whole group from being built.
                        int i = Convert.ToInt32(drSvr["id"]);
                        servers.Add(i);
                    }
                } 
             
            } //collect Server IDs
        } //LoadSvrList

        #region  enums to remove consts from returns
        /// <summary>
        /// The enum member's name is used as the column name, so renaming a member changes which
        /// column is checked.
        /// </summary>
        private bool SharedIPGroupColumnExists(DataRow therow, SharedIPGroup.SharedIPGroupColNames whichColumn)
        {
            if (therow.Table.Columns.Contains(whichColumn.ToString()))
                return true;
            else
            {
                return false;
            }
        }
       
        //This enum will do checking if the DataRow Column exists
        //in our returned values i.e. "If (therow.Table.Columns.Contains(ShareIPGroupColNames.Id.ToString()))"
        private enum SharedIPGroupColNames
        {
            /// <summary>
            /// Members are spelled exactly like the response columns, which is why name is lower
            /// case.
            /// </summary>
            Id,
            name,
            sharedIpGroup_Id
        }
        #endregion  //enums to remove consts from returns
    } //class
} //namespace
