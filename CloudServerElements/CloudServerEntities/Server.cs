using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
    /// <summary>
    /// Holds one server's details; ids, progress and paging values are ints, and everything else is
    /// a string.
    /// </summary>
    public class Server
    {
        //Variables used to represent a Server's parameters
        #region private variables
        private int _id;  
        private string _name;
        private string _hostID;
        private string _adminPass;
        private string _svrStatus;
        
        private string _ipGroupName;
        private string _ipGroupId;
      
        private int _imageID;
        private string _imageName;
      
        private int _flavorID;
        private string _flavorName;
        private string _flavorRam;
        private string _flavorDisk;
       
        /// <summary>
        /// Kept separately from _id; it is what server updates use.
        /// </summary>
        private int _server_Id;      //used on serverPUT/generic updates
        private int _progress;           //used on serverPUT/generic updates

         /// <summary>
         /// Limit and offset are used together to request one page of server results.
         /// </summary>
         private int _serverLimit;    //used in requesting paged results 
        private int _serverOffset;   //used in requesting paged results
        #endregion

        //Public Properties to be accessed by programs using this library
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        
        public string HostId
        {
            get { return _hostID; }
            set { _hostID = value; }
        }

        public string AdminPass
        {
            get { return _adminPass; }
            set { _adminPass = value; }
        }

        public string Status
        {
            get { return _svrStatus; }
            set { _svrStatus = value; }
        }

        public string FirstPublicIPAddress
        {
            get 
            {
                // An empty list gives "" rather than an index exception. PublicIPAddress must not
                // be set to null, or this throws.
                if (PublicIPAddress.Count == 0)
                    //naming consistent with rest of methods
                    return "";
                else
                    return PublicIPAddress[0];
            }
            // The setter ignores its value; the address always comes from PublicIPAddress.
            set { }
        }

        public string SharedIPGroupName
        {
            get { return _ipGroupName; }
            set { _ipGroupName = value; }
        }

        public string SharedIPGroupId
        {
            get { return _ipGroupId; }
            set { _ipGroupId = value; }
        }

        public int ImageId
        {
            get { return _imageID; }
            set { _imageID = value; }
        }

        public string ImageName
        {
            get { return _imageName; }
            set { _imageName = value; }
        }

        public int FlavorId
        {
            get { return _flavorID; }
            set { _flavorID = value; }
        }

        public string FlavorName
        {
            get { return _flavorName; }
            set { _flavorName = value; }
        }

        public string FlavorRAM
        {
            get { return _flavorRam; }
            set { _flavorRam = value; }
        }

        public string FormattedFlavorRAM
        {
            get
            {
                // Only null gives "". An empty string still gets the suffix, so FlavorRAM "" gives
                // " MB" and "512" gives "512 MB".
                if (FlavorRAM == null)
                    return "";
                else
                    return FlavorRAM + " MB";
            }
            set { }
        }

        public string FlavorDisk
        {
            get { return _flavorDisk; }
            set { _flavorDisk = value; }
        }

        public string FormattedFlavorDisk
        {
            get
            {
                // Same rule as FormattedFlavorRAM: "20" gives "20 GB", null gives "", and "" gives
                // " GB".
                if (FlavorDisk == null)
                    return "";
                else
                    return FlavorDisk + " GB";
            }
            set { }
            

        }

        public int ServerId
        {
            get { return _server_Id; }
            set { _server_Id = value; }
        }

        public int Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }

        public int ServerLimit
        {
            get { return _serverLimit; }
            set { _serverLimit = value; }
        }

        public int ServerOffset
        {
            get { return _serverOffset; }
            set { _serverOffset = value; }
        }

        public string ServerImageInfo
        {
            // Null parts show as nothing. For example, Name "web1", ImageName null and Status
            // "BUILD" give "Name: web1   Image:    Status: BUILD".
            get
            { return "Name: " + Name + "   Image: " + ImageName + "   Status: " + Status; }
        }

        public string ServerNameAndStatus
        {
            get
            { return "Name: " + Name + "   Status: " + Status; }
        }

        //Public Lists of IPs addresses
        public List<string> PublicIPAddress = new List<string>();
        public List<string> PrivateIPAddress = new List<string>();

        //A list of server Meta data
        public List<GalleRelMetaData> MetaDataList = new List<GalleRelMetaData>();

        #region Enumerations for identifying expected return columns
        //If you have a current server image we will use these enumerations
        //to find the proper column names in our received DataTable object.
        //To make things easy we will use the same exact 
        //names as the response headers which can make it easier to debug
        //through viewing these same exact names in the GalleRel API documentation

        public enum ServerColNames

        {
            /// <summary>
            /// Member names are meant to match the response column names exactly, so spelling and
            /// case matter.
            /// </summary>
            server_Id,                  //server_Id:  Integer, used when updating or listing servers  
            imageId,                        //imageId:  Integer
            metadata,                     // metadata:  List of 'Metadata' Objects
            hostId,                         // hostID: String?         
            status,                          //status: String  
            flavorId,                      //flavorId: Integer          
            id,                               // id:   Integer
            adminPass,               //adminPass: String
            name,                       //name: String
            progress,                     //  progress:  Integer, 
            addresses                  //addresses:   private and shared IP Lists
        }

        #endregion
        #region 'Enumerated' server status values
        //To help determine ServerStatus we will
        //use Enumerations to arrive at our return value
        //----
        //From GalleRel API
        //Resources may exist in several different states, which are the values in the
        //status attribute. The possible state values are:

        //ACTIVE This the normal, or a working, state – the server is running.
        //SUSPENDED The VM has been suspended – all memory is copied to disk – 
        //          but can be restored and resumed later.
        //DELETED The server was deleted – it no longer exists in the database, but 
        //        still remains in Openstack storage for future debugging and 
        //        troubleshooting.
        //QUEUE_RESIZE The VM is queued for a resize operation.
        //PREP_RESIZE Host has locked the VM in preparation for a resize state – 
        //            either a resize or a rebuild (they both run through resize).
        //RESIZE A resize is in progress.
        //VERIFY_RESIZE A resize has completed, resulting in a new VM, and is waiting 
        //              for a confirmation that the new VM is working. Once the resize 
        //              is confirmed, the original VM is deleted.
        //QUEUE_MOVE The VM is queued for a move operation.
        //PREP_MOVE Host has locked the VM in preparation for a move operation.
        //MOVE Move is in progress.
        //VERIFY_MOVE Move has completed, and we are waiting for confirmation.
        //RESCUE The VM is offline and is running the rescue system.
        //ERROR An error has occurred.
        //BUILD The VM is being created.
        //RESTORING The VM is in the process of being restored from database.
        //PASSWORD Changing the password for the VM.
        //REBUILD The VM is being completely reinstalled and all data that was on 
        //        the local storage is lost.
        //DELETE_IP The VM is having a network reconfiguration.
        //SHARE_IP_NO_CONFIG The VM is having a network reconfiguration.
        //SHARE_IP The VM is having a network reconfiguration.
        //REBOOT The VM is being rebooted.
        //HARD_REBOOT The VM is being hard rebooted.
        //UNKNOWN VM is in an unknown state.

        public enum ServerStatusValues
        {

            /// <summary>
            /// Members are numbered 0 to 22 in order, so default(ServerStatusValues) is ACTIVE.
            /// Inserting or reordering members changes the values of those after it.
            /// </summary>
            ACTIVE,
            SUSPENDED,
            DELETED,
            QUEUE_RESIZE,
            PREP_RESIZE,
            RESIZE,
            VERIFY_RESIZE,
            QUEUE_MOVE,
            PREP_MOVE,
            MOVE,
            VERIFY_MOVE,
            RESCUE,
            ERROR,
            BUILD,
            RESTORING,
            PASSWORD,
            REBUILD,
            DELETE_IP,
            SHARE_IP_NO_CONFIG,
            SHARE_IP,
            REBOOT,
            HARD_REBOOT,
            UNKNOWN
        }
        #endregion


    } //class
} //namespace
