using System;
using System.Linq;
using Gallerel.CloudServer.Elements.CloudServerEntities;

namespace Gallerel.CloudServer.Elements.Common
{
    /// <summary>
    /// Maps each request type to a path that is appended to the server management URL.
    /// </summary>
    public class CloudServerRequests
    {
        /// <summary>
        /// A missing value produces the marker text "Missing ID" or "NoIPAddress" instead of a
        /// path. The caller appends that text to the base URL like any other path, without checking
        /// it.
        /// </summary>
        private string TranslateRequest(CloudServerRequests.CloudServerRequestTypes theRequest, Server aServer)
        {
            switch (theRequest)
            {
                // All six actions share one path, and id 0 counts as unset. For example, id 42
                // gives "/servers/42/action", so the action type must be told apart outside the
                // URL.
                case CloudServerRequests.CloudServerRequestTypes.RebootServerHard:
                case CloudServerRequests.CloudServerRequestTypes.RebootServerSoft:
                case CloudServerRequests.CloudServerRequestTypes.RebuildServer:
                case CloudServerRequests.CloudServerRequestTypes.ReSizeServer:
                case CloudServerRequests.CloudServerRequestTypes.ConfirmServerResize:
                case CloudServerRequests.CloudServerRequestTypes.RevertServerResize:
                    //In these 6 methods the actual http command is a POST
                    //of the type (Actions#85:ServerAction) In order to
                    //use the actual Gallerel API we have
                    //to have a valid server ID

                    int sID = aServer.Id;
                    //In order to respond in affirmative operations we have to have a 'dirty' object.
                    //do something with the object to mark it as dirty in order to have it moved over.
                    
                    /* The minimum requirement to modify a server is "ServerInfo" + "The Server ID"
                    * <ServerInfo name="UpdatedThroughAPI02/18/11:06:37" password="NewPassword" preserveIp="true"/>
                    * names = 8-16 letter 
                    * password Start with one upper one lower and end with one number.  Total length = 10 letters
                    * */
                    if (sID == 0)
                        return "Missing ID";
                    else
                        return "/servers/" + sID.ToString() + "/action";

                case CloudServerRequests.CloudServerRequestTypes.CreateServer:
                    // The public IP path is used only when both a shared group id and a first
                    // public IP are set. Every other combination posts to "/servers.xml".
                    if (!String.IsNullOrEmpty(aServer.SharedIPGroupId))
                    {
                        if (!String.IsNullOrEmpty(aServer.FirstPublicIPAddress))
                            return "/servers/" + aServer.Id + "/ips/public/" + aServer.FirstPublicIPAddress + ".xml";
                        else
                            return "/servers" + ".xml";
                    }
                    else
                            return "/servers" + ".xml";
                    
                    
                case CloudServerRequests.CloudServerRequestTypes.DeleteServer:
                case CloudServerRequests.CloudServerRequestTypes.ChangeServerPassword:
                    // Unlike most paths here, this one carries no ".xml" suffix.
                    int sID2 = aServer.Id;
                    if (sID2 == 0)
                        return "Missing ID";
                    else
                        return "/servers/" + sID2.ToString();

                case CloudServerRequests.CloudServerRequestTypes.ListServerDetails:
                case CloudServerRequests.CloudServerRequestTypes.ListPagedServerDetails:
                    int sOffset = aServer.ServerOffset;
                    int sLimit = aServer.ServerLimit;
                    // A limit of 0 means unset and becomes 1000, while the offset is passed
                    // through unchanged. For example, limit 0 with offset 50 gives
                    // "?limit=1000&offset=50&now=…".
                    if (sLimit == 0)
                        sLimit = 1000;
                    return "/servers/" + "detail" + ".xml" + "?limit=" + sLimit +
                            "&offset=" + sOffset +
                            "&now=" +  System.DateTime.Now.Millisecond.ToString();
                case CloudServerRequests.CloudServerRequestTypes.ListServers:
                    return "/servers" + ".xml" + "?now=" + System.DateTime.Now.Millisecond.ToString();
                case CloudServerRequests.CloudServerRequestTypes.GetSpecificServerDetail:
                    int aId = aServer.Id;
                    if (aId == 0) //is the ID set?
                        return "Missing ID";
                    else
                        return "/servers/" + aId.ToString() + ".xml" + "?now=" + System.DateTime.Now.Millisecond.ToString();
                case CloudServerRequests.CloudServerRequestTypes.ListFlavors:
                    return "/flavors" + ".xml" + "?now=" + System.DateTime.Now.Millisecond.ToString();
                case CloudServerRequests.CloudServerRequestTypes.ListFlavorsDetails:
                    return "/flavors/detail" + ".xml" + "?now=" + System.DateTime.Now.Millisecond.ToString();
                case CloudServerRequests.CloudServerRequestTypes.ListImages:
                case CloudServerRequests.CloudServerRequestTypes.CreateImage:
                    return "/images" + ".xml" + "?now=" + System.DateTime.Now.Millisecond.ToString();
                case CloudServerRequests.CloudServerRequestTypes.ListImagesDetails:
                case CloudServerRequests.CloudServerRequestTypes.ListPagedImagesDetails:

                    // Image paging reads ServerOffset and ServerLimit from the Server object, with
                    // the same 0-to-1000 limit rule.
                    int limitsOffset = aServer.ServerOffset;
                    int limitsLimit = aServer.ServerLimit;
                    if (limitsLimit == 0)
                        limitsLimit = 1000;
                    return "/images/" + "detail" + ".xml" + "?limit=" + limitsLimit +
                            "&offset=" + limitsOffset + 
                            "&now=" + System.DateTime.Now.Millisecond.ToString();
                case CloudServerRequests.CloudServerRequestTypes.DeleteImage:
                    // The image id is read from aServer.ImageId, and 0 counts as unset.
                    int imageid = aServer.ImageId;
                    if (imageid == 0) //is the ID set?
                        return "Missing ID";
                    else
                        return "/images/" + imageid.ToString();
                case CloudServerRequests.CloudServerRequestTypes.ListAllSharedIPGroupsDetails:
                    return "/shared_ip_groups" + "/" + "detail" + ".xml" + "?now=" + System.DateTime.Now.Millisecond.ToString();
    
                case CloudServerRequests.CloudServerRequestTypes.CreateSharedIPGroup:
                    return "/shared_ip_groups" + ".xml";
              
                case CloudServerRequests.CloudServerRequestTypes.DeleteSharedIPGroup:
                    return "/shared_ip_groups" + "/" + aServer.SharedIPGroupId;
    
                case CloudServerRequests.CloudServerRequestTypes.ListSpecificSharedIPGroupDetail:
                    return "/shared_ip_groups" + "/" + aServer.SharedIPGroupId + ".xml" + "?now=" + System.DateTime.Now.Millisecond.ToString();
    
                case CloudServerRequests.CloudServerRequestTypes.GetCloudServerLimits:
                    return "/limits" + ".xml" + "?now=" + System.DateTime.Now.Millisecond.ToString();
    
                case CloudServerRequests.CloudServerRequestTypes.ShareNoConfigureIPGroupToServer:
                case CloudServerRequests.CloudServerRequestTypes.ShareAndConfigureIPGroupToServer:
                    // Both share types yield an identical path, so whatever distinguishes them is
                    // not carried in the URL.
                    int asID = aServer.Id;

                    return "/servers" + "/" + asID.ToString() + 
                            "/" + "ips/public" + 
                            "/" + aServer.FirstPublicIPAddress  + ".xml" ;

                case CloudServerRequests.CloudServerRequestTypes.UnShareIPGroupFromServer:
                    // The public address is part of the path, so without one only the
                    // "NoIPAddress" marker is returned.
                    if (String.IsNullOrEmpty(aServer.FirstPublicIPAddress))
                        return "NoIPAddress";
                    else
                    {
                        int uID = aServer.Id;
                        return "/servers" + "/" + uID.ToString() +
                               "/" + "ips/public" + "/" + aServer.FirstPublicIPAddress + ".xml";
                    }

                default:
                    // Types with no case fall through to here and yield just ".xml". These are
                    // ListPagedFlavorDetails, GetSpecificFlavorDetail, GetSpecificImageDetail,
                    // GetCloudServerAPIVersion and ListPagedIPGroupDetail.
                    return ".xml"; //no XML request can be issued
            } //switch

        }

