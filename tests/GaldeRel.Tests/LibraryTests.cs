/*
 * Exercises each library manager against the cloud from CloudFixture: login, flavors and images,
 * server actions, shared IP groups, options and limits, and local storage of accounts and
 * passwords. Each test makes its own servers, images or groups on the shared cloud, so it finds
 * them by id rather than relying on list positions or counts. Changes are read back through
 * CloudFixture.Detail or the list calls, using the same loaders the control uses. ReturnStatusCode
 * is read from Con right after the call it is meant to report on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using Gallerel.CloudServer.Elements.Common;
using Gallerel.CloudServer.Elements.CloudServerEntities;
using Gallerel.CloudServer.Elements.Config;
using Gallerel.GaldeRelServers.UserInfo;
using Xunit;

namespace GaldeRel.Tests
{
    // One short test for each thing the library does, run against the cloud stand-in.
    [Collection("cloud")]
    public class LibraryTests
    {
        /// <summary>
        /// Con and SvrMan are the fixture's shared objects, so every request here uses its login.
        /// The two managers below are created again for each test, because xUnit builds a new
        /// instance of the class for each test.
        /// </summary>
        private readonly CloudFixture _cloud;
        private readonly Connection _con;
        private readonly ServerManager _svrMan;
        private readonly ImageManager _imgMan = new ImageManager();
        private readonly SharedIPGroupManager _ipMan = new SharedIPGroupManager();

        public LibraryTests(CloudFixture cloud)
        {
            _cloud = cloud;
            _con = cloud.Con;
            _svrMan = cloud.SvrMan;
        }

        #region Login, flavors and images

        [Fact]
        public void LoginKeepsTokenAndManagementUrl_WrongKeyIsUnauthorized()
        {
            // A separate login, so the shared Con keeps its own token and state.
            Connection good = _cloud.Login(CloudFixture.ApiKey);
            Assert.Equal(Connection.ConnectionState.ConnectionEstablished, good.CurrentConnectionState);
            Assert.False(string.IsNullOrEmpty(good.AuthKey));
            // EndsWith leaves the front of the URL unchecked and tests only the path part that the
            // login answer supplies.
            Assert.EndsWith("/servers.api.galderel.com/v1.0/10024", good.XServerManagementUrl);

            // A wrong key does not throw. The failure shows as the Error state, with the HTTP
            // status kept on the Connection.
            Connection bad = _cloud.Login("wrong");
            Assert.Equal(Connection.ConnectionState.Error, bad.CurrentConnectionState);
            Assert.Equal(HttpStatusCode.Unauthorized, bad.ReturnStatusCode);
        }

        [Fact]
        public void FlavorDetailsLoadIdNameRamDisk()
        {
            FlavorManager flavorMan = new FlavorManager();
            DataSet ds = flavorMan.GetFlavorsDetailList(_con);
            // Rows[2] is the third flavor in the cloud's order. The loaded values are strings, so
            // RAM and disk are compared as text such as "1024".
            Flavor third = flavorMan.LoadFlavorValues(ds.Tables["flavor"].Rows[2]);

            Assert.Equal("3", third.Id);
            Assert.Equal("1GB server", third.Name);
            Assert.Equal("1024", third.Ram);
            Assert.Equal("40", third.Disk);
        }

        [Fact]
        public void ImageDetailsLoad_PagedListHoldsEachImageOnce()
        {
            GallerelImage first = _imgMan.LoadImageValues(_imgMan.GetImageDetailList(_con).Tables["image"].Rows[0]);
            Assert.Equal("1", first.ImageId);
            Assert.Equal("Windows Server 2008 R2 x64", first.Name);
            Assert.Equal("ACTIVE", first.Status);

            // Tests in one collection run one at a time, so no other test changes the image count
            // between this list and the paged one.
            int total = _imgMan.GetImageDetailList(_con).Tables["image"].Rows.Count;
            // The paged call must give the same images as the plain list: as many rows as total,
            // and no id twice.
            List<string> paged = _imgMan.GetPagedImageListDetails(_con, 2).Tables["image"].Rows
                                        .Cast<DataRow>().Select(r => _imgMan.LoadImageValues(r).ImageId).ToList();
            Assert.True(total >= 4);
            Assert.Equal(total, paged.Count);
            Assert.Equal(total, paged.Distinct().Count());
        }

        [Fact]
        public void CreateImageFromServer_ThenItIsListed()
        {
            Server source = _cloud.CreateServer("image-source", 3);
            // CreateNewImage names the new image from the server's ImageName, so ImageName is set
            // before the call.
            source.ImageName = "nightly backup";

            DataSet created = _imgMan.CreateNewImage(_con, source);
            GallerelImage image = _imgMan.LoadImageValues(created.Tables["image"].Rows[0]);

            Assert.Equal(HttpStatusCode.OK, _con.ReturnStatusCode);
            Assert.False(string.IsNullOrEmpty(image.Created));
            // Single fails on zero or on several matches, so this checks that the new image is
            // listed exactly once and carries the name given.
            GallerelImage listed = _imgMan.GetImageDetailList(_con).Tables["image"].Rows.Cast<DataRow>()
                                          .Select(_imgMan.LoadImageValues).Single(i => i.ImageId == image.ImageId);
            Assert.Equal("nightly backup", listed.Name);
        }

        [Fact]
        public void DeleteImage_ThenItIsGone()
        {
            Server source = _cloud.CreateServer("image-to-delete", 3);
            source.ImageName = "doomed";
            string imageId = _imgMan.LoadImageValues(_imgMan.CreateNewImage(_con, source).Tables["image"].Rows[0]).ImageId;

            // DeleteImage takes the image id from a Server's ImageId, so the string id from the
            // loader is turned back into an int.
            _imgMan.DeleteImage(_con, new Server { ImageId = Convert.ToInt32(imageId) });

            Assert.Equal(HttpStatusCode.OK, _con.ReturnStatusCode);
            Assert.DoesNotContain(_imgMan.GetImageDetailList(_con).Tables["image"].Rows.Cast<DataRow>(),
                                  r => _imgMan.LoadImageValues(r).ImageId == imageId);
        }

        #endregion

        #region Servers

        [Fact]
        public void ServerDetailsLoadNamesAndAddresses_SpecificDetailIsTheOneAsked()
        {
            // Flavor 4 is the one the cloud names "2GB server", as the assertion below shows.
            Server made = _cloud.CreateServer("web-01", 4);

            DataSet list = _svrMan.GetServerListDetails(_con);
            // The list also holds servers made by other tests, so this one is picked by id.
            // LoadServerValues resolves the flavor and image names through the fixture's lists.
            Server listed = list.Tables["server"].Rows.Cast<DataRow>()
                                .Select(r => _svrMan.LoadServerValues(r, _con, _cloud.Flavors, _cloud.Images))
                                .Single(s => s.Id == made.Id);
            Assert.Equal("web-01", listed.Name);
            Assert.Equal("ACTIVE", listed.Status);
            Assert.Equal("2GB server", listed.FlavorName);
            Assert.Equal("Windows Server 2008 R2 x64", listed.ImageName);
            // The new server must have exactly one public and one private address, and the two
            // must differ.
            Assert.Single(listed.PublicIPAddress);
            Assert.Single(listed.PrivateIPAddress);
            Assert.NotEqual(listed.PublicIPAddress[0], listed.PrivateIPAddress[0]);

            // Detail asks for the single server by Id. A matching HostId shows that the answer is
            // for the server asked for.
            Server detail = _cloud.Detail(made);
            Assert.Equal(made.Id, detail.Id);
            Assert.Equal(made.HostId, detail.HostId);
        }

        [Fact]
        public void CreateServerWithMetadata_AndInASharedIPGroup()
        {
            Server newServer = new Server { Name = "meta-01", ImageId = 2, FlavorId = 3 };
            newServer.MetaDataList.Add(new GalleRelMetaData("role", "db"));
            newServer.MetaDataList.Add(new GalleRelMetaData("tier", "gold"));
            Server made = _cloud.CreateServer(newServer);

            Assert.False(string.IsNullOrEmpty(made.AdminPass));
            DataTable meta = _svrMan.GetSpecificServerDetail(_con, made).Tables["meta"];
            // The meta table keeps entries in the order they were sent, with each value in the
            // meta_Text column.
            Assert.Equal(new[] { "role=db", "tier=gold" }, meta.Rows.Cast<DataRow>().Select(r => r["key"] + "=" + r["meta_Text"]));

            // the shared-IP form, as the create screen sends it for a chosen group
            Server first = _cloud.CreateServer("grp-first", 3);
            // Passing a server Id puts that server into the new group as its first member, which
            // sig.servers[0] reads back.
            SharedIPGroup sig = _ipMan.CreateSharedIPGroup(_con, new Server { Id = first.Id, SharedIPGroupName = "front" });
            // With a group id and a public IP set, the create request goes to the share-IP URL
            // instead of plain /servers.xml (see RequestRulesTests.RequestStrings).
            Server joined = new Server { Name = "grp-second", ImageId = 1, FlavorId = 3, Id = sig.servers[0], SharedIPGroupId = sig.Id };
            joined.PublicIPAddress.Add(first.FirstPublicIPAddress);
            joined = _cloud.CreateServer(joined);

            Assert.Equal(first.FirstPublicIPAddress, joined.FirstPublicIPAddress);
            // GetSharedIPGroupForSpecificServer looks the group up from SharedIPGroupId, so it is
            // set on the loaded server before the lookup.
            joined.SharedIPGroupId = sig.Id;
            Assert.Equal(sig.Id, _ipMan.GetSharedIPGroupForSpecificServer(_con, joined).Id);
        }

        [Fact]
        public void DeleteServer_ThenItIsGone()
        {
            Server made = _cloud.CreateServer("to-delete", 3);

            // DeleteServer both returns a bool and leaves the HTTP status on Con, so both are
            // checked.
            Assert.True(_svrMan.DeleteServer(_con, made));
            Assert.Equal(HttpStatusCode.OK, _con.ReturnStatusCode);
            // GetServerList rows are matched on the raw id column as text, without loading Server
            // objects.
            Assert.DoesNotContain(_svrMan.GetServerList(_con).Tables["server"].Rows.Cast<DataRow>(), r => r["id"].ToString() == made.Id.ToString());
        }

        [Fact]
        public void RebootHardAndSoft()
        {
            Server made = _cloud.CreateServer("reboot-me", 3);

            // Both reboot kinds go to /servers/{id}/action. They differ only in the body's type
            // attribute, HARD or SOFT.
            _svrMan.RebootServerHard(_con, made);
            Assert.Equal(HttpStatusCode.OK, _con.ReturnStatusCode);
            _svrMan.RebootServerSoft(_con, made);
            Assert.Equal(HttpStatusCode.OK, _con.ReturnStatusCode);
            Assert.Equal("ACTIVE", _cloud.Detail(made).Status);
        }

        [Fact]
        public void RebuildChangesTheImage()
        {
            Server made = _cloud.CreateServer("rebuild-me", 3);
            // RebuildServer sends the ImageId set here. Image 3 is the one the cloud names "Ubuntu
            // 10.04 LTS".
            made.ImageId = 3;

            _svrMan.RebuildServer(_con, made);

            Assert.Equal("Ubuntu 10.04 LTS", _cloud.Detail(made).ImageName);
        }

        [Fact]
        public void ResizeThenConfirm_ResizeThenRevert()
        {
            Server made = _cloud.CreateServer("resize-me", 3);
            made.FlavorId = 4;
            _svrMan.ResizeServer(_con, made);
            // After a resize the server shows the new flavor and stays in VERIFY_RESIZE until the
            // resize is confirmed or reverted.
            Server resized = _cloud.Detail(made);
            Assert.Equal("2GB server", resized.FlavorName);
            Assert.Equal("VERIFY_RESIZE", resized.Status);
            _svrMan.ConfirmServerResize(_con, made);
            Assert.Equal("ACTIVE", _cloud.Detail(made).Status);

            // The resize to flavor 5 is reverted, so the server goes back to flavor 4 (2GB server)
            // from the confirmed resize, not to 3.
            made.FlavorId = 5;
            _svrMan.ResizeServer(_con, made);
            _svrMan.RevertServerResize(_con, made);
            Server reverted = _cloud.Detail(made);
            Assert.Equal("2GB server", reverted.FlavorName);
            Assert.Equal("ACTIVE", reverted.Status);
        }

        [Fact]
        public void ChangeNameAndPassword_ReadBackAsTheControlDoes()
        {
            Server made = _cloud.CreateServer("old-name", 3);
            made.Name = "new-name";
            made.AdminPass = "NewPassw0rd";

            Assert.True(_svrMan.ChangeServerNameAndAdminPassword(_con, made));
            // The stored password is what the restore below reads. Without this save, AdminPass
            // would not come back.
            _svrMan.SaveServerValuesToStorage(new List<Server> { made });

            // the next refresh: the cloud gives the name, storage gives the password
            List<Server> refreshed = _svrMan.RestoreServerValuesFromStorage(new List<Server> { _cloud.Detail(made) });
            Assert.Equal("new-name", refreshed[0].Name);
            Assert.Equal("NewPassw0rd", refreshed[0].AdminPass);
        }

        #endregion

        #region Shared IP groups

        [Fact]
        public void SharedIPGroupsCreateListFindLoadAndDelete()
        {
            Server member = _cloud.CreateServer("grp-member", 3);
            // Id 0 stands for no server, so this group is created with no members.
            SharedIPGroup empty = _ipMan.CreateSharedIPGroup(_con, new Server { Id = 0, SharedIPGroupName = "empty-group" });
            SharedIPGroup withServer = _ipMan.CreateSharedIPGroup(_con, new Server { Id = member.Id, SharedIPGroupName = "busy-group" });
            Assert.Empty(empty.servers);
            Assert.Equal(new List<int> { member.Id }, withServer.servers);

            List<SharedIPGroup> groups = _ipMan.GetSharedIPGroups(_con);
            Assert.Contains(groups, g => g.Id == empty.Id && g.Name == "empty-group");
            // The group lookup goes by SharedIPGroupId, so the member is given its group id first.
            member.SharedIPGroupId = withServer.Id;
            Assert.Equal("busy-group", _ipMan.GetSharedIPGroupForSpecificServer(_con, member).Name);

            // LoadIPGroups fills the server's group id and name from the matching entry in groups.
            Server loaded = _svrMan.LoadIPGroups(new List<Server> { _cloud.Detail(member) }, groups)[0];
            Assert.Equal(withServer.Id, loaded.SharedIPGroupId);
            Assert.Equal("busy-group", loaded.SharedIPGroupName);

            // DeleteSharedIPGroup takes the group id from a Server's SharedIPGroupId.
            Assert.True(_ipMan.DeleteSharedIPGroup(_con, new Server { SharedIPGroupId = empty.Id }));
            Assert.DoesNotContain(_ipMan.GetSharedIPGroups(_con), g => g.Id == empty.Id);
        }

        [Fact]
        public void ShareWithAndWithoutConfigure_ThenUnshare()
        {
            Server owner = _cloud.CreateServer("share-owner", 3);
            SharedIPGroup sig = _ipMan.CreateSharedIPGroup(_con, new Server { Id = owner.Id, SharedIPGroupName = "shared" });
            Server configured = _cloud.CreateServer("share-a", 3);
            Server plain = _cloud.CreateServer("share-b", 3);

            foreach (Server s in new[] { configured, plain })
            {
                s.SharedIPGroupId = sig.Id;
                // Insert at 0 puts the owner's address first in the public list, ahead of the
                // server's own address.
                s.PublicIPAddress.Insert(0, owner.FirstPublicIPAddress);
            }
            _ipMan.ShareAndConfigureServer(_con, configured);
            Assert.Equal(HttpStatusCode.OK, _con.ReturnStatusCode);
            _ipMan.ShareNoConfigureServer(_con, plain);
            Assert.Equal(HttpStatusCode.OK, _con.ReturnStatusCode);
            // Members are listed in the order they joined: the owner first, then the configured
            // server, then the plain one.
            Assert.Equal(new List<int> { owner.Id, configured.Id, plain.Id }, _ipMan.GetSharedIPGroupForSpecificServer(_con, plain).servers);
            // After the configure form, the shared address is the server's first public address.
            Assert.Equal(owner.FirstPublicIPAddress, _cloud.Detail(configured).FirstPublicIPAddress);

            Assert.True(_ipMan.UnshareServer(_con, plain));
            // Once unshared, the server belongs to no group, so the lookup returns null. Its first
            // public address is also no longer the owner's.
            Assert.Null(_ipMan.GetSharedIPGroupForSpecificServer(_con, plain));
            Assert.NotEqual(owner.FirstPublicIPAddress, _cloud.Detail(plain).FirstPublicIPAddress);
        }

        #endregion

        #region Options, limits and storage

        [Fact]
        public void OptionsGiveVersionRateAndAbsoluteLimits()
        {
            CloudServerOptionsManager options = new CloudServerOptionsManager();

            Assert.Equal("v1.0 Status: CURRENT", options.GetApiVersion(_con).Single().VersionName);
            int before = Convert.ToInt32(options.GetRateLimits(_con).Single(r => r.Verb == "GET").Remaining);
            // Requests made between the two readings lower the GET limit's Remaining count, so the
            // second reading is smaller.
            int after = Convert.ToInt32(options.GetRateLimits(_con).Single(r => r.Verb == "GET").Remaining);
            Assert.True(after < before);
            // Absolute limit values come back as strings, so 25 is compared as "25".
            Assert.Contains(options.GetAbsoluteLimits(_con), l => l.Name == "maxIPGroups" && l.Value == "25");
        }

        [Fact]
        public void LimitManagerReadsRateAndAbsoluteTables()
        {
            // ReadXml infers a rate_limits table, a limits child table linked to it by a generated
            // relation column, and an absolute_limits table. No request is sent for this.
            DataSet ds = new DataSet();
            ds.ReadXml(new System.IO.StringReader("<limitsInfo><rate_limits verb=\"POST\" URI=\"/servers\" unit=\"DAY\" remaining=\"7\"><limits value=\"50\"/></rate_limits>"
                                                 + "<rate_limits verb=\"PUT\"><limits value=\"10\"/></rate_limits><absolute_limits name=\"maxTotalRAMSize\" value=\"51200\"/></limitsInfo>"));
            LimitManager limitMan = new LimitManager();

            // The second rate limit has only a verb, so only the first one's URI and remaining
            // count are checked.
            List<CloudServerRateLimit> rates = limitMan.GetServerRateLimits(_con, ds);
            Assert.Equal("POST", rates[0].Verb);
            Assert.Equal("/servers", rates[0].URI);
            Assert.Equal("7", rates[0].Remaining);
            // each rate limit keeps its own limit row's value
            Assert.Equal(new[] { "50", "10" }, rates.Select(r => r.Value));
            CloudServerAbsoluteLimit absolute = limitMan.GetServerAbsoluteLimits(_con, ds).Single();
            Assert.Equal("maxTotalRAMSize", absolute.Name);
            Assert.Equal("51200", absolute.Value);
        }

        [Fact]
        public void UserAccountsSurviveSaveAndRestore()
        {
            UserAccountManager userManager = new UserAccountManager();
            userManager.SaveUserAccountsToStorage(new List<UserAccount>
            {
                new UserAccount(true, "Main", "alice", "key-a"),
                new UserAccount(false, "Spare", "bob", "key-b")
            });

            List<UserAccount> restored = userManager.RestoreUserAccountsFromStorage();

            // Accounts come back in the order they were saved. The joined string checks all four
            // fields of each account.
            Assert.Equal(new[] { "True Main alice key-a", "False Spare bob key-b" },
                         restored.Select(a => a.AccountIsActive + " " + a.AccountName + " " + a.UserName + " " + a.ApiKey));
        }

        [Fact]
        public void ServerPasswordsRestoreByHostId()
        {
            _svrMan.SaveServerValuesToStorage(new List<Server>
            {
                new Server { HostId = "host-a", AdminPass = "PassA1", Id = 1, Name = "a" },
                new Server { HostId = "host-b", AdminPass = "PassB2", Id = 2, Name = "b" }
            });

            // The fresh servers carry only HostId, so the match can go by nothing else. host-c has
            // no stored entry, so its AdminPass stays null.
            List<Server> fresh = new List<Server> { new Server { HostId = "host-b" }, new Server { HostId = "host-c" } };
            List<Server> restored = _svrMan.RestoreServerValuesFromStorage(fresh);

            // The restored list keeps the order of fresh.
            Assert.Equal("PassB2", restored[0].AdminPass);
            Assert.Null(restored[1].AdminPass);
        }

        #endregion
    }
}
