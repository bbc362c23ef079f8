// A plain stand-in for the GaldeRel cloud (Cloud Servers API v1.0), and not part of the product.
// The real cloud commands other machines and is not rebuilt: this one keeps one account's servers,
// images and shared IP groups in memory, answers on 127.0.0.1 only, and contacts no address it hands out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace GaldeRelCloud
{
    public class CloudStandIn
    {
        #region PRIVATE CLASS MEMBERS

        private const string AccountPath = "/servers.api.galderel.com/v1.0/10024/";
        private const string RootPath = "/servers.api.galderel.com/";
        private static readonly string[] Verbs = { "GET", "POST", "PUT", "DELETE" };
        private static readonly int[] VerbLimits = { 600, 60, 60, 60 };

        private readonly string _userName;
        private readonly string _apiKey;
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _stateLock = new object();

        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<int, XElement> _flavors = new Dictionary<int, XElement>();
        private readonly Dictionary<int, XElement> _images = new Dictionary<int, XElement>();
        private readonly SortedDictionary<int, CloudServer> _servers = new SortedDictionary<int, CloudServer>();
        private readonly SortedDictionary<int, IPGroup> _groups = new SortedDictionary<int, IPGroup>();
        private readonly List<KeyValuePair<string, DateTime>> _requests = new List<KeyValuePair<string, DateTime>>();
        private int _nextId = 10001;
        private int _port;

        private class CloudServer
        {
            public int Id;
            public string Name;
            public int ImageId;
            public int FlavorId;
            public int OldFlavorId;
            public string Status = "ACTIVE";
            public string HostId;
            public string AdminPass;
            public string OwnPublicAddress;
            public List<string> PublicAddresses = new List<string>();
            public List<string> PrivateAddresses = new List<string>();
            public List<XElement> Meta = new List<XElement>();
        }

        private class IPGroup
        {
            public int Id;
            public string Name;
            public string Address;
            public List<int> Servers = new List<int>();
        }

        #endregion PRIVATE CLASS MEMBERS

        public CloudStandIn(string userName, string apiKey)
        {
            _userName = userName;
            _apiKey = apiKey;

            //the catalogue: flavors of growing size, and base images
            string[] flavorNames = { "256 server", "512 server", "1GB server", "2GB server", "4GB server" };
            for (int i = 0; i < flavorNames.Length; i++)
            {
                _flavors[i + 1] = new XElement("flavor", new XAttribute("id", i + 1), new XAttribute("name", flavorNames[i]),
                                               new XAttribute("ram", 256 << i), new XAttribute("disk", 10 << i));
            }
            string[] imageNames = { "Windows Server 2008 R2 x64", "Windows Server 2003 R2 SP2 x86", "Ubuntu 10.04 LTS", "CentOS 5.5" };
            for (int i = 0; i < imageNames.Length; i++)
            {
                _images[i + 1] = new XElement("image", new XAttribute("id", i + 1), new XAttribute("name", imageNames[i]),
                                              new XAttribute("updated", "2010-10-10T12:00:00Z"), new XAttribute("status", "ACTIVE"));
            }
        }

        //the URL to give Connection.Api_Auth_Url
        public string AuthUrl
        {
            get { return "http://127.0.0.1:" + _port + "/v1.0"; }
        }

        public void Start(int port)
        {
            _port = port;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        #region Request handling

        private void Serve()
        {
            while (_listener.IsListening)
            {
                try
                {
                    Answer(_listener.GetContext());
                }
                catch (Exception)
                {
                    //the listener was closed, or the caller went away
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            int status;
            XElement answer = null;
            string body = new StreamReader(req.InputStream).ReadToEnd();
            lock (_stateLock)
            {
                _requests.Add(new KeyValuePair<string, DateTime>(req.HttpMethod, DateTime.UtcNow));
                try
                {
                    status = Route(req, body, context.Response, out answer);
                }
                catch (Exception)
                {
                    //a body that is not the XML the request needs
                    status = 400;
                    answer = null;
                }
            }

            context.Response.StatusCode = status;
            if (answer != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
                context.Response.ContentType = "application/xml";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        private int Route(HttpListenerRequest req, string body, HttpListenerResponse response, out XElement answer)
        {
            answer = null;
            string path = req.Url.AbsolutePath;
            string verb = req.HttpMethod;

            // Tokens issued here never expire, while the Cloud Servers API v1.0 lets tokens lapse,
            // after which a new login is needed.
            if (path == "/v1.0")
            {
                if (req.Headers["X-Auth-User"] != _userName || req.Headers["X-Auth-Key"] != _apiKey)
                    return 401;
                string token = Guid.NewGuid().ToString();
                _tokens.Add(token);
                response.AddHeader("X-Auth-Token", token);
                response.AddHeader("X-Server-Management-Url", "http://127.0.0.1:" + _port + AccountPath.TrimEnd('/'));
                return 204;
            }
            if (!path.StartsWith(RootPath))
                return 404;
            if (!_tokens.Contains(req.Headers["X-Auth-Token"] ?? ""))
                return 401;
            if (path == RootPath || path == RootPath + ".xml")
            {
                answer = new XElement("versions", new XElement("version", new XAttribute("id", "v1.0"), new XAttribute("status", "CURRENT")));
                return 200;
            }
            if (!path.StartsWith(AccountPath))
                return 404;

            string rest = path.Substring(AccountPath.Length);
            if (rest.EndsWith(".xml"))
                rest = rest.Substring(0, rest.Length - 4);
            string[] parts = rest.Split('/');
            // Bodies are parsed only as XML, so a JSON body gives 400 here, although the API v1.0
            // accepts JSON as well as XML.
            XElement doc = body.Length > 0 ? XElement.Parse(body) : null;
            int limit = QueryNumber(req, "limit", 1000);
            int offset = QueryNumber(req, "offset", 0);

            switch (parts[0])
            {
                case "servers":
                    return RouteServers(verb, parts, doc, limit, offset, out answer);
                case "flavors":
                    if (verb != "GET")
                        return 405;
                    answer = new XElement("flavors", _flavors.Values.Select(f => parts.Length > 1
                                             ? new XElement(f) : new XElement("flavor", f.Attribute("id"), f.Attribute("name"))));
                    return 200;
                case "images":
                    return RouteImages(verb, parts, doc, limit, offset, out answer);
                case "shared_ip_groups":
                    return RouteGroups(verb, parts, doc, out answer);
                case "limits":
                    answer = Limits();
                    return 200;
                default:
                    return 404;
            }
        }

        private int RouteServers(string verb, string[] parts, XElement doc, int limit, int offset, out XElement answer)
        {
            answer = null;
            if (parts.Length == 1 && verb == "GET")
            {
                answer = new XElement("servers", _servers.Values.Select(s => new XElement("server", new XAttribute("id", s.Id), new XAttribute("name", s.Name))));
                return 200;
            }
            if (parts.Length == 1 && verb == "POST")
                return CreateServer(doc, null, null, out answer);
            if (parts.Length == 2 && parts[1] == "detail")
            {
                answer = new XElement("servers", _servers.Values.Skip(offset).Take(limit).Select(s => ServerXml(s, false)));
                return 200;
            }

            CloudServer server;
            _servers.TryGetValue(Number(parts[1]), out server);
            if (parts.Length == 5 && parts[2] == "ips" && parts[3] == "public")
            {
                if (verb == "POST")
                    return CreateServer(doc, (string)doc.Attribute("sharedIpGroupId"), parts[4], out answer);
                if (server == null)
                    return 404;
                if (verb == "PUT")
                    return Share(server, (string)doc.Attribute("sharedIpGroupId"), parts[4]);
                if (verb == "DELETE")
                    return Unshare(server, parts[4]);
                return 405;
            }
            if (server == null)
                return 404;
            if (parts.Length == 3 && parts[2] == "action" && verb == "POST")
                return ServerAction(server, doc);
            if (parts.Length != 2)
                return 404;

            switch (verb)
            {
                case "GET":
                    answer = ServerXml(server, false);
                    return 200;
                case "PUT":
                    //an empty attribute changes nothing
                    if (!string.IsNullOrEmpty((string)doc.Attribute("name")))
                        server.Name = (string)doc.Attribute("name");
                    if (!string.IsNullOrEmpty((string)doc.Attribute("adminPass")))
                        server.AdminPass = (string)doc.Attribute("adminPass");
                    return 200;
                case "DELETE":
                    // Deleting answers 200 and removes the server at once; the API v1.0 answers
                    // 202 for a delete.
                    _servers.Remove(server.Id);
                    foreach (IPGroup grp in _groups.Values)
                        grp.Servers.Remove(server.Id);
                    return 200;
                default:
                    return 405;
            }
        }

        /// <summary>
        /// A new server is answered with 200 and is ACTIVE at progress 100 at once, while the API
        /// v1.0 answers 202 and reports the server as BUILD with rising progress.
        /// </summary>
        private int CreateServer(XElement doc, string groupId, string sharedAddress, out XElement answer)
        {
            answer = null;
            int imageId = Number((string)doc.Attribute("imageId"));
            int flavorId = Number((string)doc.Attribute("flavorId"));
            if (!_images.ContainsKey(imageId) || !_flavors.ContainsKey(flavorId))
                return 400;
            IPGroup grp = null;
            if (groupId != null && !_groups.TryGetValue(Number(groupId), out grp))
                return 404;

            int id = _nextId++;
            CloudServer server = new CloudServer
            {
                Id = id,
                Name = (string)doc.Attribute("name"),
                ImageId = imageId,
                FlavorId = flavorId,
                HostId = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                AdminPass = RandomNumberGenerator.GetString("abcdefghkmnpqrstuvwxyzABCDEFGHKLMNPQRSTUVWXYZ23456789", 12),
                OwnPublicAddress = "203.0.113." + (id % 250 + 1),
            };
            server.PublicAddresses.Add(server.OwnPublicAddress);
            server.PrivateAddresses.Add("198.51.100." + (id % 250 + 1));
            foreach (XElement meta in doc.Elements().Where(e => e.Name.LocalName == "metadata").Elements())
                server.Meta.Add(new XElement("meta", new XAttribute("key", (string)meta.Attribute("key")), meta.Value));
            _servers[id] = server;

            if (grp != null)
                Share(server, groupId, sharedAddress);
            answer = ServerXml(server, true);
            return 200;
        }

        //the shared address goes first in the server's public list
        private int Share(CloudServer server, string groupId, string address)
        {
            IPGroup grp;
            if (!_groups.TryGetValue(Number(groupId), out grp))
                return 404;
            if (grp.Address == null)
                grp.Address = address;
            if (!grp.Servers.Contains(server.Id))
                grp.Servers.Add(server.Id);
            if (!server.PublicAddresses.Contains(address))
                server.PublicAddresses.Insert(0, address);
            return 200;
        }

        private int Unshare(CloudServer server, string address)
        {
            IPGroup grp = _groups.Values.FirstOrDefault(g => g.Servers.Contains(server.Id));
            if (grp == null)
                return 404;
            grp.Servers.Remove(server.Id);
            if (address != server.OwnPublicAddress)
                server.PublicAddresses.Remove(address);
            return 200;
        }

        /// <summary>
        /// Every action takes effect at once with 200. The API v1.0 answers 202 and passes through
        /// states such as REBOOT, HARD_REBOOT, REBUILD or the resize states first. This stub also
        /// ignores the reboot type, so a hard and a soft reboot act the same.
        /// </summary>
        private int ServerAction(CloudServer server, XElement doc)
        {
            switch (doc.Name.LocalName)
            {
                case "reboot":
                    server.Status = "ACTIVE";
                    return 200;
                case "rebuild":
                    int imageId = Number((string)doc.Attribute("imageId"));
                    if (!_images.ContainsKey(imageId))
                        return 400;
                    server.ImageId = imageId;
                    return 200;
                case "resize":
                    int flavorId = Number((string)doc.Attribute("flavorId"));
                    if (!_flavors.ContainsKey(flavorId))
                        return 400;
                    server.OldFlavorId = server.FlavorId;
                    server.FlavorId = flavorId;
                    server.Status = "VERIFY_RESIZE";
                    return 200;
                case "confirmResize":
                    server.Status = "ACTIVE";
                    return 200;
                case "revertResize":
                    if (server.Status == "VERIFY_RESIZE")
                        server.FlavorId = server.OldFlavorId;
                    server.Status = "ACTIVE";
                    return 200;
                default:
                    return 400;
            }
        }

        private int RouteImages(string verb, string[] parts, XElement doc, int limit, int offset, out XElement answer)
        {
            answer = null;
            if (parts.Length == 1 && verb == "GET")
            {
                answer = new XElement("images", _images.Values.Select(i => new XElement("image", i.Attribute("id"), i.Attribute("name"))));
                return 200;
            }
            if (parts.Length == 1 && verb == "POST")
            {
                int serverId = Number((string)doc.Attribute("serverId"));
                if (!_servers.ContainsKey(serverId))
                    return 400;
                // The image is ACTIVE at progress 100 as soon as it is created, while the API v1.0
                // first reports a saving image with partial progress.
                int id = _nextId++;
                string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                _images[id] = new XElement("image", new XAttribute("id", id), new XAttribute("name", (string)doc.Attribute("name")),
                                           new XAttribute("serverId", serverId), new XAttribute("created", now), new XAttribute("updated", now),
                                           new XAttribute("status", "ACTIVE"), new XAttribute("progress", 100));
                answer = new XElement(_images[id]);
                return 200;
            }
            if (parts.Length == 2 && parts[1] == "detail")
            {
                answer = new XElement("images", _images.Values.Skip(offset).Take(limit).Select(i => new XElement(i)));
                return 200;
            }
            int imageId = Number(parts[1]);
            if (!_images.ContainsKey(imageId))
                return 404;
            if (verb != "DELETE")
                return 405;
            _images.Remove(imageId);
            return 200;
        }

        private int RouteGroups(string verb, string[] parts, XElement doc, out XElement answer)
        {
            answer = null;
            if (parts.Length == 1 && verb == "POST")
            {
                IPGroup grp = new IPGroup { Id = _nextId++, Name = (string)doc.Attribute("name") };
                XElement member = doc.Elements().FirstOrDefault(e => e.Name.LocalName == "server");
                if (member != null)
                {
                    CloudServer server;
                    if (!_servers.TryGetValue(Number((string)member.Attribute("id")), out server))
                        return 400;
                    grp.Servers.Add(server.Id);
                    grp.Address = server.PublicAddresses[0];
                }
                _groups[grp.Id] = grp;
                answer = GroupXml(grp);
                return 200;
            }
            if (parts.Length == 2 && parts[1] == "detail")
            {
                answer = new XElement("sharedIpGroups", _groups.Values.Select(GroupXml));
                return 200;
            }
            IPGroup found;
            if (parts.Length != 2 || !_groups.TryGetValue(Number(parts[1]), out found))
                return 404;
            if (verb == "GET")
            {
                answer = GroupXml(found);
                return 200;
            }
            if (verb != "DELETE")
                return 405;
            _groups.Remove(found.Id);
            return 200;
        }

        #endregion Request handling

        #region Answers

        private XElement ServerXml(CloudServer s, bool withPassword)
        {
            XElement x = new XElement("server", new XAttribute("id", s.Id), new XAttribute("name", s.Name),
                                      new XAttribute("imageId", s.ImageId), new XAttribute("flavorId", s.FlavorId),
                                      new XAttribute("status", s.Status), new XAttribute("progress", 100), new XAttribute("hostId", s.HostId));
            if (withPassword)
                x.Add(new XAttribute("adminPass", s.AdminPass));
            if (s.Meta.Count > 0)
                x.Add(new XElement("metadata", s.Meta));
            x.Add(new XElement("addresses",
                               new XElement("public", s.PublicAddresses.Select(a => new XElement("ip", new XAttribute("addr", a)))),
                               new XElement("private", s.PrivateAddresses.Select(a => new XElement("ip", new XAttribute("addr", a))))));
            return x;
        }

        private static XElement GroupXml(IPGroup g)
        {
            return new XElement("sharedIpGroup", new XAttribute("id", g.Id), new XAttribute("name", g.Name),
                                new XElement("servers", g.Servers.Select(id => new XElement("server", new XAttribute("id", id)))));
        }

        //rate limits count the requests of each verb in the current minute
        private XElement Limits()
        {
            DateTime now = DateTime.UtcNow;
            DateTime minute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
            _requests.RemoveAll(r => r.Value < minute);
            long reset = new DateTimeOffset(minute.AddMinutes(1)).ToUnixTimeSeconds();

            XElement rate = new XElement("rate");
            for (int i = 0; i < Verbs.Length; i++)
            {
                int used = _requests.Count(r => r.Key == Verbs[i]);
                rate.Add(new XElement("limit", new XAttribute("verb", Verbs[i]), new XAttribute("URI", "*"), new XAttribute("regex", ".*"),
                                      new XAttribute("value", VerbLimits[i]), new XAttribute("remaining", Math.Max(0, VerbLimits[i] - used)),
                                      new XAttribute("unit", "MINUTE"), new XAttribute("resetTime", reset)));
            }
            int ramUsed = _servers.Values.Sum(s => (int)_flavors[s.FlavorId].Attribute("ram"));
            XElement absolute = new XElement("absolute",
                                             new XElement("limit", new XAttribute("name", "maxTotalRAMSize"), new XAttribute("value", 51200)),
                                             new XElement("limit", new XAttribute("name", "usedTotalRAMSize"), new XAttribute("value", ramUsed)),
                                             new XElement("limit", new XAttribute("name", "maxIPGroups"), new XAttribute("value", 25)),
                                             new XElement("limit", new XAttribute("name", "maxIPGroupMembers"), new XAttribute("value", 25)));
            return new XElement("limits", rate, absolute);
        }

        private static int Number(string text)
        {
            int value;
            return int.TryParse(text, out value) ? value : -1;
        }

        private static int QueryNumber(HttpListenerRequest req, string name, int fallback)
        {
            int value;
            return int.TryParse(req.QueryString[name], out value) ? value : fallback;
        }

        #endregion Answers
    }
}
