/*
 * Sends Cloud Servers API calls over one shared HttpClient. SetupCloudConnection logs in and
 * stores the token and management url in the Connection, and DoWebRequest then uses them to send
 * each request type with its verb and XML body, and reads the XML answer into a DataSet. Both go
 * through SendRequest, which writes the status code, the reason and, on failure, the connection
 * state into the Connection, so callers read con after every call. SetupCloudConnection must run
 * first, because DoWebRequest takes its token, and for every type but the version request its base
 * url, from con.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Gallerel.CloudServer.Elements.CloudServerEntities;

namespace Gallerel.CloudServer.Elements.Common
{
    public class GalleRelConnectionManager : ICloudConnections
    {
        #region PRIVATE CLASS MEMBERS

        //one client for every manager; the requests themselves are synchronous
        private static readonly HttpClient _httpClient = new HttpClient();

        #endregion PRIVATE CLASS MEMBERS

        /// <summary>
        /// Logs in at con.Api_Auth_Url and keeps the returned token and management url in con.
        /// </summary>
        /// <param name="con"></param>
        /// <returns></returns>
        public Connection SetupCloudConnection(Connection con)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, con.Api_Auth_Url);
            request.Headers.Add("X-Auth-User", con.UserName);
            request.Headers.Add("X-Auth-Key", con.ApiKey);

            // The state is set before the send, so SendRequest can overwrite it with Faulted or
            // Error; on failure AuthKey and XServerManagementUrl keep whatever values they had
            // before.
            con.CurrentConnectionState = Connection.ConnectionState.AttemptingConnection;
            using (HttpResponseMessage response = SendRequest(con, request))
            {
                if (response == null)
                    return con;

                // A missing header gives null here, and the state still becomes
                // ConnectionEstablished, because only the status code checked in SendRequest
                // decides success.
                con.AuthKey = HeaderValue(response, "X-Auth-Token");
                con.XServerManagementUrl = HeaderValue(response, "X-Server-Management-Url");
                con.CurrentConnectionState = Connection.ConnectionState.ConnectionEstablished;
            }
            // The same object that was passed in is changed and returned, so the caller may also
            // ignore the return value.
            return con;
        }

        /// <summary>
        /// Sends one request of the Cloud Servers API and reads the XML answer into a DataSet.
        /// Returns null when the call failed or the answer has no body.
        /// </summary>
        /// <param name="con"></param>
        /// <param name="reqType"></param>
        /// <param name="aServer"></param>
        /// <returns></returns>
        public DataSet DoWebRequest(Connection con, CloudServerRequests.CloudServerRequestTypes reqType, Server aServer)
        {
            string baseUrl = con.XServerManagementUrl;
            // The version request goes to the API root, which sits above the account path held in
            // the management url.
            if (reqType == CloudServerRequests.CloudServerRequestTypes.GetCloudServerAPIVersion)
                baseUrl = con.Api_Root_Url;

            string url = new CloudServerRequests().BuildRequestString(baseUrl, reqType, aServer);
            // The token header is added to every request, the version request included; the verb
            // comes from RequestMethod.
            HttpRequestMessage request = new HttpRequestMessage(RequestMethod(reqType), url);
            request.Headers.Add("X-Auth-Token", con.AuthKey);

            // Only the writing request types get a body; every other type goes out with no
            // content.
            string body = RequestBody(reqType, aServer);
            if (body != null)
            {
                PostRequestBody postBody = new PostRequestBody(body);
                // Only RequestBodyLength bytes, starting at offset 0, are sent from the buffer
                // that PostRequestBody holds.
                request.Content = new ByteArrayContent(postBody.RequestBody, 0, postBody.RequestBodyLength);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/xml");
            }

            using (HttpResponseMessage response = SendRequest(con, request))
            {
                // Null means one of two things: the send failed, or the status was not 2xx. In
                // both cases con.ReturnStatusCode and the state tell which.
                if (response == null)
                    return null;

                // The stream is read synchronously. A success with an empty body also returns
                // null, so callers tell it apart from a failure by con.ReturnStatusCode, not by
                // the null.
                string answer = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
                if (string.IsNullOrEmpty(answer))
                    return null;

                DataSet ds = new DataSet();
                // ReadXml infers the tables from the element names, so for example server elements
                // end up in a table named server, with nested elements as related tables.
                ds.ReadXml(new StringReader(answer));
                return ds;
            }
        }

        #region Private Methods

        //sends the request and records what came back in con; null when the call failed
        private HttpResponseMessage SendRequest(Connection con, HttpRequestMessage request)
        {
            // HttpClient.Send is the blocking call, so the whole request runs on the caller's
            // thread.
            HttpResponseMessage response;
            try
            {
                response = _httpClient.Send(request);
            }
            catch (Exception ex)
            {
                //nothing answered: refused, unreachable or timed out
                con.ReturnStatusCode = 0;
                con.ReturnStatusDescription = ex.Message;
                con.CurrentConnectionState = Connection.ConnectionState.Faulted;
                return null;
            }

            // The code and reason are recorded for every answer, success or not, so callers can
            // report them either way.
            con.ReturnStatusCode = response.StatusCode;
            con.ReturnStatusDescription = response.ReasonPhrase;
            // Only 200 to 299 count as success. On success the state is left as it was, so an
            // earlier Error stays until the next login sets it again.
            if (response.IsSuccessStatusCode)
                return response;

            // The failed response is disposed here, because its body is never read and callers
            // only get null.
            con.CurrentConnectionState = Connection.ConnectionState.Error;
            response.Dispose();
            return null;
        }

        private static string HeaderValue(HttpResponseMessage response, string headerName)
        {
            IEnumerable<string> values;
            // Several values of one header are joined with commas, e.g. two X-Auth-Token values a
            // and b give "a,b"; an absent header gives null.
            if (response.Headers.TryGetValues(headerName, out values))
                return string.Join(",", values);
            return null;
        }

        //the verb of each request type, as the comments of CloudServerRequestTypes give it
        private static HttpMethod RequestMethod(CloudServerRequests.CloudServerRequestTypes reqType)
        {
            // This switch must match RequestBody: a type missing here goes out as GET, which is
            // also how list, detail and version requests are sent.
            switch (reqType)
            {
                case CloudServerRequests.CloudServerRequestTypes.CreateServer:
                case CloudServerRequests.CloudServerRequestTypes.RebootServerHard:
                case CloudServerRequests.CloudServerRequestTypes.RebootServerSoft:
                case CloudServerRequests.CloudServerRequestTypes.RebuildServer:
                case CloudServerRequests.CloudServerRequestTypes.ReSizeServer:
                case CloudServerRequests.CloudServerRequestTypes.ConfirmServerResize:
                case CloudServerRequests.CloudServerRequestTypes.RevertServerResize:
                case CloudServerRequests.CloudServerRequestTypes.CreateImage:
                case CloudServerRequests.CloudServerRequestTypes.CreateSharedIPGroup:
                    return HttpMethod.Post;
                case CloudServerRequests.CloudServerRequestTypes.ChangeServerPassword:
                case CloudServerRequests.CloudServerRequestTypes.ShareNoConfigureIPGroupToServer:
                case CloudServerRequests.CloudServerRequestTypes.ShareAndConfigureIPGroupToServer:
                    return HttpMethod.Put;
                case CloudServerRequests.CloudServerRequestTypes.DeleteServer:
                case CloudServerRequests.CloudServerRequestTypes.DeleteImage:
                case CloudServerRequests.CloudServerRequestTypes.DeleteSharedIPGroup:
                case CloudServerRequests.CloudServerRequestTypes.UnShareIPGroupFromServer:
                    return HttpMethod.Delete;
                default:
                    return HttpMethod.Get;
            }
        }

        //the XML body of the writing requests; null for the others
        private static string RequestBody(CloudServerRequests.CloudServerRequestTypes reqType, Server aServer)
        {
            // The document is created even for types that then return null with no body.
            CreateXMLDocument doc = new CreateXMLDocument();
            switch (reqType)
            {
                // Each of these types needs a non-null aServer; a null one throws when its members
                // are read, before anything is sent.
                case CloudServerRequests.CloudServerRequestTypes.CreateServer:
                    doc.BuildCreateServerRequest(aServer);
                    break;
                case CloudServerRequests.CloudServerRequestTypes.ChangeServerPassword:
                    doc.BuildChangePasswordRequest(aServer.Name, aServer.AdminPass);
                    break;
                case CloudServerRequests.CloudServerRequestTypes.RebootServerHard:
                case CloudServerRequests.CloudServerRequestTypes.RebootServerSoft:
                    doc.BuildRebootServerRequest(aServer.Name, reqType);
                    break;
                case CloudServerRequests.CloudServerRequestTypes.RebuildServer:
                    doc.BuildRebuildServerRequest(aServer.ImageId);
                    break;
                case CloudServerRequests.CloudServerRequestTypes.ReSizeServer:
                case CloudServerRequests.CloudServerRequestTypes.ConfirmServerResize:
                case CloudServerRequests.CloudServerRequestTypes.RevertServerResize:
                    // The request type is passed on so that one builder covers resize, confirm and
                    // revert.
                    doc.BuildReSizeServerRequest(aServer.FlavorId, reqType);
                    break;
                case CloudServerRequests.CloudServerRequestTypes.ShareNoConfigureIPGroupToServer:
                    doc.BuildShareIPGroupRequest(aServer.SharedIPGroupId, false);
                    break;
                case CloudServerRequests.CloudServerRequestTypes.ShareAndConfigureIPGroupToServer:
                    doc.BuildShareIPGroupRequest(aServer.SharedIPGroupId, true);
                    break;
                case CloudServerRequests.CloudServerRequestTypes.CreateImage:
                    doc.BuildCreateImageRequest(aServer.ImageName, aServer.Id.ToString());
                    break;
                case CloudServerRequests.CloudServerRequestTypes.CreateSharedIPGroup:
                    doc.BuildCreateSharedIPGroupRequest(aServer.SharedIPGroupName, aServer.Id.ToString());
                    break;
                default:
                    return null;
            }
            // The built document is sent as its OuterXml text.
            return doc.MainXmlDocument.OuterXml;
        }

        #endregion Private Methods
    }
}