        /// <summary>
        /// This must be sent by this method in order to keep track of the various nuances of 
        /// what type of request is being made on the specific resource as dictated by the
        /// API documentation located at https://servers-api-prod.galderel.com/docs
        /// </summary>
        /// <param name="xManUrl"></param>
        /// <param name="whichRequest"></param>
        /// <param name="aServer"></param>
        /// <returns></returns>
        public string BuildRequestString(string xManUrl, 
                                         CloudServerRequests.CloudServerRequestTypes whichRequest,
                                         Server aServer)
        {
            // This is plain concatenation. Paths start with "/", so a base URL ending in "/"
            // produces a double slash.
            xManUrl = xManUrl + TranslateRequest(whichRequest, aServer);
            return xManUrl; 
           
        } //BuildRequestString

        #region Web Page Request Strings
            /// <summary>
            /// These are strings 'http requests' will use to represent HTTP Request Type.
            /// </summary>
            public enum CloudServerRequestTypes
            {
                ListServers,    //GET:/servers - gets us a list of all servers in System
                ListServerDetails,  //GET:/servers{page limits}-when 413 result (OverLimit)
                ListPagedServerDetails, //Get:/servers{page limits} when 413 result (OverLimit
                
                CreateServer,           //POST:/servers - creates '1' new server
                DeleteServer,            //DELETE-servers - deletes '1' server

