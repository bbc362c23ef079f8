/*
 * Runs a CloudStandIn on a free loopback port, logs in through GalleRelConnectionManager, and
 * loads the flavor and image lists once, so server rows can later be turned into names the way the
 * control does it. xUnit builds one instance for the "cloud" collection and hands it to every test
 * class marked with that collection. It calls Dispose after the last of those tests, which stops
 * the server. Tests share Con, SvrMan, Flavors and Images through this instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;
using Gallerel.CloudServer.Elements.Common;
using Gallerel.CloudServer.Elements.CloudServerEntities;
using GaldeRelCloud;
using Xunit;

namespace GaldeRel.Tests
{
    // Starts the cloud stand-in on a free loopback port and logs in, as the control does.
    // Connection keeps its login URL in a static field, so every test shares this one fixture.
    public class CloudFixture : IDisposable
    {
        public const string UserName = "tester";
        public const string ApiKey = "key-4711";

        public CloudStandIn Cloud;
        public Connection Con;
        public ServerManager SvrMan = new ServerManager();
        public List<Flavor> Flavors = new List<Flavor>();
        public List<GallerelImage> Images = new List<GallerelImage>();

        public CloudFixture()
        {
            // Port 0 asks the OS for any free port. The probe is stopped at once so that
            // CloudStandIn can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Cloud = new CloudStandIn(UserName, ApiKey);
            Cloud.Start(port);
            // Con is logged in before the flavor and image lists below are fetched, because those
            // requests are sent with it.
            Con = Login(ApiKey);

            FlavorManager flavorMan = new FlavorManager();
            foreach (DataRow row in flavorMan.GetFlavorsDetailList(Con).Tables["flavor"].Rows)
                Flavors.Add(flavorMan.LoadFlavorValues(row));
            ImageManager imgMan = new ImageManager();
            foreach (DataRow row in imgMan.GetImageDetailList(Con).Tables["image"].Rows)
                Images.Add(imgMan.LoadImageValues(row));
        }

        public Connection Login(string apiKey)
        {
            // Each call builds a new Connection aimed at this fixture's AuthUrl, so a test can try
            // a wrong key without touching the shared Con.
            Connection con = new Connection(UserName, apiKey) { Api_Auth_Url = Cloud.AuthUrl };
            return new GalleRelConnectionManager().SetupCloudConnection(con);
        }

        public Server CreateServer(string name, int flavorId)
        {
            // ImageId is always 1 here. Callers choose only the name and the flavor.
            return CreateServer(new Server { Name = name, ImageId = 1, FlavorId = flavorId });
        }

        //the create answer loaded as the control loads it
        public Server CreateServer(Server aServer)
        {
            DataSet ds = SvrMan.CreateServer(Con, aServer);
            // Only the first server row of the answer is read. Flavors and Images let
            // LoadServerValues turn the row's ids into flavor and image names.
            return SvrMan.LoadServerValues(ds.Tables["server"].Rows[0], Con, Flavors, Images);
        }

        public Server Detail(Server aServer)
        {
            DataSet ds = SvrMan.GetSpecificServerDetail(Con, aServer);
            return SvrMan.LoadServerValues(ds.Tables["server"].Rows[0], Con, Flavors, Images);
        }

        public void Dispose()
        {
            Cloud.Stop();
        }
    }

    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<CloudFixture>
    {
    }
}
