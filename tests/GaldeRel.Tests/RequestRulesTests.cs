/*
 * Checks the request layer directly: the URLs BuildRequestString makes from a fixed base, the XML
 * bodies CreateXMLDocument builds, and how DoWebRequest reports not-found, unauthorized and
 * unreachable answers on the Connection. The URL and body tests make no network calls. Only the
 * last test uses the fixture's cloud, and it logs in afresh because it damages its own Connection.
 */
using System.IO;
using System.Net;
using System.Xml;
using Gallerel.CloudServer.Elements.Common;
using Gallerel.CloudServer.Elements.CloudServerEntities;
using Xunit;

namespace GaldeRel.Tests
{
    // The rules the library rests on: request URLs, request bodies and the error paths of DoWebRequest.
    [Collection("cloud")]
    public class RequestRulesTests
    {
        /// <summary>
        /// Base is only joined onto to build URLs, never requested, so it need not point at
        /// anything that answers.
        /// </summary>
        private const string Base = "http://cloud/v1.0/1";
        private readonly CloudFixture _cloud;
        private readonly CloudServerRequests _requests = new CloudServerRequests();

        public RequestRulesTests(CloudFixture cloud)
        {
            _cloud = cloud;
        }

        private string Url(CloudServerRequests.CloudServerRequestTypes type, Server aServer)
        {
            return _requests.BuildRequestString(Base, type, aServer);
        }

        [Fact]
        public void RequestStrings()
        {
            // ServerLimit 0 comes out as limit=1000 in the paged URL. Nothing after now= is pinned
            // down by the test.
            Server svr = new Server { Id = 42, ServerLimit = 0, ServerOffset = 5 };
            Assert.Equal(Base + "/servers/42/action", Url(CloudServerRequests.CloudServerRequestTypes.RebootServerSoft, svr));
            Assert.StartsWith(Base + "/servers/detail.xml?limit=1000&offset=5&now=", Url(CloudServerRequests.CloudServerRequestTypes.ListPagedServerDetails, svr));

            Assert.Equal(Base + "/servers.xml", Url(CloudServerRequests.CloudServerRequestTypes.CreateServer, svr));
            // With a group id and a public IP set, the same CreateServer type gives the share URL
            // for that address instead of /servers.xml.
            svr.SharedIPGroupId = "7";
            svr.PublicIPAddress.Add("192.0.2.9");
            Assert.Equal(Base + "/servers/42/ips/public/192.0.2.9.xml", Url(CloudServerRequests.CloudServerRequestTypes.CreateServer, svr));

            // With no public IP, the builder returns the base with NoIPAddress appended directly,
            // with no slash.
            Assert.Equal(Base + "NoIPAddress", Url(CloudServerRequests.CloudServerRequestTypes.UnShareIPGroupFromServer, new Server { Id = 42 }));
        }

        [Fact]
        public void RequestBodies()
        {
            Server svr = new Server { Name = "web", ImageId = 2, FlavorId = 3, SharedIPGroupId = "9" };
            svr.MetaDataList.Add(new GalleRelMetaData("role", "db"));
            CreateXMLDocument create = new CreateXMLDocument();
            create.BuildCreateServerRequest(svr);
            // The create body holds name, image, flavor and group as attributes of its root
            // element, and each metadata entry as a meta child with a key attribute.
            Assert.Equal("web|2|3|9", string.Join("|", Attr(create, "name"), Attr(create, "imageId"), Attr(create, "flavorId"), Attr(create, "sharedIpGroupId")));
            Assert.Equal("db", create.MainXmlDocument.DocumentElement["metadata"]["meta"].InnerText);
            Assert.Equal("role", create.MainXmlDocument.DocumentElement["metadata"]["meta"].GetAttribute("key"));
            // the body can be written by any XmlWriter, with no empty namespace on the children
            StringWriter written = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(written))
            {
                create.MainXmlDocument.WriteTo(writer);
            }
            Assert.DoesNotContain("xmlns=\"\"", written.ToString());

            Assert.Equal("HARD", Attr(Reboot(CloudServerRequests.CloudServerRequestTypes.RebootServerHard), "type"));
            Assert.Equal("SOFT", Attr(Reboot(CloudServerRequests.CloudServerRequestTypes.RebootServerSoft), "type"));

            Assert.Equal("resize 4", Resize(CloudServerRequests.CloudServerRequestTypes.ReSizeServer));
            // Confirm and revert carry no flavorId, so only the root element's name tells them
            // apart from resize.
            Assert.Equal("confirmResize ", Resize(CloudServerRequests.CloudServerRequestTypes.ConfirmServerResize));
            Assert.Equal("revertResize ", Resize(CloudServerRequests.CloudServerRequestTypes.RevertServerResize));

            CreateXMLDocument group = new CreateXMLDocument();
            // With "0" as the second argument, the group body gets no child elements.
            group.BuildCreateSharedIPGroupRequest("grp", "0");
            Assert.False(group.MainXmlDocument.DocumentElement.HasChildNodes);
        }

        private static string Attr(CreateXMLDocument doc, string name)
        {
            return doc.MainXmlDocument.DocumentElement.GetAttribute(name);
        }

        private static CreateXMLDocument Reboot(CloudServerRequests.CloudServerRequestTypes type)
        {
            CreateXMLDocument doc = new CreateXMLDocument();
            doc.BuildRebootServerRequest("web", type);
            return doc;
        }

        /// <summary>
        /// Returns the root element's name and its flavorId, which is what tells the three resize
        /// kinds apart.
        /// </summary>
        private static string Resize(CloudServerRequests.CloudServerRequestTypes type)
        {
            CreateXMLDocument doc = new CreateXMLDocument();
            doc.BuildReSizeServerRequest(4, type);
            return doc.MainXmlDocument.DocumentElement.Name + " " + Attr(doc, "flavorId");
        }

        [Fact]
        public void UnknownServerIsNotFound_UnknownTokenIsUnauthorized_NoAnswerIsFaulted()
        {
            // A fresh login, since this test overwrites the token and the management URL on its
            // Connection.
            Connection con = _cloud.Login(CloudFixture.ApiKey);
            GalleRelConnectionManager rcm = new GalleRelConnectionManager();

            // DoWebRequest returns null instead of throwing, and records the Error state and the
            // HTTP status on the Connection.
            Assert.Null(rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.GetSpecificServerDetail, new Server { Id = 999 }));
            Assert.Equal(Connection.ConnectionState.Error, con.CurrentConnectionState);
            Assert.Equal(HttpStatusCode.NotFound, con.ReturnStatusCode);

            con.AuthKey = "not-a-token";
            // ListServers needs no server fields, so null is passed for the Server.
            Assert.Null(rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.ListServers, null));
            Assert.Equal(HttpStatusCode.Unauthorized, con.ReturnStatusCode);

            // nothing answers there
            con.XServerManagementUrl = "http://127.0.0.1:1/servers.api.galderel.com/v1.0/1";
            // When a request gets no answer at all, the state becomes Faulted, while an HTTP error
            // status gives Error.
            Assert.Null(rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.ListServers, null));
            Assert.Equal(Connection.ConnectionState.Faulted, con.CurrentConnectionState);
        }
    }
}
