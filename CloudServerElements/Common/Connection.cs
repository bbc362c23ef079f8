using System;
using System.Linq;
using System.Net; 

namespace Gallerel.CloudServer.Elements.Common
{
    /// <summary>
    /// Holds the credentials, the token and management URL from authentication, and the status of
    /// the last request.
    /// </summary>
    public class Connection
    {
        //variables to hold our connection settings
        private static string _api_auth_url = "https://auth.api.galderel.com/v1.0";
        
        private string _userName;
        private string _loginPwd;
        private string _apiKey;
        private string _authKeyReturned;
        private string _xServerManagementUrl;
        private int _connectionID;
        private Connection.ConnectionState _curState;
        private HttpStatusCode _responseStatusCode;
        private string _responseStatusDescription;

        //our connection states
        //Initial     = We have not tried connecting to the specified server
        //AttemptingConnection = We have tried but have not received a reply yet
        //ConnectionEstablished =  We have received a connect message from the Server
        //Connected   = We are open and do not know of any type of error                 
        //DisConnected= We had a good connection but the server or client closed the connection
        //Error/Fault = There has been an exception thrown or other error that has terminated our connection
        public enum ConnectionState
        {
            Initial,
            AttemptingConnection,
            ConnectionEstablished,
            Connected,
            DisConnected,
            Error,
            Faulted
        }

        //for your use.. you need the path to authenticate
        public string Api_Auth_Url
        {
            get { return _api_auth_url; }
            // The backing field is static, so setting this on one Connection changes it for every
            // instance.
            set { _api_auth_url = value; }
        }

        //This is the URL the Cloud Servers API will use to make requests.
        //https://auth.api.galderel.com/v1/10024/servers
        //where the major versions are --- https://auth.api.galderel.com/v1.0/ 
        //Note that the URL returned above embeds an account identifier. 
        //In the example, the account identifier is 10024. 
        public string Api_Root_Url
        {
            get 
            {
                // Null until XServerManagementUrl has been set.
                if (string.IsNullOrEmpty(XServerManagementUrl))
                    return null;
                // Keeps everything up to and including ".com/", and the +5 is the length of
                // ".com/". If ".com/" is absent, IndexOf returns -1 and only the first four
                // characters are returned.
                int startSubStringLoc = XServerManagementUrl.IndexOf(".com/");
                return XServerManagementUrl.Substring(0,startSubStringLoc + 5 );
            }
        }
       
        //the username for connecting to API service
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        
        //service account password for connecting to API service
        public string LoginPwd
        {
            get { return _loginPwd; }
            set { _loginPwd = value; }
           
        }
        
        //service account API key
        public string ApiKey
        {
            get { return _apiKey; }
            set { _apiKey = value; }
        }

        //token returned after authentication for use with API
        public string AuthKey
        {
            get { return _authKeyReturned; }
            set { _authKeyReturned = value; }
        }
        
        //This is the URL the Cloud Servers API will use to make requests.
        //https://auth.api.galderel.com/v1/10024/servers
        //Note that the URL returned will embed an account identifier. 
        //In the example, the account identifier is 10024. 
        //Applications must use the provided URL and token for all subsequent
        //requests (see Cloud Servers API Reference 1.0 [13] for more detail).
        public string XServerManagementUrl
        {
            get { return _xServerManagementUrl; }
            set { _xServerManagementUrl = value; }
        }

        //Just in case.. for your own use.
        public int ConnectionID
        {
            get { return _connectionID; }
            set { _connectionID = value; }
        }

        //You need to set when your connection state changes
        public Connection.ConnectionState CurrentConnectionState
        {
            get { return _curState; }
            // Nothing in this class moves the state beyond Initial; callers must set it.
            set { _curState = value; }
        }
        
        //will be set by our request handler so you know 
        //what happened when you attempted a request.
        public HttpStatusCode ReturnStatusCode
        {
            // Until a request sets it, this holds 0, which is no named status, so it never reads
            // as OK on a fresh connection.
            get { return _responseStatusCode; }
            set { _responseStatusCode = value; }
        }
        //will be set by our request handler so you know 
        //what happened when you attempted a request.
        public string ReturnStatusDescription
        {
            get { return _responseStatusDescription; }
            set { _responseStatusDescription = value; }
        }

      

        //Connection class constructor
        public Connection( string uName, string aKey)
        {
            // Only the user name and key are set here. Password, token and management URL stay
            // null.
            UserName = uName;
            ApiKey = aKey;
            CurrentConnectionState = Connection.ConnectionState.Initial;
        } //New
    } //class
} //namespace
