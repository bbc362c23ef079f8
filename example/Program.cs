/*
 * Walks the library end to end against the login url given in the arguments. It logs in, prints
 * the API version and the limits, and loads the flavors and images. It then creates a server on
 * the first image and the first flavor with at least 1024 MB of RAM, lists all servers and deletes
 * the new one. Exit code 2 means wrong arguments, 1 a failed login or create, and 0 a full run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Gallerel.CloudServer.Elements.Common;
using Gallerel.CloudServer.Elements.CloudServerEntities;
using Gallerel.CloudServer.Elements.Config;

namespace Gallerel.Example
{
    // A short tour of the library: dotnet run --project example -- AUTH_URL USER KEY
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: dotnet run --project example -- AUTH_URL USER KEY");
                return 2;
            }

            // The Connection takes the user and key; the login url comes first among the
            // arguments.
            Connection con = new Connection(args[1], args[2]) { Api_Auth_Url = args[0] };
            con = new GalleRelConnectionManager().SetupCloudConnection(con);
            // Only the state shows whether the login worked, because SetupCloudConnection returns
            // con whether it failed or not.
            if (con.CurrentConnectionState != Connection.ConnectionState.ConnectionEstablished)
            {
                // The cast prints the status as a number, which is 0 when nothing answered.
                Console.WriteLine("Login failed: " + con.CurrentConnectionState + " " + (int)con.ReturnStatusCode + " " + con.ReturnStatusDescription);
                return 1;
            }
            Console.WriteLine("Logged in as " + con.UserName + ", management URL " + con.XServerManagementUrl);

            #region API version and limits
            CloudServerOptionsManager options = new CloudServerOptionsManager();
            foreach (GallerelVersion v in options.GetApiVersion(con))
                Console.WriteLine("API version: " + v.VersionName);
            foreach (CloudServerRateLimit rl in options.GetRateLimits(con))
                Console.WriteLine("  " + rl.RateLimit2Text);
            foreach (CloudServerAbsoluteLimit al in options.GetAbsoluteLimits(con))
                Console.WriteLine("  " + al.AbsoluteLimit2Text);
            #endregion

            #region Flavors and images
            FlavorManager flavorMan = new FlavorManager();
            List<Flavor> flavors = new List<Flavor>();
            foreach (DataRow row in flavorMan.GetFlavorsDetailList(con).Tables["flavor"].Rows)
            {
                // Each row is turned into a Flavor and kept in the list, because LoadServerValues
                // later takes the flavor and image lists.
                flavors.Add(flavorMan.LoadFlavorValues(row));
                Console.WriteLine("Flavor " + flavors[flavors.Count - 1].Id + ": " + flavors[flavors.Count - 1].Flavor2Text + ", " + flavors[flavors.Count - 1].Ram + " MB");
            }

            ImageManager imgMan = new ImageManager();
            List<GallerelImage> images = new List<GallerelImage>();
            foreach (DataRow row in imgMan.GetImageDetailList(con).Tables["image"].Rows)
            {
                images.Add(imgMan.LoadImageValues(row));
                Console.WriteLine("Image " + images[images.Count - 1].GalleRelImage2Text);
            }
            #endregion

            #region Create, list and delete a server
            ServerManager svrMan = new ServerManager();
            // The first image is used, so an empty image list throws here.
            Server newServer = new Server { Name = "example-server", ImageId = Convert.ToInt32(images[0].ImageId) };
            // Find returns the first flavor with Ram of at least 1024, e.g. the third of flavors
            // with 256, 512 and 1024 MB. When none qualifies, it returns null and reading Id
            // throws.
            newServer.FlavorId = Convert.ToInt32(flavors.Find(f => Convert.ToInt32(f.Ram) >= 1024).Id);
            newServer.MetaDataList.Add(new GalleRelMetaData("purpose", "example"));
            DataSet created = svrMan.CreateServer(con, newServer);
            // Null covers a failed call and an empty answer; the recorded code shows which.
            if (created == null)
            {
                Console.WriteLine("Create server failed: " + (int)con.ReturnStatusCode + " " + con.ReturnStatusDescription);
                return 1;
            }
            // The create answer is read from row 0 of its server table and replaces newServer with
            // the values the server sent back.
            newServer = svrMan.LoadServerValues(created.Tables["server"].Rows[0], con, flavors, images);
            Console.WriteLine("Created server " + newServer.Id + " " + newServer.Name + ", admin password " + newServer.AdminPass);

            foreach (DataRow row in svrMan.GetServerListDetails(con).Tables["server"].Rows)
            {
                Server s = svrMan.LoadServerValues(row, con, flavors, images);
                Console.WriteLine("Server " + s.Id + " " + s.ServerNameAndStatus + "   Flavor: " + s.FlavorName + "   Image: " + s.ImageName
                                  + "   Public: " + string.Join(" ", s.PublicIPAddress) + "   Private: " + string.Join(" ", s.PrivateIPAddress));
            }

            // The return value is not used; the outcome is read from con.ReturnStatusCode.
            svrMan.DeleteServer(con, newServer);
            Console.WriteLine("Deleted server " + newServer.Id + ": " + con.ReturnStatusCode);
            #endregion
            return 0;
        }
    }
}