                GetSpecificServerDetail ,     //GET:/servers/{serverid}- will get the details of one server
                ChangeServerPassword,   //PUT./change password/change server name/change IP

                RebootServerHard,       //REBOOT:/servers/{serverid} - server reboots
                RebootServerSoft,      // "      "       "          " - server reboots
                RebuildServer,          //RESIZE:/servers/{serverid} - server rebuilds
                ReSizeServer,           // "           "          " - server gets resized
                ConfirmServerResize,    // " "           "         " - Accepts that server has been correctly resized
                RevertServerResize,      // " "          "         " - Returns server back to previous resize save

                ShareNoConfigureIPGroupToServer,        //X-Shared-Config:/servers/{serverid}/ips/public/{ip_address}GroupId
                ShareAndConfigureIPGroupToServer,        //X-Shared-Config:/servers/{serverid}/ips/public/{ip_address}GroupId
                UnShareIPGroupFromServer,                  //X-Shared-Config:/servers/{serverid}/ips/public/{ip_address}
                
                ListFlavors,     //same as below...    //GET:/flavors - gets all of our flavor info
                ListFlavorsDetails,     //GET:/flavors - gets all of our flavor detail info
                ListPagedFlavorDetails,     //GET:/flavors - gets all of our flavor detail info

                GetSpecificFlavorDetail,     //GET:/flavors/{FlavorID} - retrieves info for of specific flavor

                ListImages, //"/images"
                ListImagesDetails,
                ListPagedImagesDetails,

                GetSpecificImageDetail,    //GET:/images:'Represents an operating system asset' (an OS)
                CreateImage,                   //POST:/images/{imageId} - creates 1 image 
                DeleteImage,                     //DETAIL:.../{imageId} - removes image from system

                GetCloudServerAPIVersion,  //GET:/versions-returns a list of supported service versions

                GetCloudServerLimits,       //GET:/limits - don't need

                ListAllSharedIPGroupsDetails, //GET:/shared_ip_groups/detail-Lists details of all shared IP groups
                                       //       ?limit=2 
                                       //       ?offset=50
                ListSpecificSharedIPGroupDetail, //GET:/shared_ip_groups/{sharedIpgroupID} - will list details for 1 IP group

                ListPagedIPGroupDetail, //GET:/shared_ip_groups/detail{page limits}-when 413 result (OverLimit)
     
                CreateSharedIPGroup,            //POST:/shared_ip_groups - creates a IP group

                DeleteSharedIPGroup,             //DETAIL:/shared_ip_groups/{sharedIpgroupId} - removes share IPGrp from the list

            }
            #endregion

    } //class
} //namespace
