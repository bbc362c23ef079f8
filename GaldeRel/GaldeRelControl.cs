/*
 * Runs a WPF control that logs into a cloud server account, keeps local lists of flavors, images,
 * servers, shared IP groups and API limits, and lets the user create, rebuild, resize, rename,
 * reboot and delete servers, images, IP groups and stored accounts. Logging in queues a connection
 * attempt on the thread pool. Once it is established, the list refreshers run on pool threads;
 * each stores its result under a lock and signals its slot in the static refreshEvents array when
 * done. Two System.Threading timers then repeat the image, IP group and server fetch and the grid
 * rebinding, and worker threads reach the UI only through Dispatcher.Invoke.
 * RefreshInternalInformation runs on the UI thread, checks the connection state, reports problems
 * through DisplayConnectionResponse and rebinds grids only when the user asked or no row is
 * selected. Building servers needs flavors and images loaded first, so every refresh path runs the
 * server step last.
 */
using Gallerel.CloudServer.Elements.Common;
using Gallerel.CloudServer.Elements.CloudServerEntities;
using Gallerel.GaldeRelServers.UserInfo;

namespace Gallerel.GaldeRel
{
    using System;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Data;
    using System.Diagnostics;
    using System.Threading;
    using Gallerel.CloudServer.Elements.Config;
    
    /// <summary>
    /// Interaction logic for GaldeRelControl.xaml
    /// </summary>
    public partial class GaldeRelControl : UserControl
    {
        #region Declarations to ExternalApps.dll Communication Objects

        /// <summary>
        /// Size of refreshEvents: one event per list type other than All. The index constants
        /// further down run from 0 to 4, so each must stay below this count and be distinct.
        /// </summary>
        const int numThreads = 5;

        /// <summary>
        /// Chooses what PostRefreshLists queues. All resets every event and runs each refresher in
        /// turn on one pool thread; every other value resets and queues a single refresher.
        /// </summary>
        enum CloudServerListTypes
        {
            All,
            ServersList,
            FlavorsList,
            GallerelImagesList,
            SharedIPGroupList,
            APILimitsList
        }

        /// <summary>
        /// Set at the end of the first Loaded handling. WPF can raise Loaded again whenever the
        /// control re-enters a visual tree, and the handler returns at once when this is true, so
        /// managers and the login list are built only once.
        /// </summary>
        private bool galdeRelControlLoadCompleted = false;
        /// <summary>
        /// Static, like the event arrays, so all instances of the control share one set of refresh
        /// events and only the first caller creates them.
        /// </summary>
        static bool eventInitDone = false;
        /// <summary>
        /// One manual-reset event per list. PostRefreshLists resets it when a refresh of that list
        /// is queued, and the refresher's finally block sets it, so a signaled event means no
        /// refresh of that list is pending.
        /// </summary>
        static ManualResetEvent[] refreshEvents = new ManualResetEvent[numThreads];
        /// <summary>
        /// Starts signaled. PostCloudConnectionAttempt resets it and ExecuteCloudConnectionAsync
        /// sets it again once the attempt has ended, whatever the outcome.
        /// </summary>
        static ManualResetEvent connectionEvent = new ManualResetEvent(true);


        /// <summary>
        /// Placeholder put into the image name box when the create image panel opens;
        /// btnImageCreate_Click treats a box that still holds it as no name entered.
        /// </summary>
        const string CreateImageText = "[Enter Desired Image Name]";
        const string CreateServerText = "[Enter Desired Server Name]";

        /// <summary>
        /// Prefix strings passed as the first argument of UpdateConnectionStatus; the second
        /// argument is the text shown beside them, e.g. "Status: " next to "Refreshing Images...".
        /// </summary>
        const string ConnectionStatusString = "Status: ";
        const string RefreshInProgressString = "Requesting information... please wait...";
        const string LoggedInAsString = "Logged in as: ";

        const string AttemptingToConnectString = "Connecting... please wait...";

        /// <summary>
        /// Server taken from dgServersMain when the rebuild, rename, resize, password or IP group
        /// panel opens. The matching confirm and cancel handlers act on this field, so the panel's
        /// open handler must run before them.
        /// </summary>
        private Server server2Modify = null;

        /// <summary>
        /// Period of the grid rebind timer in milliseconds, 18 s; the list timer below fetches data
        /// every 20 s. Both are used only by StartRefreshTimer.
        /// </summary>
        private const int dgTimer_interval = 18000;
        private const int listTimer_interval = 20000;

        /// <summary>
        /// Set by user actions so the next grid load rebinds even while rows are selected. Each
        /// grid loader clears its own flag when it runs, so one request covers one rebind.
        /// </summary>
        private bool userRequestedIPGroupsRefresh = false;
        private bool userRequestedImagesRefresh = false;
        private bool userRequestedServersRefresh = false;
        

        /// <summary>
        /// Created in the Loaded handler; ExecuteCloudConnectionAsync passes it a fresh connection
        /// and keeps the object SetupCloudConnection returns.
        /// </summary>
        private GalleRelConnectionManager rwc = null;
       
        /// <summary>
        /// Current connection, replaced on every attempt. The refreshers and the server, image and
        /// IP group actions pass it along and read its ReturnStatusCode right after each call to
        /// judge success.
        /// </summary>
        private Connection con = null;

        /// <summary>
        /// Managers created in the Loaded handler, so no refresh or server action can work before
        /// that handler has run.
        /// </summary>
        private ServerManager svrMan = null;
        private FlavorManager flavorMan = null;
        private ImageManager imgMan = null;

        /// <summary>
        /// True while RefreshInternalInformation rebinds grids; Connected() refuses to open the
        /// create panels while it is set.
        /// </summary>
        private bool refreshInProgress = false;
        /// <summary>
        /// Set only after InitializeComponent returns. cmbMetaDataItem_SelectionChanged returns at
        /// once while it is false, which covers selection events raised while the XAML tree is
        /// still being built.
        /// </summary>
        private bool componentInitDone = false;

        /// <summary>
        /// Both timers are created in StartRefreshTimer and disposed and set back to null in
        /// StopRefreshTimer.
        /// </summary>
        private System.Threading.Timer listTimer = null;
        private System.Threading.Timer dataGridUpdateTimer = null;

        private string currentUserName;
        private string currentApiKey;

        /// <summary>
        /// Current servers. LoadServerDetailsList replaces it as a whole under serversListLock; the
        /// create, delete, rename and password handlers also change it in place afterwards.
        /// </summary>
        private List<Server> ServerList = new List<Server>();
        /// <summary>
        /// Snapshots of the grid selection taken when the delete and reboot panels open; the
        /// confirm handlers loop over these lists, not over the grid's current selection.
        /// </summary>
        private List<Server> Servers2Delete = new List<Server>();
        private List<Server> Servers2Reboot = new List<Server>();

        /// <summary>
        /// Images kept after filtering. LoadImagesList builds a new list and swaps this reference
        /// under dsImagesLock, while RefreshImagesListAsync holds imagesListLock around that call.
        /// </summary>
        private List<GallerelImage> GalleRelImages = new List<GallerelImage>();
        /// <summary>
        /// Images gathered by DeleteImageMain_Click from the grid selection and row flags, used by
        /// DeleteImageConfirm_Click.
        /// </summary>
        private List<GallerelImage> GalleRelImages2Delete = new List<GallerelImage>();

        /// <summary>
        /// Flavors whose RAM value is at least 1024. LoadFlavorsList clears and refills this list
        /// in place, and servers are resolved against it.
        /// </summary>
        private List<Flavor> Flavors = new List<Flavor>();
        /// <summary>
        /// Stored accounts. SetLoginScreenInitialValues reloads them from storage, and the add and
        /// delete handlers save the whole list back.
        /// </summary>
        private List<UserAccount> UserAccounts = new List<UserAccount>();

        /// <summary>
        /// Limits and versions shown in the options panel. RefreshAPILimitsListAsync replaces all
        /// three under apiLimitsListLock and puts empty lists in place of null results.
        /// </summary>
        private List<CloudServerAbsoluteLimit> AbsoluteLimits = new List<CloudServerAbsoluteLimit>();
        private List<CloudServerRateLimit> RateLimits = new List<CloudServerRateLimit>();
        private List<GallerelVersion> Versions = new List<GallerelVersion>();
        

        /// <summary>
        /// Account, options and shared IP managers are built with the control, unlike the server,
        /// flavor and image managers that wait for the Loaded handler.
        /// </summary>
        private UserAccountManager userManager = new UserAccountManager();

        private CloudServerOptionsManager optionsManager = new CloudServerOptionsManager();

        private SharedIPGroupManager sharedIpManager = new SharedIPGroupManager();

 
        /// <summary>
        /// Shared IP groups, replaced under ipGroupsListLock by RefreshIPGroupsListAsync.
        /// LoadIPGroupsList fills in each group's address and server count from ServerList.
        /// </summary>
        private List<SharedIPGroup> ipGroups = new List<SharedIPGroup>();
        /// <summary>
        /// Groups chosen in DeleteIPGroupMain_Click and deleted one by one in
        /// DeleteIPGroupConfirm_Click.
        /// </summary>
        private List<SharedIPGroup> ipGroups2Delete = new List<SharedIPGroup>();
        
        /// <summary>
        /// Locks for the typed lists. LoadServerDetailsList takes the flavor lock before the images
        /// lock for each row, and RefreshFlavorListAsync takes the flavor lock before
        /// dsFlavorsLock; code that adds nesting needs to keep these orders.
        /// </summary>
        private object flavorListLock = new object();
        private object serversListLock = new object();
        private object imagesListLock = new object();

        /// <summary>
        /// Raw DataSets from the last fetch. The typed lists are built from their "flavor", "image"
        /// and "server" tables, and a set missing its table leaves the typed list unchanged.
        /// </summary>
        private DataSet dsFlavors = new DataSet("GaldeRelFlavors");
        private DataSet dsImages = new DataSet("GaldeRelImages");
        private DataSet dsServers = new DataSet("GallerelRawServerList");

        private object dsFlavorsLock = new object();
        private object dsImagesLock = new object();
        private object dsServersLock = new object();

        /// <summary>
        /// connectionStateLock wraps the whole of DisplayConnectionResponse;
        /// disAllowAsyncTransactionsLock is held around the shared IP group create, share and
        /// delete calls in the UI handlers.
        /// </summary>
        private object connectionStateLock = new object();
        private object ipGroupsListLock = new object();
        private object updateConnectionStatusLock = new object();
        private object disAllowAsyncTransactionsLock = new object();
        private object apiLimitsListLock = new object();

        /// <summary>
        /// Grid hidden when the options panel opens and shown again when it closes. It starts as an
        /// unattached Grid, so the first restore finds a non-null value.
        /// </summary>
        private Grid saveGrid = new Grid();

        /// <summary>
        /// Indexes into refreshEvents: images 0, flavors 1, servers 2, IP groups 3 and API limits
        /// 4. Each refresher sets only its own slot.
        /// </summary>
        const int refreshFlavorsEvent = 1;
        private int refreshImagesEvent = 0;
        const int refreshServersEvent = 2;
        const int refreshIPGroupsEvent = 3;
        const int refreshAPILimitsListEvent = 4;

        /// <summary>
        /// Builds the XAML tree and leaves manager setup to the Loaded handler. The AppStarting
        /// cursor stays until that handler finishes, and componentInitDone is set last so selection
        /// handlers can tell the tree is complete.
        /// </summary>
        public GaldeRelControl()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(GaldeRelControl_Loaded);
            this.Cursor = Cursors.AppStarting;
            this.ForceCursor = true;
            this.componentInitDone = true;
        }


        /// <summary>
        ///     We're not connected or events were not initialized
        ///     Initialize them.
        /// </summary>
        /// <param name="x">An object passed in that is not used</param>
        private void EnsureInitAndPostRefreshLists(object x)
        {
            // PostRefreshLists resets slots in refreshEvents, which would fail on empty slots, so
            // the events are created here if no earlier call has done it.
            if (!eventInitDone)
            {
                InitRefreshEvents();
            }
            
            // The enum value is boxed to object by this call and unboxed again in
            // InvokePostRefreshListsAsync.
            InvokePostRefreshListsAsync(CloudServerListTypes.All);
        }

        /// <summary>
        /// Fills every slot with a signaled event, which means nothing pending, then marks the
        /// static array as ready for every instance.
        /// </summary>
        private void InitRefreshEvents()
        {
            for (int i = 0; i < numThreads; i++)
            {
                refreshEvents[i] = new ManualResetEvent(true);
            }
            eventInitDone = true;
        }

        /// <summary>
        ///     Resets all the refresh events
        /// </summary>
        private void ResetAllEvents()
        {
            // Marks all five lists as pending. It is called only from the All case, just before
            // the single work item that refreshes them all.
            for (int i = 0; i < numThreads; i++)
            {
                refreshEvents[i].Reset();
            }
        }

        /// <summary>
        ///     Call to wait for all threads
        /// </summary>
        private void DoWaitAllEvents()
        {
            ApartmentState aState = Thread.CurrentThread.GetApartmentState();
            if (aState == ApartmentState.STA)
            {
                foreach (ManualResetEvent evt in refreshEvents)
                {
                    WaitHandle.WaitAny(new WaitHandle[] { evt });
                }
            }
            else
            {
                WaitHandle.WaitAll(refreshEvents);
            }
        }


        /// <summary>
        ///     A delegate to update lists in a separate thread
        /// </summary>
        /// <param name="cslType">A list type</param>
        delegate void ListUpdateDelegate(CloudServerListTypes cslType);

        /// <summary>
        ///     Posts the refresh lists method as
        ///         delegate.  Since this is a different thread, 
        ///         it must be invoked in the other thread.
        ///         Invokes the refresh lists method.  These
        ///         will then fill the lists in the ExternalApps
        ///         UI thread.
        /// </summary>
        private void PostRefreshLists(CloudServerListTypes luType)
        {
            try
            {
                // Each case resets its list's event before queueing, so the event reads unsignaled
                // from the moment of the request until that refresher's finally block sets it.
                switch (luType)
                {
                    // All queues one work item that calls every refresher in sequence instead of
                    // five parallel items, which keeps the server step after the flavors and
                    // images it depends on.
                    case CloudServerListTypes.All:
                        ResetAllEvents();
                        ThreadPool.QueueUserWorkItem(RefreshAllListsAsync);
                        break;
                    case CloudServerListTypes.ServersList:
                        refreshEvents[refreshServersEvent].Reset();
                        ThreadPool.QueueUserWorkItem(RefreshServersListAsync);
                        break;
                    case CloudServerListTypes.FlavorsList:
                        refreshEvents[refreshFlavorsEvent].Reset();
                        ThreadPool.QueueUserWorkItem(RefreshFlavorListAsync);
                        break;
                    case CloudServerListTypes.GallerelImagesList:
                        refreshEvents[refreshImagesEvent].Reset();
                        ThreadPool.QueueUserWorkItem(RefreshImagesListAsync);
                        break;
                    case CloudServerListTypes.SharedIPGroupList:
                        refreshEvents[refreshIPGroupsEvent].Reset();
                        ThreadPool.QueueUserWorkItem(RefreshIPGroupsListAsync);
                        break;
                    case CloudServerListTypes.APILimitsList:
                        refreshEvents[refreshAPILimitsListEvent].Reset();
                        ThreadPool.QueueUserWorkItem(RefreshAPILimitsListAsync);
                        break;
                    // Any other value queues nothing and leaves the events untouched.
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // A failure to queue is logged as a warning with event ID 0. The event reset just
                // before it then stays unsignaled, since no refresher will run to set it.
                string t = "PostRefreshEvents";
                string m = t + Environment.NewLine + ' ' + e.Message;
                WriteMessageToEventLog(m, EventLogEntryType.Warning, 0);
            }
        }


        /// <summary>
        ///     Posts a delegate to reestablish a cloud connection
        /// </summary>
        private void PostCloudConnectionAttempt()
        {
            // Resetting before queueing means connectionEvent reads unsignaled for the whole
            // attempt, including the time before the pool thread starts.
            connectionEvent.Reset();
            ThreadPool.QueueUserWorkItem(ExecuteCloudConnectionAsync);
        }


        /// <summary>
        ///     Executes Reestablishment of the cloud connection in a different thread
        /// </summary>
        /// <param name="x">An object that does nothing</param>
        private void ExecuteCloudConnectionAsync(object x)
        {
            // The timers are stopped first so no timed refresh runs against the connection that is
            // about to be replaced.
            StopRefreshTimer();

            // Both calls block until the UI thread has run them, so the grids are empty and the
            // status text is showing before the network call starts.
            InvokeClearDataGridsDispatcher(x);
            InvokeUpdateStatusAsync(ConnectionStatusString, "Requesting Connection...");

            // The new connection starts in AttemptingConnection with the stored user name and API
            // key. SetupCloudConnection returns the object to keep, and its state chooses the
            // branch below.
            con = new Connection(currentUserName, currentApiKey) { CurrentConnectionState = Connection.ConnectionState.AttemptingConnection };
            con = rwc.SetupCloudConnection(con);

            // Only ConnectionEstablished counts as success here; Connected, Error or any other
            // returned state takes the failure branch.
            if (con.CurrentConnectionState == Connection.ConnectionState.ConnectionEstablished)
            {
                // The full refresh is queued before the timers start. The timers have a due time
                // of zero, so their first runs follow straight after.
                EnsureInitAndPostRefreshLists(x);
                StartRefreshTimer();
                InvokeUpdateStatusAsync(ConnectionStatusString, "Connection Established.  Updating Information...");
            }
            else
            {
                // The failure text joins the status prefix with the returned code and description
                // and is logged with event ID 1. The timers stay stopped.
                InvokeUpdateStatusAsync(ConnectionStatusString, "No connection to Cloud Server");
                string t = "Execute Cloud Connection";
                string m = t + Environment.NewLine + "Unable to connect to cloud server." + Environment.NewLine + ConnectionStatusString + con.ReturnStatusCode + con.ReturnStatusDescription;
                WriteMessageToEventLog(m, EventLogEntryType.Warning, 1);
            }
            // Set on both branches, so anything waiting on the attempt is released whatever
            // happened.
            connectionEvent.Set();
            //  Dispatch a refresh even if the connection is null to update the grids with an empty list...
            InvokeDataGridUpdates(x);
        }

        /// <summary>
        ///     Kicks off the refresh of all lists
        /// </summary>
        /// <param name="x"></param>
        private void RefreshAllListsAsync(object x)
        {
            // API limits and flavors run first and servers last, because LoadServerDetailsList
            // returns without change while Flavors or GalleRelImages is empty, and it attaches IP
            // groups from ipGroups.
            RefreshAPILimitsListAsync(x);
            RefreshFlavorListAsync(x);
            RefreshImagesListAsync(x);
            RefreshIPGroupsListAsync(x);
            RefreshServersListAsync(x);
            // One more grid rebind once every list, flavors and API limits included, has been
            // stored.
            InvokeDataGridUpdates(x);
        }


        /// <summary>
        ///     Only refreshes the server lists
        /// </summary>
        /// <param name="x">Required by Timer delegate..</param>
        private void RefreshIPGroupsImagesAndServerListsAsync(object x)
        {
            // Callback of the 20 s list timer. Flavors and API limits are not fetched here, so
            // servers are matched against the flavors from the last full refresh; images and IP
            // groups run before servers for the same dependency.
            RefreshImagesListAsync(x);
            RefreshIPGroupsListAsync(x);
            RefreshServersListAsync(x);
        }

        /// <summary>
        ///     Refreshes the flavor list
        /// </summary>
        /// <param name="x"></param>
        private void RefreshFlavorListAsync(object x)
        {
            // Status is set on the UI thread before the network call, and the finally block puts
            // the logged-in label back.
            InvokeUpdateStatusAsync(ConnectionStatusString, "Refreshing Flavor Lists...");
            DataSet flavors = null;
            try
            {
                flavors = flavorMan.GetFlavorsDetailList(con);
                // A null result becomes an empty DataSet with no "flavor" table, so
                // LoadFlavorsList returns at its table check and the previous Flavors list is
                // kept.
                if (flavors == null)     // Nothing to do
                {
                    flavors = new DataSet("Flavors");
                }

                // The DataSet reference is swapped under its own lock, then the typed list is
                // rebuilt under flavorListLock. LoadServerDetailsList takes that lock for each
                // row, so it waits while the refill runs.
                lock (dsFlavorsLock)
                {
                    dsFlavors = flavors;
                }
                lock (flavorListLock)
                {
                    LoadFlavorsList();
                }
            }
            catch (Exception e)
            {
                string t = "RefreshFlavorListAsync";
                string m = t + Environment.NewLine + ' ' + e.Message;
                // Flavor failures are logged with event ID 1 and do not stop the other refreshers
                // in a full pass.
                WriteMessageToEventLog(m, EventLogEntryType.Warning, 1);
            }
            finally
            {
                InvokeUpdateStatusAsync(LoggedInAsString, con.UserName);
                // Set in finally, so a failed or empty fetch still marks the flavors refresh as
                // done.
                refreshEvents[refreshFlavorsEvent].Set();
            }
        }

        /// <summary>
        ///     Refreshes the images list
        /// </summary>
        /// <param name="x"></param>
        private void RefreshImagesListAsync(object x)
        {
            InvokeUpdateStatusAsync(ConnectionStatusString, "Refreshing Images...");
            DataSet images = null;
            try
            {
                // Same pattern as flavors. A null result becomes an empty set without an "image"
                // table, so LoadImagesList returns early and GalleRelImages keeps its previous
                // contents.
                images = imgMan.GetImageDetailList(con);
                if (images == null)
                {
                    images = new DataSet("Images");
                }

                lock (dsImagesLock)
                {
                    dsImages = images;
                }
                lock (imagesListLock)
                {
                    LoadImagesList();
                }
            }
            catch (Exception e)
            {
                string t = "RefreshImagesListAsync";
                string m = t + Environment.NewLine + ' ' + e.Message;
                // Image failures are logged with event ID 2, the same ID used for server failures.
                WriteMessageToEventLog(m, EventLogEntryType.Warning, 2);
            }
            finally
            {
                InvokeUpdateStatusAsync(LoggedInAsString, con.UserName);
                // Requests a grid rebind from the pool thread and blocks until the UI thread has
                // run RefreshInternalInformation.
                InvokeDataGridUpdates(x);   // to force a refresh
                // The images event is set only after that grid rebind has returned.
                refreshEvents[refreshImagesEvent].Set();
            }
        }

        /// <summary>
        ///     Refreshes the servers list
        /// </summary>
        /// <param name="x"></param>
        private void RefreshServersListAsync(object x)
        {
            InvokeUpdateStatusAsync(ConnectionStatusString, "Refreshing Server Lists...");
            DataSet serverList = null;
            try
            {
                // A null result becomes an empty set without a "server" table, which makes
                // LoadServerDetailsList return early and keep the current ServerList.
                serverList = svrMan.GetServerListDetails(con);
                if (serverList == null)
                {
                    serverList = new DataSet("Servers");
                }

                lock (dsServersLock)
                {
                    dsServers = serverList;
                }
                // The field just assigned is passed in, and LoadServerDetailsList takes
                // dsServersLock itself while it reads the rows.
                LoadServerDetailsList(dsServers);
            }
            catch (Exception e)
            {
                string t = "RefreshServersListAsync";
                string m = t + Environment.NewLine + ' ' + e.Message;
                WriteMessageToEventLog(m, EventLogEntryType.Warning, 2);
            }
            finally
            {
                // Unlike the images refresher, this sets its event before the status reset and
                // grid rebind.
                refreshEvents[refreshServersEvent].Set();
                InvokeUpdateStatusAsync(LoggedInAsString, con.UserName);
                InvokeDataGridUpdates(x);
            }
        }

        /// <summary>
        ///     Refreshes the ip groups list
        /// </summary>
        /// <param name="x"></param>
        private void RefreshIPGroupsListAsync(object x)
        {
            InvokeUpdateStatusAsync(ConnectionStatusString, "Refreshing IP Groups...");
            List<SharedIPGroup> _ipGroups = new List<SharedIPGroup>();
            try
            {
                // A null result is replaced by an empty list inside the lock, so this path always
                // stores a list in ipGroups.
                _ipGroups = sharedIpManager.GetSharedIPGroups(con);
                lock (ipGroupsListLock)
                {
                    if (_ipGroups == null)
                    {
                        _ipGroups = new List<SharedIPGroup>();
                    }
                    ipGroups = _ipGroups;
                }
                // The status reset and grid rebind sit inside try, so they are skipped when the
                // fetch throws; the event is still set in finally. Errors are logged with event ID
                // 3.
                InvokeUpdateStatusAsync(LoggedInAsString, con.UserName);
                InvokeDataGridUpdates(x);
            }
            catch (Exception e)
            {
                string t = "PostIPGroupLists";
                string m = t + Environment.NewLine + ' ' + e.Message;
                WriteMessageToEventLog(m, EventLogEntryType.Warning, 3);
            }
            finally
            {
                refreshEvents[refreshIPGroupsEvent].Set();
            }
        }

        /// <summary>
        ///     Refreshes the API Absolute and Rate Limits Lists.
        ///     Used for display in the options section
        /// </summary>
        /// <param name="x"></param>
        private void RefreshAPILimitsListAsync(object x)
        {
            InvokeUpdateStatusAsync(ConnectionStatusString, "Refreshing API Limits...");
            try
            {
                // All three network calls run while the lock is held. If a later call throws, the
                // lists replaced before it keep their new values and the rest keep their old ones.
                lock (apiLimitsListLock)
                {     
                    AbsoluteLimits = optionsManager.GetAbsoluteLimits(con);
                    if (AbsoluteLimits == null)
                    {
                        AbsoluteLimits = new List<CloudServerAbsoluteLimit>();
                    }

                    RateLimits = optionsManager.GetRateLimits(con);
                    if (RateLimits == null)
                    {
                        RateLimits = new List<CloudServerRateLimit>();
                    }

                    Versions = optionsManager.GetApiVersion(con);
                    if (Versions == null)
                    {
                        Versions = new List<GallerelVersion>();
                    }
                }
            }
            catch (Exception e)
            {
                string t = "APILimitsRefreshEvents";
                string m = t + Environment.NewLine + ' ' + e.Message;
                WriteMessageToEventLog(m, EventLogEntryType.Warning, 4);
            }
            finally
            {
                // The finally block restores the logged-in label and sets the API limits event
                // even after a failure; errors are logged with event ID 4.
                InvokeUpdateStatusAsync(LoggedInAsString, con.UserName);
                refreshEvents[refreshAPILimitsListEvent].Set();
            }
        }

        /// <summary>
        ///     Writes a message to the system event log.  
        ///     Intended for errors only.
        /// </summary>
        /// <param name="_eventText">The event text</param>
        /// <param name="_eventType">The event type</param>
        /// <param name="_eventId">The event ID</param>
        private void WriteMessageToEventLog(string _eventText, EventLogEntryType _eventType, int _eventId)
        {
            // _eventLog holds the source name passed to SourceExists, CreateEventSource and
            // WriteEntry, and _eventSource is the log that source is registered under. An entry is
            // written under that source with the given type and ID.
            string _eventLog = "GaldeRel";
            string _eventSource = "Application";

            // Any exception inside, such as lacking the rights to check or register the source, is
            // swallowed, so logging cannot break the refresh or UI path that called it.
            try
            {
                if (!EventLog.SourceExists(_eventLog))
                {
                    EventLog.CreateEventSource(_eventLog, _eventSource);
                }

                EventLog.WriteEntry(_eventLog, _eventText, _eventType, _eventId);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Turns the connection's state into status text, message boxes and the error panel, and
        /// moves some states on: ConnectionEstablished becomes Connected after one notice, an
        /// Unauthorized error becomes DisConnected, other errors go back to Connected, and Faulted
        /// queues a new connection attempt. It touches controls, so it needs the UI thread; its
        /// callers here are UI handlers and RefreshInternalInformation. States not listed in the
        /// switch cause no action.
        /// </summary>
        private void DisplayConnectionResponse(Connection conInstance)
        {
            string connectionStatus = "";
            lock (connectionStateLock)
            {
                switch (conInstance.CurrentConnectionState)
                {
                    case Connection.ConnectionState.Connected:
                        {
                            InvokeUpdateStatusAsync(LoggedInAsString, conInstance.UserName);
                            break;
                        }
                    case Connection.ConnectionState.AttemptingConnection:  // In process of connecting
                        {
                            InvokeUpdateStatusAsync(ConnectionStatusString, AttemptingToConnectString);
                            break;
                        }
                    // The state is switched to Connected before the message box, so the notice
                    // appears once per established connection and later checks treat the
                    // connection as usable.
                    case Connection.ConnectionState.ConnectionEstablished:  // Newly connected.. showing this status forces a refresh
                        {
                            conInstance.CurrentConnectionState = Connection.ConnectionState.Connected;
                            connectionStatus = " Cloud Connection Established for: " + currentUserName + Environment.NewLine;
                            MessageBox.Show(connectionStatus, " Connection Established", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            InvokeUpdateStatusAsync(LoggedInAsString, conInstance.UserName);
                            break;
                        }
                    case Connection.ConnectionState.Error:  // Connection was made, but an error was returned..
                        {
                            // An HTTP 401 means the credentials were rejected. The connection is
                            // marked DisConnected and the timers stop, so no timed refresh runs
                            // with it again until a new login.
                            if (conInstance.ReturnStatusCode == HttpStatusCode.Unauthorized)
                            {
                                connectionStatus = "Unable to Login.  Server Returns Unauthorized User." + Environment.NewLine + "Please correct the username and the ApiKey and try again.";
                                conInstance.CurrentConnectionState = Connection.ConnectionState.DisConnected;
                                InvokeUpdateStatusAsync(ConnectionStatusString, "Disconnected from Cloud Server");
                                StopRefreshTimer();
                            }
                            else
                            {
                                // Any other error code leaves the connection usable by putting it
                                // back to Connected.
                                connectionStatus = "Cloud Server Returned an Error." + Environment.NewLine + ConnectionStatusString + conInstance.ReturnStatusDescription;
                                conInstance.CurrentConnectionState = Connection.ConnectionState.Connected;
                                
                                //  A server side error prevented the request from completing; trying again is expected to work.
                                if (conInstance.ReturnStatusCode == HttpStatusCode.InternalServerError)
                                {
                                    // Returns before the error panel is filled, so a 500 response
                                    // shows nothing to the user and the next refresh goes ahead as
                                    // normal.
                                    return;
                                }
                            }
                            // Shared tail for Unauthorized and the other non-500 errors: the label
                            // gets the status code's enum name, e.g. "Unauthorized" or "NotFound",
                            // and the description gets the text built above.
                            lblErrorCode.Content = conInstance.ReturnStatusCode.ToString();
                            lblErrorDescription.Content = connectionStatus;
                            errorDetailsGrid.Visibility = Visibility.Visible;
                            break;
                        }
                    case Connection.ConnectionState.DisConnected:
                        {
                            // DisConnected shows the returned description with a prompt to log in,
                            // and stops the timers.
                            connectionStatus = "No connection to the GaldeRel Server" + Environment.NewLine + ConnectionStatusString + conInstance.ReturnStatusDescription + Environment.NewLine + "Please  login.";
                            lblErrorCode.Content = conInstance.ReturnStatusCode.ToString();
                            lblErrorDescription.Content = connectionStatus;
                            errorDetailsGrid.Visibility = Visibility.Visible;
                            InvokeUpdateStatusAsync(ConnectionStatusString, "Disconnected from Cloud Server.");
                            StopRefreshTimer();
                            break;
                        }
                    case Connection.ConnectionState.Faulted:
                        {
                            // Faulted fills the error labels, stops the timers and queues a fresh
                            // connection attempt with the stored user name and API key.
                            connectionStatus = "Connection is in a Faulted State" + Environment.NewLine + ConnectionStatusString + conInstance.ReturnStatusDescription + Environment.NewLine + "Please attempt to login again.";
                            lblErrorCode.Content = conInstance.ReturnStatusCode.ToString();
                            lblErrorDescription.Content = connectionStatus;

                            InvokeUpdateStatusAsync(ConnectionStatusString, "Attempting to Reset connection....");
                            StopRefreshTimer();

                            // ExecuteCloudConnectionAsync replaces the con field with a new
                            // connection, so the faulted object is no longer used after that.
                            PostCloudConnectionAttempt();
                            break;
                        }
                }
            }
        }
        


        /// <summary>
        ///     The array list thread is for gallerel information and a DataGrid specific update is used to update the individual lists
        /// </summary>
        private void StartRefreshTimer()
        {
            // Both timers first fire at once (due time 0), then every 20 s for the list fetch and
            // every 18 s for the grid rebind. Their callbacks run on pool threads, which is why
            // the grid callback goes through the dispatcher.
            listTimer = new System.Threading.Timer(RefreshIPGroupsImagesAndServerListsAsync, null, 0, listTimer_interval);
            dataGridUpdateTimer = new System.Threading.Timer(InvokeDataGridUpdates, null, 0, dgTimer_interval);
        }

        /// <summary>
        ///     Stops both refresh timers; StartRefreshTimer starts them again
        /// </summary>
        private void StopRefreshTimer()
        {
            // Dispose stops further callbacks from being scheduled, though one already running may
            // still finish. The null-conditional calls let this run when no timer was started.
            listTimer?.Dispose();
            dataGridUpdateTimer?.Dispose();
            listTimer = null;
            dataGridUpdateTimer = null;
        }
        


        /// <summary>
        /// Hides the first visible Grid among LayoutRoot's direct children and remembers it. If
        /// none is visible, saveGrid keeps whatever it held before.
        /// </summary>
        void SaveCurrentGridAndCollapse()
        {
            foreach (var grd in LayoutRoot.Children.OfType<Grid>())
            {
                if (grd.IsVisible)
                {
                    saveGrid = grd;
                    saveGrid.Visibility = Visibility.Collapsed;
                    break;
                }
            }
        }

        /// <summary>
        /// Shows the remembered grid and forgets it, so a second restore does nothing until the
        /// next save.
        /// </summary>
        void RestoreSavedGridAndMakeVisible()
        {
            if (saveGrid == null)
                return;
            
            saveGrid.Visibility = Visibility.Visible;
            saveGrid = null;
        }


        delegate void RefreshDelegate(object x);

        delegate void UpdateConnectionStatusDelegate(string stat1,string stat2);

        /// <summary>
        /// Runs RefreshInternalInformation on the UI thread and blocks the caller until it
        /// finishes. Taking one object argument lets it serve directly as the grid timer's
        /// callback.
        /// </summary>
        private void InvokeDataGridUpdates(object x)
        {
            myDel = RefreshInternalInformation;
            this.Dispatcher.Invoke(myDel,new object[]{x});
        }

        /// <summary>
        /// Empties the grids on the UI thread. It is called from workers during reconnects and from
        /// RefreshInternalInformation itself, where the dispatcher runs it straight away on the
        /// same thread.
        /// </summary>
        private void InvokeClearDataGridsDispatcher(object x)
        {
            myDel = ClearAllDataGrids;
            this.Dispatcher.Invoke(myDel, new object[] { x });
        }

        /// <summary>
        /// x must be a boxed CloudServerListTypes or the unboxing cast throws InvalidCastException.
        /// It runs PostRefreshLists on the caller's own thread, which only queues the work and
        /// returns.
        /// </summary>
        private void InvokePostRefreshListsAsync(object x)
        {
            myListDel = PostRefreshLists;
            myListDel((CloudServerListTypes)x);
        }

        /// <summary>
        /// Sets the two status labels on the UI thread and waits for that to finish. Both arguments
        /// must be strings, because UpdateConnectionStatus takes strings; e.g.
        /// (ConnectionStatusString, "Refreshing Images...") shows "Status: " beside "Refreshing
        /// Images...".
        /// </summary>
        private void InvokeUpdateStatusAsync(object x1, object x2)
        {
            myUpdateDel = UpdateConnectionStatus;
            object[] parms = new object[] { x1, x2 };
            this.Dispatcher.Invoke(myUpdateDel, parms);
        }

        
        /// <summary>
        /// Delegate holders used by the invoke helpers above; each helper assigns its target just
        /// before invoking it.
        /// </summary>
        RefreshDelegate myDel;
        ListUpdateDelegate myListDel;
        UpdateConnectionStatusDelegate myUpdateDel;

        /// <summary>
        /// Only ItemsSource is cleared here; DataContext and any sort descriptions set earlier stay
        /// as they are.
        /// </summary>
        private void ClearAllDataGrids(object x)
        {
            dgImages.ItemsSource = null;
            dgIPGroups.ItemsSource = null;
            dgServersMain.ItemsSource = null;
            lstBoxRateLimitsList.ItemsSource = null;
            lstBoxAbsoluteLimitsList.ItemsSource = null;
        }
        
        /// <summary>
        ///    Ok..  The Flavor List is returned.  All of the values in the flavor list are strings.
        ///    
        ///    This routine takes that flavor list and populates the Flavors list with meaningful objects...
        ///    
        ///         Only flavors with at least 1gb of RAM are kept at this point.
        /// </summary>
        private void LoadFlavorsList()
        {
            // Returns without change when the "flavor" table is absent, which is how an empty or
            // failed fetch leaves Flavors as it was.
            if (dsFlavors.Equals(null))
                return;
            if (!dsFlavors.Tables.Contains("flavor"))
                return;

            Flavor fl;
            lock (dsFlavorsLock)
            {
                // Cleared and refilled in place. The only caller holds flavorListLock, and
                // LoadServerDetailsList reads Flavors under that lock, so a server row is never
                // resolved in the middle of the refill.
                Flavors.Clear();
                foreach (DataRow flavor in dsFlavors.Tables["flavor"].Rows)
                {
                    fl = flavorMan.LoadFlavorValues(flavor);
                    // Ram is held as text and converted here: a flavor with 512 is dropped, while
                    // 1024 or 2048 are kept. Non-numeric text makes Convert.ToInt32 throw
                    // FormatException, which RefreshFlavorListAsync catches and logs.
                    if (Convert.ToInt32(fl.Ram) >= 1024)
                    {
                        Flavors.Add(fl);
                    }
                }
            }
        }
        /// <summary>
        /// Builds a new list and then swaps the reference, so code still holding the old list sees
        /// it unchanged while the new one is built.
        /// </summary>
        private void LoadImagesList()
        {
            if (dsImages.Equals(null))
                return;
            if (!dsImages.Tables.Contains("image"))
                return;

            GallerelImage curImage;
            lock (dsImagesLock)
            {
                List<GallerelImage> tmpImages = new List<GallerelImage>();

                foreach (DataRow image in dsImages.Tables["image"].Rows)
                {
                    curImage = imgMan.LoadImageValues(image);
                    // Keeps an image whose name contains "Windows" (case-sensitive) or whose
                    // Created value is non-empty; e.g. a row named "Debian" with an empty Created
                    // value is dropped.
                    if (curImage.Name.Contains("Windows") || !string.IsNullOrEmpty(curImage.Created))
                    {
                        tmpImages.Add(curImage);
                    }
                }
                GalleRelImages = tmpImages;
            }
        }

        /// <summary>
        /// Turns the server table into Server objects using the current flavors and images, merges
        /// stored values, attaches IP groups and then swaps ServerList. It returns without change
        /// when the table is missing or when Flavors or GalleRelImages is empty, keeping the
        /// previous server list.
        /// </summary>
        void LoadServerDetailsList(DataSet serverDS)
        {
            List<Server> tmpList2KeepForTheCurrentCloudAccount = new List<Server>();

            if (serverDS.Equals(null))
                return;
            if (!serverDS.Tables.Contains("server"))
                return;

            // Server rows are resolved against the flavor and image lists, so nothing is built
            // until both have entries.
            if (Flavors.Count == 0 || GalleRelImages.Count == 0)
                return;

            Server s;
            lock (dsServersLock)
            {
                foreach (DataRow server in serverDS.Tables["server"].Rows)
                {
                    // Both list locks are taken for each row, flavors before images, so a
                    // concurrent flavor or image refresh can change its list only between rows.
                    lock (flavorListLock)
                    {
                        lock (imagesListLock)
                        {
                            try
                            {
                                // LoadServerValues can return null, and such rows are left out of
                                // the new list.
                                s = svrMan.LoadServerValues(server, con, Flavors, GalleRelImages);
                                if (s != null)
                                {
                                    tmpList2KeepForTheCurrentCloudAccount.Add(s);
                                }
                            }
                            catch (Exception e)
                            {
                                // A row that throws is logged with event ID 100 and skipped; the
                                // remaining rows still load.
                                string t = "LoadServerDetails";
                                string m = t + Environment.NewLine + ' ' + e.Message;
                                WriteMessageToEventLog(m, EventLogEntryType.Warning, 100);
                                continue;
                            }
                        }
                    }
                }
            }
            // Stored values are merged in before IP groups are attached and before the list is
            // published.
            tmpList2KeepForTheCurrentCloudAccount = svrMan.RestoreServerValuesFromStorage(tmpList2KeepForTheCurrentCloudAccount);
            lock (ipGroupsListLock)
            {
                if (ipGroups != null)
                {
                    // Group data is attached only while ipGroups is non-null; the IP group lock is
                    // held so the group list is not replaced during the call.
                    tmpList2KeepForTheCurrentCloudAccount = svrMan.LoadIPGroups(tmpList2KeepForTheCurrentCloudAccount, ipGroups);
                }
            }
            lock (serversListLock)
            {
                // Publishing the finished list in one assignment means grids bound to the old list
                // keep showing it until LoadServersDataGrid rebinds.
                ServerList = tmpList2KeepForTheCurrentCloudAccount;
            }
        }

        #region datagrid refresh stuff
        private void LoadServersDataGrid()
        {
            // Rebinds only when the user asked or no row is selected, so a timed refresh does not
            // replace the list under a selection the user is working on; e.g. with two rows
            // selected and no request, the grid keeps its old list.
            bool refresh2do = userRequestedServersRefresh || dgServersMain.SelectedItems.Count == 0;

            if (refresh2do)
            {
                lock (serversListLock)
                {
                    // DataContext is set to null before the new list so the bindings refresh even
                    // when the same list instance is assigned again.
                    dgServersMain.DataContext = null;
                    dgServersMain.DataContext = ServerList;
                    dgServersMain.ItemsSource = ServerList;
                }

                // Sorting is applied on the default view, so the grid shows servers by Name
                // without reordering ServerList itself.
                var dataview = CollectionViewSource.GetDefaultView(dgServersMain.ItemsSource);
                dataview.SortDescriptions.Clear();
                dataview.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
                dataview.Refresh();
                dgServersMain.Items.Refresh();
            }
            // The request flag is cleared whether or not a rebind took place.
            userRequestedServersRefresh = false;
        }

        private void LoadImagesDataGrid()
        {
            // Same selection rule as the servers grid; the request flag is cleared inside the
            // branch, which every request reaches because a set flag forces it.
            bool refresh2do = userRequestedImagesRefresh || dgImages.SelectedItems.Count == 0;

            if (refresh2do)
            {
                // DataContext is cleared outside the lock and the new list is bound inside it, so
                // the reference cannot be swapped by a refresher between the two assignments.
                dgImages.DataContext = null;
                lock (imagesListLock)
                {
                    dgImages.DataContext = GalleRelImages;
                    dgImages.ItemsSource = GalleRelImages;                
                }
                dgImages.Items.Refresh();
            
                var dataview = CollectionViewSource.GetDefaultView(dgImages.ItemsSource);
                dataview.SortDescriptions.Clear();
                dataview.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
                dataview.Refresh();
                userRequestedImagesRefresh = false;
            }
        }

        private void LoadIPGroupsList()
        {
            // Rebinds the IP group grid under the same selection rule, then fills in each group's
            // shared address and server count from ServerList. It also runs directly on the UI
            // thread after a group is created.
            bool refresh2do = userRequestedIPGroupsRefresh || dgIPGroups.SelectedItems.Count == 0;

            if (refresh2do)
            {
                dgIPGroups.DataContext = null;
                dgIPGroups.DataContext = ipGroups;
                dgIPGroups.ItemsSource = ipGroups;
                dgIPGroups.Items.Refresh();
                // The null check comes after binding, so a null list leaves the grid empty with no
                // sort and no per-group data.
                if (ipGroups == null)
                {
                    return;
                }
                var dataview = CollectionViewSource.GetDefaultView(dgIPGroups.ItemsSource);
                dataview.SortDescriptions.Clear();
                dataview.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
                dataview.Refresh();

                Server sig_server;  //  the first server...  for IP info..
                lock (ipGroupsListLock)
                {

                    // For a group whose first member id matches a server in ServerList, the group
                    // takes that server's first public address and ServerCount becomes the member
                    // count as text, e.g. "3" for three members. Groups whose first member is not
                    // in ServerList keep their earlier values.
                    foreach (SharedIPGroup sig in ipGroups)
                    {
                        if (sig.servers.Count != 0)  // There is at least 1 server that is sharing the cloud IP address of this Server
                        {
                            sig_server = ServerList.Find(m => m.Id == sig.servers[0]);
                            if (sig_server != null)
                            {
                                sig.SharedIpGroup_IPAddress = sig_server.FirstPublicIPAddress;
                                sig.ServerCount = sig.servers.Count.ToString();
                            }
                        }
                    }
                }
                // The request flag is cleared only on the rebind path, matching the other grid
                // loaders.
                userRequestedIPGroupsRefresh = false;
            }
        }
        #endregion

        /// <summary>
        /// Reads the saved accounts; a null or empty result is handled by
        /// SetLoginScreenInitialValues.
        /// </summary>
        private List<UserAccount> RefreshDataFromStorage()
        {
            return userManager.RestoreUserAccountsFromStorage();
        }

        /// <summary>
        /// Must run on the UI thread; InvokeUpdateStatusAsync routes every call here through the
        /// dispatcher. The first string goes in lblLoggedInAs and the second in lblUserName.
        /// </summary>
        private void UpdateConnectionStatus(string llas, string uData)
        {
            lock(updateConnectionStatusLock)
            {
                lblLoggedInAs.Content = llas;
                lblUserName.Content = uData;
            }
        }


        /// <summary>
        ///     This routine is called by the timer via DataGridUpdate interval
        /// </summary>
        /// <param name="x"></param>
        private void RefreshInternalInformation(object x)
        {
            // Runs on the UI thread through InvokeDataGridUpdates, whether the call started from
            // the grid timer, a refresher or a button handler.
            this.Cursor = Cursors.Wait;
            // With no connection, the status says so, the timers stop and the grids are emptied.
            if (con == null)
            {
                this.Cursor = Cursors.Arrow;
                InvokeUpdateStatusAsync(ConnectionStatusString, "No Connection to Cloud Server");
                refreshInProgress = false;
                StopRefreshTimer();
                InvokeClearDataGridsDispatcher(x);
                return;
            }
            // Any state other than Connected or ConnectionEstablished, e.g. Error or Faulted, is
            // reported and then stops the timers and empties the grids; for Faulted,
            // DisplayConnectionResponse also queues a reconnect.
            if (con.CurrentConnectionState != Connection.ConnectionState.Connected && con.CurrentConnectionState != Connection.ConnectionState.ConnectionEstablished)
            {
                DisplayConnectionResponse(con);
                this.Cursor = Cursors.Arrow;
                refreshInProgress = false;
                StopRefreshTimer();
                InvokeClearDataGridsDispatcher(x);
            }
            else
            {
                try
                {
                    // First pass after login: DisplayConnectionResponse shows the notice once and
                    // turns the state into Connected.
                    if (con.CurrentConnectionState == Connection.ConnectionState.ConnectionEstablished)
                    {
                        DisplayConnectionResponse(con);
                    }
                    // While this is true, Connected() refuses to open the create panels.
                    refreshInProgress = true;
                    InvokeUpdateStatusAsync(ConnectionStatusString, RefreshInProgressString);

                    // Each grid is rebound only when its list has entries, so an empty fetch
                    // leaves the rows already bound on screen.
                    if (GalleRelImages.Count > 0)
                    {
                        LoadImagesDataGrid();
                    }
                    if (ipGroups != null && ipGroups.Count > 0)
                    {
                        LoadIPGroupsList();
                    }
                    if (ServerList.Count > 0)
                    {
                        LoadServersDataGrid();
                    }
                    InvokeUpdateStatusAsync(LoggedInAsString, con.UserName);
                    refreshInProgress = false;
                    this.Cursor = Cursors.Arrow;
                }
                catch (Exception e)
                {
                    // On failure the in-progress text stays, the flag is cleared and the error is
                    // logged with event ID 200.
                    InvokeUpdateStatusAsync(ConnectionStatusString, RefreshInProgressString);
                    refreshInProgress = false;
                    string t = "RefreshInformationFailure";
                    string m = t + Environment.NewLine + ' ' + e.Message;
                    WriteMessageToEventLog(m, EventLogEntryType.Warning, 200);
                }
            }
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Reloads accounts from storage into the login drop-down and selects the first one. With
        /// none stored, it shows a prompt and leaves the drop-down empty.
        /// </summary>
        private void SetLoginScreenInitialValues()
        {
            ddLoginUserName.Items.Clear();
            lblApiKey.Content = "";
            
            UserAccounts = RefreshDataFromStorage();
            if (UserAccounts == null || UserAccounts.Count == 0)
            {
                string m = "No account information found." + Environment.NewLine + "Please add an account in order to facilitate the login process.";
                MessageBox.Show(m, "No Account Information Found", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            foreach(UserAccount acct in UserAccounts)
            {
                ddLoginUserName.Items.Add(acct.UserName);
            }
            // Moving the selection from none to index 0 raises ddLoginUserName_SelectionChanged,
            // which puts the key into lblApiKey.Content; btnLogin_Click reads the key from there.
            ddLoginUserName.SelectedIndex = 0;
            lblApiKey.DataContext = GetApiKeyFromUserAccount(ddLoginUserName.SelectedItem.ToString());
        }

        /// <summary>
        /// Matches the user name exactly, case included, and returns that account's API key.
        /// </summary>
        private string GetApiKeyFromUserAccount(string item2Match)
        {
            UserAccount acct = UserAccounts.Find(m=>m.UserName.Equals(item2Match));
            return acct.ApiKey;
        }
        #region catch UI events

        /// <summary>
        /// First Loaded only: creates the connection, flavor, image and server managers, the
        /// refresh events if not yet present, and the login list. Every later Loaded event returns
        /// at the guard.
        /// </summary>
        void GaldeRelControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (galdeRelControlLoadCompleted)
                return;

            this.Cursor = Cursors.AppStarting;
            rwc = new GalleRelConnectionManager();
            flavorMan = new FlavorManager();
            imgMan = new ImageManager();
            svrMan = new ServerManager();
            
            if (!eventInitDone)
            {
                InitRefreshEvents();
            }

            SetLoginScreenInitialValues();
            this.Cursor = Cursors.Arrow;
            galdeRelControlLoadCompleted = true;
        }
 
        /// <summary>
        /// Manual refresh: sets all three request flags so the next grid loads rebind despite any
        /// selection, and when connected queues images, servers and IP groups as three separate
        /// work items and restarts the timers.
        /// </summary>
        private void imgRefreshMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            userRequestedImagesRefresh = true;
            userRequestedIPGroupsRefresh = true;
            userRequestedServersRefresh = true;

            // The timers stop first so the new pair starts with fresh schedules; when the
            // connection is not in Connected state they stay stopped.
            StopRefreshTimer();

            if (con != null && con.CurrentConnectionState == Connection.ConnectionState.Connected)
            {
                InvokePostRefreshListsAsync(CloudServerListTypes.GallerelImagesList);
                InvokePostRefreshListsAsync(CloudServerListTypes.ServersList);
                InvokePostRefreshListsAsync(CloudServerListTypes.SharedIPGroupList);
                StartRefreshTimer();
            }
            // Rebinds at once with the lists already held; the queued refreshers each request
            // another rebind when they finish.
            InvokeDataGridUpdates(sender);
            this.Cursor = Cursors.Arrow;
        }
        /// <summary>
        /// The hover handlers only switch a glow's opacity and the cursor.
        /// </summary>
        private void Refresh_Button2_MouseEnter(object sender, MouseEventArgs e)
        {
            glow.Opacity = 100;
            this.Cursor = Cursors.Hand;
        }
        private void Refresh_Button2_MouseLeave(object sender, MouseEventArgs e)
        {
            glow.Opacity = 0;
            this.Cursor = Cursors.Arrow;
        }
        private void Options_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            glow1.Opacity = 100;
            this.Cursor = Cursors.Hand;
        }
        private void Options_Button_MouseLeave(object sender, MouseEventArgs e)
        {
            glow1.Opacity = 0;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Returns the ImageId of the first image whose name matches exactly, or 0 when none does;
        /// the create handler has already refused the "Select" placeholder.
        /// </summary>
        private int RetrieveGallerelImageIdFromGallerelImagesList(string item2Match)
        {
            foreach (GallerelImage curImage in GalleRelImages)
            {
                if (curImage.Name.Equals(item2Match))
                {
                    return Convert.ToInt32(curImage.ImageId);
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Same lookup for flavors, matched on Flavor2Text, the text the size combo shows; returns
        /// 0 when nothing matches.
        /// </summary>
        private int RetrieveFlavorIdFromFlavorsList(string item2Match)
        {
            foreach(Flavor flvr in Flavors)
            {
                if(flvr.Flavor2Text.Equals(item2Match))
                {
                    return Convert.ToInt32(flvr.Id);
                }
            }
            return 0;
        }

        /// <summary>
        /// Shows details for the selected server, fills the image list and binds the public and
        /// private address lists from the ServerList entry with the same Id.
        /// </summary>
        private void btnServerDetails_Click(object sender, RoutedEventArgs e)
        {
            if (dgServersMain.SelectedItem == null)
            {
                MessageBox.Show("No Server Selected.", "Nothing selected", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            ServerDetailsGrid.DataContext = dgServersMain.SelectedItem;

            lstBoxImageList.DataContext = GalleRelImages;
            LoadListBoxFromGallerelImages(lstBoxImageList);

            // The address lists are taken from the ServerList entry found by Id rather than from
            // the grid's selected item.
            int serverIndex = ServerList.FindIndex(m => m.Id == ((Server)dgServersMain.SelectedItem).Id);
            lstBoxPublicIP.DataContext = ServerList[serverIndex].PublicIPAddress;
            lstBoxPublicIP.ItemsSource = ServerList[serverIndex].PublicIPAddress;
            
            lstBoxPrivateIP.DataContext = ServerList[serverIndex].PrivateIPAddress;
            lstBoxPrivateIP.ItemsSource = ServerList[serverIndex].PrivateIPAddress;
            
            ServerDetailsGrid.Visibility = Visibility.Visible;
        }

        private void BtnXCloseServDetails_Click(object sender, RoutedEventArgs e)
        {
            ServerDetailsGrid.Visibility = Visibility.Collapsed;
        }

        private void BtnCloseServDetail_Click(object sender, RoutedEventArgs e)
        {
            ServerDetailsGrid.Visibility = Visibility.Collapsed;
        }

        private void btnCancelRebuild_Click(object sender, RoutedEventArgs e)
        {
            RebuildServerGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Second step of a rebuild: maps the chosen image name to its ImageId on server2Modify,
        /// then swaps to the confirmation panel. The list's first entry is the "Select"
        /// placeholder, so that choice is refused.
        /// </summary>
        private void btnNextRebuild_Click(object sender, RoutedEventArgs e)
        {
            if (lstBoxRebuildImages.SelectedItem.Equals("Select"))
            {
                MessageBox.Show("You Must select an Image", "Missing Image Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            lblRebuildConfServName.DataContext = server2Modify;
            lblSelectedImageForRebuild.Content = lstBoxRebuildImages.SelectedItem;

            string selectedImage = (string)lstBoxRebuildImages.SelectedItem;
            GallerelImage selImg = GalleRelImages.Find(m => (m.Name.Equals(selectedImage)));
            
            server2Modify.ImageId = Convert.ToInt32(selImg.ImageId);
            
            RebuildServerGrid.Visibility = Visibility.Collapsed;
            RebuildServerConfGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Starts the rebuild flow by storing the selected server in server2Modify and listing
        /// images with "Select" first.
        /// </summary>
        private void btnServerRebuild_Click(object sender, RoutedEventArgs e)
        {
            if (dgServersMain.SelectedItem == null)
            {
                MessageBox.Show("No Server Selected.", "Nothing selected", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            server2Modify = (Server)dgServersMain.SelectedItem;
            lblServNameRebuild.DataContext = server2Modify;
            lstBoxRebuildImages.DataContext = GalleRelImages;
            LoadListBoxFromGallerelImages(lstBoxRebuildImages);
            RebuildServerGrid.Visibility = Visibility.Visible;
        }

        private void btnRebuildConfBack_Click(object sender, RoutedEventArgs e)
        {
            RebuildServerConfGrid.Visibility = Visibility.Collapsed;
            RebuildServerGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sends the rebuild with the ImageId set in the previous step; the manager's boolean
        /// result chooses which message is shown.
        /// </summary>
        private void btnRebuildConfirm_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            if (svrMan.RebuildServer(con, server2Modify))
            {
                string m = "Rebuild Server Sequence Started for: " + server2Modify.Name;
                MessageBox.Show(m, "Rebuilding Server", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                string m = "Unable to Rebuild Server:  " + server2Modify.Name;
                MessageBox.Show(m, "Rebuild Server Failure", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            this.Cursor = Cursors.Arrow;
            RebuildServerConfGrid.Visibility = Visibility.Collapsed;
        }

        private void btnRebuildConfCancel_Click(object sender, RoutedEventArgs e)
        {
            RebuildServerConfGrid.Visibility = Visibility.Collapsed;
        }

        private void btnCancelRename_Click(object sender, RoutedEventArgs e)
        {
            RenameServerGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Renames server2Modify through ChangeServerNameAndAdminPassword. On success it finds the
        /// ServerList entry with the same HostId, copies the admin password across and saves the
        /// whole list.
        /// </summary>
        private void btnConfirmRename_Click(object sender, RoutedEventArgs e)
        {
            string newServerName = txtBoxServerRename.Text;
            if (string.IsNullOrEmpty(newServerName))
            {
                MessageBox.Show("You must enter the new Server Name to continue.", "No Server Name Provided", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            server2Modify.Name = txtBoxServerRename.Text;
            this.Cursor = Cursors.Wait;

            bool results = svrMan.ChangeServerNameAndAdminPassword(con, server2Modify);
            this.Cursor = Cursors.Arrow;
            if (results)
            {
                MessageBox.Show("Server Name Change Initiated.", "Name Changed.", MessageBoxButton.OK, MessageBoxImage.Warning);
                //  We Have to correct the ServerList.. It WILL be out of sync so lets just do it...
                int index = ServerList.FindIndex(m => m.HostId.Equals(server2Modify.HostId));
                ServerList[index].AdminPass = server2Modify.AdminPass;
                svrMan.SaveServerValuesToStorage(ServerList);
            }
            else
            {
                MessageBox.Show("Server Name Modification Failure.", "Name Not Changed.", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            RenameServerGrid.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Stores the selected server in server2Modify and shows its current name before the rename
        /// panel opens.
        /// </summary>
        private void btnServerRename_Click(object sender, RoutedEventArgs e)
        {
            if (dgServersMain.SelectedItem == null)
            {
                MessageBox.Show("No Server Selected.", "Nothing selected", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            server2Modify = (Server)dgServersMain.SelectedItem;
            lblServNameRename.Content = server2Modify.Name;
            RenameServerGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// For a server in VERIFY_RESIZE, cancel reverts the pending resize; for ACTIVE or any
        /// other status it only closes the panel.
        /// </summary>
        private void btnCancelResize_Click(object sender, RoutedEventArgs e)
        {
            switch (server2Modify.Status)
            {
                case "ACTIVE":
                    // Close and return
                    break;
                case "VERIFY_RESIZE":
                    // Here we're in a position to confirm or revert the ReSize
                    svrMan.RevertServerResize(con, server2Modify);
                    string m = " Server ReSize Reverted!";
                    MessageBox.Show(m, "ReSize Server Reverted", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
            }

            ResizeServerGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// For ACTIVE, applies the chosen flavor's name, RAM, disk and id to server2Modify and
        /// starts the resize; for VERIFY_RESIZE, confirms the pending resize. Afterwards, whatever
        /// the status, the panel closes, a server refresh is queued and the grid is rebound.
        /// </summary>
        private void btnConfirmResize_Click(object sender, RoutedEventArgs e)
        {
            string message = "Resize Action";
            
            switch (server2Modify.Status)
            {
                case "ACTIVE":
                    if (cmbBoxFlavorListResize.SelectedIndex == -1)
                    {
                        message = "No Flavor Selected for ReSize!";
                        MessageBox.Show(message, "Response from ReSize Server", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    this.Cursor = Cursors.Wait;
                    string selItem = cmbBoxFlavorListResize.SelectedItem.ToString();
                    // Matched by display text, the same Flavor2Text that btnServerResize_Click put
                    // into the combo.
                    Flavor destFlavor = Flavors.Find(t => t.Flavor2Text.Equals(selItem));
                    server2Modify.FlavorName = destFlavor.Name;
                    server2Modify.FlavorRAM = destFlavor.Ram;
                    server2Modify.FlavorDisk = destFlavor.Disk;
                    server2Modify.FlavorId = Convert.ToInt32(destFlavor.Id);
                    
                    svrMan.ResizeServer(con, server2Modify);
                    message = "Server Resize Sequence Initiated.";
                    MessageBox.Show(message, "Response from Resize Server", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case "VERIFY_RESIZE":
                    svrMan.ConfirmServerResize(con, server2Modify);
                    message = " Server Resize Confirmed.";
                    MessageBox.Show(message, " Resize Server Confirmation", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
            }

            this.Cursor = Cursors.Arrow;
            ResizeServerGrid.Visibility = Visibility.Collapsed;
            InvokePostRefreshListsAsync(CloudServerListTypes.ServersList);
            InvokeDataGridUpdates(sender);
        }
        
        /// <summary>
        /// Prepares the resize panel according to the server's status: a flavor choice for ACTIVE,
        /// verify or revert buttons for VERIFY_RESIZE, and a message for anything else.
        /// </summary>
        private void btnServerResize_Click(object sender, RoutedEventArgs e)
        {
            string m;
            if (dgServersMain.SelectedItem == null)
            {
                m = "No Server Selected to Resize.";
                MessageBox.Show(m, "Response from Resize Server", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            server2Modify = (Server)dgServersMain.SelectedItem;
            lblServNameResize.DataContext = server2Modify;
                        
            int ram = Convert.ToInt32(server2Modify.FlavorRAM);
            
            switch (server2Modify.Status)
            {
                case "ACTIVE":
                    cmbBoxFlavorListResize.Items.Clear();
                    cmbBoxFlavorListResize.Visibility = Visibility.Visible;
                    lblResizeSelect.Visibility = Visibility.Visible;
                    
                    // Only flavors with more RAM than the current one are offered: with current
                    // RAM 2048 and flavors of 1024, 2048 and 4096, only 4096 appears.
                    foreach (Flavor flv in Flavors)
                    {
                        if (Convert.ToInt32(flv.Ram) > ram)
                        {
                            cmbBoxFlavorListResize.Items.Add(flv.Flavor2Text);
                        }
                    }

                    btnConfirmResize.Content = "Confirm";
                    btnCancelResize.Content = "Cancel";
                    ResizeServerGrid.Visibility = Visibility.Visible;
                    break;
                // VERIFY_RESIZE hides the flavor choice and relabels the buttons, so confirm and
                // cancel mean verify and revert.
                case "VERIFY_RESIZE":
                    cmbBoxFlavorListResize.Visibility = Visibility.Collapsed;
                    lblResizeSelect.Visibility = Visibility.Collapsed;

                    btnConfirmResize.Content = "Verify Resize";
                    btnCancelResize.Content = "Revert Resize";
                    ResizeServerGrid.Visibility = Visibility.Visible;
                    break;
                default:
                    m = "Server Must be in ACTIVE or VERIFY_RESIZE Status to initiate Resize Action!";
                    MessageBox.Show(m, "Resize Server", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;

            }
        }

        private void btnCancelPassword_Click(object sender, RoutedEventArgs e)
        {
            PasswordServerGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the new admin password on server2Modify and sends it through the same call as a
        /// rename; on success the ServerList entry with the same HostId gets the password and the
        /// list is saved.
        /// </summary>
        private void btnConfirmPassword_Click(object sender, RoutedEventArgs e)
        {
            string newPassword = txtBoxServerPassword.Text;
            if (string.IsNullOrEmpty(newPassword))
            {
                MessageBox.Show("You must enter the new Admin Password.", "No Server Password Provided", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            server2Modify.AdminPass = newPassword;
            this.Cursor = Cursors.Wait;
            bool results = svrMan.ChangeServerNameAndAdminPassword(con, server2Modify);
            this.Cursor = Cursors.Arrow;
            if (results)
            {
                MessageBox.Show("Password Modified.", "Password Changed.", MessageBoxButton.OK, MessageBoxImage.Warning);
                //  We Have to correct the ServerList.. It WILL be out of sync so lets just do it...
                int index = ServerList.FindIndex(m => m.HostId.Equals(server2Modify.HostId));
                ServerList[index].AdminPass = server2Modify.AdminPass;
                svrMan.SaveServerValuesToStorage(ServerList);
            }
            else
            {
                MessageBox.Show("Password Modification Failure.", "Password Not Changed.", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            PasswordServerGrid.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Shows the stored admin password label, or a note when none is stored; Label_MouseEnter
        /// and Label_MouseLeave reveal it only while the pointer is over the label.
        /// </summary>
        private void btnServerPW_Click(object sender, RoutedEventArgs e)
        {
            if (dgServersMain.SelectedItem == null)
            {
                MessageBox.Show("No Server Selected.", "Nothing selected", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            server2Modify = (Server)dgServersMain.SelectedItem;
            lblServNamePassword.Content = server2Modify.Name;
            lblOldPassword.Content = server2Modify.AdminPass;
            if (string.IsNullOrEmpty(server2Modify.AdminPass))
            {
                lblOldPassword.Content = "No Admin Password Found for this server.";
            }
            PasswordServerGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Copies the grid selection into Servers2Reboot, lists it and swaps to the confirmation
        /// panel.
        /// </summary>
        private void btnNextReboot_Click(object sender, RoutedEventArgs e)
        {
            if (dgServersMain.SelectedItems.Count == 0)
            {
                string m = "Nothing selected for this action.";
                MessageBox.Show(m, "Nothing selected", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Servers2Reboot.Clear();

            foreach (Server s in dgServersMain.SelectedItems)
            {
                Servers2Reboot.Add(s);
            }

            lstBoxServers2Reboot.Items.Clear();
            lstBoxServers2Reboot.DataContext = Servers2Reboot;

            LoadRebootServersListBoxItems();

            RebootServerGrid.Visibility = Visibility.Collapsed;
            RebootServerConfGrid.Visibility = Visibility.Visible;
        }

        private void btnCancelReboot_Click(object sender, RoutedEventArgs e)
        {
            RebootServerGrid.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Adds one line per server: "Server: ", a tab, the name, a tab, " IP: " and the first
        /// public address.
        /// </summary>
        private void LoadRebootServersListBoxItems()
        {
            string tmp;
            foreach (Server s in Servers2Reboot)
            {
                tmp = "Server: \t" + s.Name + "\t IP: " + s.PublicIPAddress[0].ToString();

                lstBoxServers2Reboot.Items.Add(tmp);
            }
        }
        
        /// <summary>
        /// Reboots each chosen server hard or soft according to the radio button, judging each by
        /// con.ReturnStatusCode right after its call. Anything other than 200 OK is reported and
        /// listed as not rebooted, and the loop carries on.
        /// </summary>
        private void RebootServConfirm_Click(object sender, RoutedEventArgs e)
        {
            string rslt = "Server Reboot Successful" + Environment.NewLine;
            string failed = "Server Reboot Failure" + Environment.NewLine;
            bool failure = false;
            if (Servers2Reboot.Count == 0)
            {
                string m = "No Servers Selected to Reboot.";
                MessageBox.Show(m, "Response from Reboot Server", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            this.Cursor = Cursors.Wait;
            foreach (Server s in Servers2Reboot)
            {
                InvokeUpdateStatusAsync(ConnectionStatusString, "Rebooting server: " + s.Name);
                if (rbHardReboot.IsChecked.Value)
                {
                    svrMan.RebootServerHard(con, s);
                }
                else
                {
                    svrMan.RebootServerSoft(con, s);
                }
                if (con.ReturnStatusCode != HttpStatusCode.OK)
                {
                    DisplayConnectionResponse(con);
                    failed = failed + "Not Rebooted: " + s.Name + Environment.NewLine;
                    failure = true;
                    continue;
                }
                rslt = rslt + "Reboot Sequence Initiated: " + s.Name + Environment.NewLine;
            }

            // Failures are appended after the successes to make one summary, e.g. "Reboot Sequence
            // Initiated: web1" followed by "Not Rebooted: web2".
            if (failure)
            {
                rslt = rslt + Environment.NewLine + failed;
            }
            InvokePostRefreshListsAsync(CloudServerListTypes.ServersList);
            InvokeDataGridUpdates(sender);
            this.Cursor = Cursors.Arrow;
            RebootServerConfGrid.Visibility = Visibility.Collapsed;
            MessageBox.Show(rslt, "Response from Reboot Servers", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void RebootServCancel_Click(object sender, RoutedEventArgs e)
        {
            RebootServerConfGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Both reboot entry points preselect a soft reboot before showing the first panel.
        /// </summary>
        private void RebootMain_Click(object sender, RoutedEventArgs e)
        {
            rbSoftReboot.IsChecked = true;
            RebootServerGrid.Visibility = Visibility.Visible;
        }

        
        private void btnServerReboot_Click(object sender, RoutedEventArgs e)
        {
            rbSoftReboot.IsChecked = true;
            RebootServerGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Validates the name, image and flavor, gathers up to five metadata pairs and an optional
        /// shared IP group, then sends the create. On success the returned server is added to
        /// ServerList, the list is saved and the admin password is shown.
        /// </summary>
        private void btnSubmitCreateServer_Click(object sender, RoutedEventArgs e)
        {
            // A name box that still holds its placeholder text counts as no name entered.
            if (txtServerName2Create.Text.Equals("[Enter Desired Name]"))
            {
                string m = "You Must Enter a Server Name";
                MessageBox.Show(m, "Missing Server Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            Server newServer = new Server();
            
            newServer.Name = txtServerName2Create.Text;
            if (lstBoxImageList.SelectedItem.Equals("Select"))
            {
                MessageBox.Show("You Must select an Image", "Missing Image Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // An image name that matches no image gives ImageId 0.
            newServer.ImageId = RetrieveGallerelImageIdFromGallerelImagesList(lstBoxImageList.SelectedItem.ToString());
            if (cmbBoxFlavorList.SelectedItem.Equals("Select"))
            {
                MessageBox.Show("You Must select a Size", "Missing Size Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            
                return;
            }
            
            newServer.FlavorId = RetrieveFlavorIdFromFlavorsList(cmbBoxFlavorList.SelectedItem.ToString());


            #region Set up the meta data
            string key1 = metaDataKeyTxtBox1.Text;
            string key2 = metaDataKeyTxtBox2.Text;
            string key3 = metaDataKeyTxtBox3.Text;
            string key4 = metaDataKeyTxtBox4.Text;
            string key5 = metaDataKeyTxtBox5.Text;
            string value1 = metaDataValueTxtBox1.Text;
            string value2 = metaDataValueTxtBox2.Text;
            string value3 = metaDataValueTxtBox3.Text;
            string value4 = metaDataValueTxtBox4.Text;
            string value5 = metaDataValueTxtBox5.Text;

            newServer.MetaDataList.Clear();
            // We'll organize all of this in a structure that will allow us to
            //      update this list.
            if (!string.IsNullOrEmpty(key1) && !key1.Equals("TextBox"))
            {
                // A pair is kept only when its key is non-empty and not the literal "TextBox";
                // e.g. key "role" with value "web" is added, while an empty key drops its value as
                // well.
                newServer.MetaDataList.Add(new GalleRelMetaData(key1, value1));
            }
            if (!string.IsNullOrEmpty(key2) && !key2.Equals("TextBox"))
            {
                newServer.MetaDataList.Add(new GalleRelMetaData(key2, value2));
            }
            if (!string.IsNullOrEmpty(key3) && !key3.Equals("TextBox"))
            {
                newServer.MetaDataList.Add(new GalleRelMetaData(key3, value3));
            }
            if (!string.IsNullOrEmpty(key4) && !key4.Equals("TextBox"))
            {
                newServer.MetaDataList.Add(new GalleRelMetaData(key4, value4));
            }
            if (!string.IsNullOrEmpty(key5) && !key5.Equals("TextBox"))
            {
                newServer.MetaDataList.Add(new GalleRelMetaData(key5, value5));
            }
#endregion
            // Check the IP Group Selection Box
            if ((cmbSelectIPGroupComboBox.SelectedIndex != -1 && !cmbSelectIPGroupComboBox.SelectedItem.Equals("Select")))
            {
                // The chosen group name is matched back to ipGroups; a name no longer there gives
                // null and the server is created without a group.
                SharedIPGroup sig = ipGroups.Find(m => m.Name.Equals(cmbSelectIPGroupComboBox.SelectedItem.ToString()));
                if (sig != null)
                {
                    newServer.SharedIPGroupId = sig.Id;
                    newServer.SharedIPGroupName = sig.Name;
                    // A group with no known address lets the user go on without it, clearing the
                    // group id and name, or stop the create.
                    if (string.IsNullOrEmpty (sig.SharedIpGroup_IPAddress))
                    {
                        string m = "No IP Address for this IP Group found." + Environment.NewLine + "Continue Create Server without this IP Group?";
                        MessageBoxResult rslt = MessageBox.Show(m, "Continue Create Server?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if( rslt == MessageBoxResult.No)
                        {
                            return;
                        }
                        newServer.SharedIPGroupId = "";
                        newServer.SharedIPGroupName = ""; 
                    }
                    else
                    {
                        // With a known address, the new server takes the group's first member id
                        // and that address as its only public IP.
                        newServer.Id = sig.servers[0];
                        if (newServer.PublicIPAddress == null)
                        {
                            newServer.PublicIPAddress = new List<string>();
                        }
                        newServer.PublicIPAddress.Clear();
                        newServer.PublicIPAddress.Add(sig.SharedIpGroup_IPAddress);
                    }
                }
            }

            this.Cursor = Cursors.Wait;
            //  We need to kick off a create server sequence.. check Status, if active, ServerList.Add()
            DataSet rslt2 = svrMan.CreateServer(con, newServer);
            this.Cursor = Cursors.Arrow;
            string m2 = "Create Server Sequence Initiated";
            // A non-OK status shows the error, closes the panel and leaves ServerList untouched.
            if (con.ReturnStatusCode != HttpStatusCode.OK)
            {
                DisplayConnectionResponse(con);
                m2 = m2 + Environment.NewLine + "Unable to Create Server: " + con.ReturnStatusDescription + Environment.NewLine + "Please Correct the error and try again.";
                MessageBox.Show(m2, "Response from Create Server", MessageBoxButton.OK, MessageBoxImage.Information);
                CreateServerGrid.Visibility = Visibility.Collapsed;
                this.Cursor = Cursors.Arrow;
                return;
            }
            // The first row of the returned "server" table becomes the new server, which carries
            // the admin password shown below.
            newServer = svrMan.LoadServerValues(rslt2.Tables["server"].Rows[0], con, Flavors, GalleRelImages);
            ServerList.Add(newServer);
            svrMan.SaveServerValuesToStorage(ServerList);

            m2 = "Create Server Sequence Initiated" + Environment.NewLine + "Server Admin Password: " + newServer.AdminPass + Environment.NewLine + "Please make a note of it.";
            CreateServerGrid.Visibility = Visibility.Collapsed;
            this.Cursor = Cursors.Arrow;
            InvokePostRefreshListsAsync(CloudServerListTypes.ServersList);
            // Setting the flag makes the following grid load rebind even with rows selected, so
            // the new server appears.
            userRequestedServersRefresh = true;
            InvokeDataGridUpdates(sender);
            MessageBox.Show(m2, "Response from Create Server", MessageBoxButton.OK, MessageBoxImage.Information);
        }


        /// <summary>
        /// Fills the size combo with a selected "Select" entry first, then each flavor's display
        /// text. ItemsSource must be null for Items to be edited directly.
        /// </summary>
        private void LoadFlavorsComboBox(List<Flavor> Flavors)
        {
            cmbBoxFlavorList.Items.Clear();
            cmbBoxFlavorList.ItemsSource = null;
            int i = cmbBoxFlavorList.Items.Add("Select");
            cmbBoxFlavorList.SelectedItem = cmbBoxFlavorList.Items[i];
            foreach (Flavor flv in Flavors)
            {
                cmbBoxFlavorList.Items.Add(flv.Flavor2Text);
            }
        }

        /// <summary>
        /// Same pattern for images: "Select" at index 0 and selected, then each image name; callers
        /// check for "Select" to detect no choice.
        /// </summary>
        private void LoadListBoxFromGallerelImages(ListBox whichList)
        {
            whichList.Items.Clear();
            whichList.Items.Add("Select");
            whichList.SelectedItem = whichList.Items[0];
            foreach (GallerelImage img in GalleRelImages)
            {
                whichList.Items.Add(img.Name);
            }
        }
        private void CancelButton_Click_1(object sender, RoutedEventArgs e)
        {
            CreateServerGrid.Visibility = Visibility.Collapsed;
        }
        private void CreateServer_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            CreateGlow.Opacity = 100;
        }
        private void CreateServer_Button_MouseLeave(object sender, MouseEventArgs e)
        {
            CreateGlow.Opacity = 0;
        }

        /// <summary>
        ///     Posts the create server grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateServer_Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            #region if no connection...
            // Connected() has already shown a warning when it returns false.
            if (!Connected())
                return;
             #endregion

            txtServerName2Create.Text = "[Enter Desired Name]";
            lstBoxImageList.DataContext = GalleRelImages;
            LoadListBoxFromGallerelImages(lstBoxImageList);

            LoadFlavorsComboBox(Flavors);

            LoadIPGroupsComboBox(ipGroups);

            CreateServerGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Lists IP group names after a selected "Select" entry; the create handler maps the chosen
        /// name back to a group in ipGroups.
        /// </summary>
        private void LoadIPGroupsComboBox(List<SharedIPGroup> _ipGroups)
        {
            cmbSelectIPGroupComboBox.DataContext = null;
            cmbSelectIPGroupComboBox.Items.Clear();
            int i = cmbSelectIPGroupComboBox.Items.Add("Select");
            cmbSelectIPGroupComboBox.SelectedItem = cmbSelectIPGroupComboBox.Items[i];
            foreach (SharedIPGroup sig in _ipGroups)
            {
                cmbSelectIPGroupComboBox.Items.Add(sig.Name);
            }
        }
        #region  event handlers
        /// <summary>
        /// Opens the delete panel and fills it from the grid selection through DeleteMain_Click.
        /// </summary>
        private void btnServerDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteServerGrid.Visibility = Visibility.Visible;
            DeleteMain_Click(sender, e);
        }

        private void DeleteServCancel_Click(object sender, RoutedEventArgs e)
        {
            DeleteServerGrid.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Adds one line per server: "Server: ", a tab, the name, a tab, " IP: " and
        /// FirstPublicIPAddress.
        /// </summary>
        private void LoadDeleteListBoxItems()
        {
            string tmp;
            foreach (Server s in Servers2Delete)
            {
                tmp = "Server: \t" + s.Name + "\t IP: " + s.FirstPublicIPAddress;
               
                lstBoxServers2Delete.Items.Add(tmp);
            }
        }

        /// <summary>
        /// Copies the grid selection into Servers2Delete, lists it and shows the panel; with
        /// nothing selected it shows a message and returns.
        /// </summary>
        private void DeleteMain_Click(object sender, RoutedEventArgs e)
        {
            if (dgServersMain.SelectedItems.Count == 0)
            {
                string m = "Nothing to Delete.";
                MessageBox.Show(m, "Nothing to Delete", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Servers2Delete.Clear();
            foreach (Server s in dgServersMain.SelectedItems)
            {
                Servers2Delete.Add(s);
            }

            lstBoxServers2Delete.Items.Clear();
            lstBoxServers2Delete.DataContext = Servers2Delete;

            LoadDeleteListBoxItems();
            
            DeleteServerGrid.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// After a yes, deletes each chosen server, removes each success from ServerList and
        /// collects failures from non-OK status codes into one summary.
        /// </summary>
        private void DeleteServConfirm_Click(object sender, RoutedEventArgs e)
        {
            string rslt = "Server Deletion Successful" + Environment.NewLine;
            string failed = "Server Deletion Failure" + Environment.NewLine;
            bool failure = false;
            if (Servers2Delete.Count == 0)
            {
                string m = "No Servers to Delete.";
                MessageBox.Show(m, "Response from Delete Server", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            string message = "Really delete?";
            MessageBoxResult rsltDelete = MessageBox.Show(message, "Really Delete?", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (rsltDelete)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    return;
            }

            this.Cursor = Cursors.Wait;
            foreach (Server s in Servers2Delete)
            {
                InvokeUpdateStatusAsync(ConnectionStatusString, "Deleting Server: " + s.Name);
                svrMan.DeleteServer(con, s);
                if (con.ReturnStatusCode != HttpStatusCode.OK)
                {
                    DisplayConnectionResponse(con);
                    failed = failed + "Not Deleted: " + s.Name + Environment.NewLine;
                    failure = true;
                    continue;
                }
                rslt = rslt + "Deleted: " + s.Name + Environment.NewLine;
                ServerList.Remove(s);
            }

            if (failure)
            {
                rslt = rslt + Environment.NewLine + failed;
            }
            // A server refresh is queued and the request flag is set, so the next grid load
            // rebinds even while the deleted rows are still selected.
            InvokePostRefreshListsAsync(CloudServerListTypes.ServersList);
            this.Cursor = Cursors.Arrow;
            DeleteServerGrid.Visibility = Visibility.Collapsed;
            MessageBox.Show(rslt, "Response from Delete Servers", MessageBoxButton.OK, MessageBoxImage.Information);
            userRequestedServersRefresh = true;
            InvokeDataGridUpdates(sender);
        }
        #endregion

        #region share and unshare
        /// <summary>
        /// Acts on server2Modify from btnServerIPGrp_Click: it asks the manager for that server's
        /// group and stops if there is none, then unshares after a yes and reports the result from
        /// the status code.
        /// </summary>
        private void UnShareServerToIPGroup_Click(object sender, RoutedEventArgs e)
        {
            SharedIPGroup theGroup = sharedIpManager.GetSharedIPGroupForSpecificServer(con, server2Modify);
            if (theGroup == null)
            {
                MessageBox.Show("No Shared IP Group ", "No IP Group", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBoxResult rslt1 = MessageBox.Show("Unshare this Server?", "Unshare", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (rslt1.Equals(MessageBoxResult.Yes))
            {
                this.Cursor = Cursors.Wait;
                sharedIpManager.UnshareServer(con, server2Modify);    
                this.Cursor = Cursors.Arrow;
            }
            else
            {
                return;
            }

            if (con.ReturnStatusCode == HttpStatusCode.OK)
            {
                MessageBox.Show("Request initiated", "Request Initiated", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                string m = "Request failed." + Environment.NewLine + "Server Returns: " + Environment.NewLine + con.ReturnStatusDescription;
                MessageBox.Show(m, "Request Failed", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            this.Cursor = Cursors.Arrow;
    
            IPGroupServerGrid.Visibility = Visibility.Collapsed;

            InvokeDataGridUpdates(sender);
            InvokePostRefreshListsAsync(CloudServerListTypes.SharedIPGroupList);
        }

        /// <summary>
        /// Shares server2Modify into the chosen group. If the group has no known address, the user
        /// must pick one of the server's public IPs and the server's public list becomes just that
        /// address; otherwise the group's address is used. Yes means share and configure, No means
        /// share without configuring.
        /// </summary>
        private void ShareServerToIPGroup_Click(object sender, RoutedEventArgs e)
        {

            if (ddIPGroup.SelectedItem.ToString().Equals("Select"))
            {
                MessageBox.Show("Please select the IP Group", "No IP Group", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The group is matched by its displayed name; a name no longer in ipGroups gives null
            // and is reported.
            SharedIPGroup sharedGroup = ipGroups.Find(m => m.Name.Equals(ddIPGroup.SelectedItem.ToString()));
            if (sharedGroup == null)
            {
                MessageBox.Show("Unable to Identify the Selected IP Group", "No IP Group", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            server2Modify.SharedIPGroupId = sharedGroup.Id;
            server2Modify.SharedIPGroupName = sharedGroup.Name;

            if (string.IsNullOrEmpty(sharedGroup.SharedIpGroup_IPAddress))
            {                
                if (ddIPAddress.SelectedIndex < 0 || ddIPAddress.SelectedItem.Equals("Select"))
                {
                    MessageBox.Show("Please select the IP Address to share", "No IP Address", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                server2Modify.PublicIPAddress.Clear();
                server2Modify.PublicIPAddress.Add(ddIPAddress.SelectedItem.ToString());

            }
            else
            {
                server2Modify.PublicIPAddress.Clear();
                server2Modify.PublicIPAddress.Add(sharedGroup.SharedIpGroup_IPAddress);
            }

            MessageBoxResult rslt1 = MessageBox.Show("Configure Server?", "Configure", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (rslt1.Equals(MessageBoxResult.Yes))
            {
                //  Ah.. we have to kill the asynch worker
                lock (disAllowAsyncTransactionsLock)
                {
                    this.Cursor = Cursors.Wait;
                    sharedIpManager.ShareAndConfigureServer(con, server2Modify);
                    this.Cursor = Cursors.Arrow;
                }
            }
            else
            {
                lock (disAllowAsyncTransactionsLock)
                {
                    this.Cursor = Cursors.Wait;
                    sharedIpManager.ShareNoConfigureServer(con, server2Modify);
                    this.Cursor = Cursors.Arrow;
                }
            }
            // Success is judged from the status code of the share call just made, whichever
            // variant ran.
            if (con.ReturnStatusCode == HttpStatusCode.OK)
            {
                MessageBox.Show("Request initiated", "Request Initiated", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                string m = "Request failed." + Environment.NewLine + "Server Returns: " + Environment.NewLine + con.ReturnStatusDescription;
                MessageBox.Show(m, "Request Failed", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            
            IPGroupServerGrid.Visibility = Visibility.Collapsed;
            // An IP group refresh is queued and the grid rebound, though the group grid rebinds
            // only if no group row is selected.
            InvokePostRefreshListsAsync(CloudServerListTypes.SharedIPGroupList);
            InvokeDataGridUpdates(sender);

        }

        private void IPGroupServCancel_Click(object sender, RoutedEventArgs e)
        {
            IPGroupServerGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the share panel for the selected server, listing group names and the server's
        /// public addresses, each after a "Select" entry.
        /// </summary>
        private void btnServerIPGrp_Click(object sender, RoutedEventArgs e)
        {
            if (dgServersMain.SelectedIndex < 0)
            {
                MessageBox.Show("Nothing to Share.", "No Server Selected", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            server2Modify = (Server)dgServersMain.SelectedItem;
            lblServerNameIPGroup.Content = server2Modify.Name;
            lblCurrentIPGroup.Content = server2Modify.SharedIPGroupName;
            ddIPGroup.DataContext = ipGroups;
        
            LoadComboBoxListWithIPGroupNames(ddIPGroup);

            ddIPAddress.DataContext = null;
            ddIPAddress.DataContext = server2Modify.PublicIPAddress;

            LoadComboBoxListWithServerIPAddresses(ddIPAddress);
        
            IPGroupServerGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Lists server2Modify's public addresses after a selected "Select" entry, so
        /// btnServerIPGrp_Click must store the server before calling this.
        /// </summary>
        private void LoadComboBoxListWithServerIPAddresses(ComboBox cmbLocal)
        {
            cmbLocal.Items.Clear();
            cmbLocal.Items.Add("Select");
            cmbLocal.SelectedItem = cmbLocal.Items[0];
            foreach (string ip in server2Modify.PublicIPAddress)
            {
                cmbLocal.Items.Add(ip);
            }

        }
        /// <summary>
        /// Lists every group name in ipGroups after a selected "Select" entry.
        /// </summary>
        private void LoadComboBoxListWithIPGroupNames(ComboBox cmbLocal)
        {  
            cmbLocal.Items.Clear();
            cmbLocal.Items.Add("Select");
            cmbLocal.SelectedItem = cmbLocal.Items[0];
            foreach (SharedIPGroup ipGrp in ipGroups)
            {
                cmbLocal.Items.Add(ipGrp.Name);
            }
           
        }
        #endregion

        #region IP Group Creation
        private void CreateIPGroup_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
            CreateGlowIPGroup.Opacity = 100;
        }
        private void CreateIPGroup_Button_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            CreateGlowIPGroup.Opacity = 0;
        }
        private void btnCancelIPGroupCreate_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Arrow;

            CreateIPGroupGrid.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Creates a shared IP group, either empty with server Id 0 after the user confirms, or on
        /// the server whose ServerImageInfo matches the combo text. On success the group is added
        /// to ipGroups with that server's first public address and the grid is reloaded.
        /// </summary>
        private void btnIPGroupCreate_Click(object sender, RoutedEventArgs e)
        {
            Server server2SendIPGroupOn = new Server();
            if (txtIPGroupName.Text.Equals("[Enter IP Group Name]"))
            {
                string m = "You must enter a name for the Shared IP Group.";
                MessageBox.Show(m, "Missing Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (cmbIPGroupServerList.SelectedIndex < 0 || cmbIPGroupServerList.SelectedItem.ToString().Equals("Select"))
            {
                //  No Server Selected.. Confirm that this is what the user wants..
                string m = "No Server Selected." + Environment.NewLine + "Really Create Empty Shared IP Group?";
                MessageBoxResult mb = MessageBox.Show(m, "Really Create Empty Group?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if(mb == MessageBoxResult.No)
                {
                    return;
                }
                server2SendIPGroupOn.Id = 0;
            }
            else
            {
                string findIt = cmbIPGroupServerList.SelectedItem.ToString();
                server2SendIPGroupOn = ServerList.Find(m => m.ServerImageInfo.Equals(findIt));
            }

            server2SendIPGroupOn.SharedIPGroupName = txtIPGroupName.Text;
            InvokeUpdateStatusAsync(ConnectionStatusString, "Creating New IP Group");
            lock (disAllowAsyncTransactionsLock)
            {
                this.Cursor = Cursors.Wait;
                SharedIPGroup rslt = sharedIpManager.CreateSharedIPGroup(con, server2SendIPGroupOn);
                this.Cursor = Cursors.Arrow;
                // The status code and the returned group are checked separately, so both the
                // failure and the success messages can appear for one call.
                if (con.ReturnStatusCode != HttpStatusCode.OK)
                {
                    string m = "Unable to create a new IP Group" + Environment.NewLine + "Please ensure that you have created at least one server for this account prior to creating an IP Group";
                    MessageBox.Show(m, "IP Group Not Created", MessageBoxButton.OK, MessageBoxImage.Information);
                    InvokeUpdateStatusAsync(ConnectionStatusString, "Unable to create IP Group");
                }
                if (rslt != null)
                {
                    string m = "New IP Group Created." + Environment.NewLine + "IP Group Name: " + rslt.Name + Environment.NewLine + "ID: " + rslt.Id;
                    MessageBox.Show(m, "IP Group Created", MessageBoxButton.OK, MessageBoxImage.Information);
                    InvokeUpdateStatusAsync(ConnectionStatusString, "New IP Group Created.");
                    rslt.SharedIpGroup_IPAddress = server2SendIPGroupOn.FirstPublicIPAddress;
                    ipGroups.Add(rslt);
                }
            }
            // Runs directly on the UI thread; the new group shows only if no IP group row is
            // selected, since no request flag is set here.
            LoadIPGroupsList();
            InvokeDataGridUpdates(sender);
            CreateIPGroupGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Gate for opening the create panels: false, with a warning, when there is no connection,
        /// its state is not Connected, or a grid rebind is in progress. ConnectionEstablished also
        /// counts as not connected until RefreshInternalInformation has switched it.
        /// </summary>
        private bool Connected()
        {
            if (con == null || con.CurrentConnectionState != Connection.ConnectionState.Connected ||
                refreshInProgress)
            {
                string m = "Unable to perform requested action at this time." + Environment.NewLine + "Please try again later.";
                MessageBox.Show(m, "Unable to Perform Requested Action", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Lists each server's ServerImageInfo after a selected "Select" entry;
        /// btnIPGroupCreate_Click finds the server again by that text.
        /// </summary>
        private void LoadIPGroupServerListComboBoxListWithServerNames(ComboBox cmbLocal)
        {
            
            cmbLocal.DataContext = null;
            cmbLocal.Items.Clear();
            cmbLocal.Items.Add("Select");
            
            cmbLocal.SelectedItem = cmbLocal.Items[0];

            foreach (Server s in ServerList)
            {
                cmbLocal.Items.Add(s.ServerImageInfo);
            }
        }

        /// <summary>
        ///     Posts the IPGroupCreate Grid...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateIPGroup_Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            #region if no connection...
            if (!Connected())
                return;
            #endregion

            this.Cursor = Cursors.Wait;
            // Placeholder that btnIPGroupCreate_Click treats as no name entered.
            txtIPGroupName.Text = "[Enter IP Group Name]";
            
            LoadIPGroupServerListComboBoxListWithServerNames(cmbIPGroupServerList);
            
            this.Cursor = Cursors.Arrow;
            
            CreateIPGroupGrid.Visibility = Visibility.Visible;
        }
        private void btnCloseIPGroupListServers_Click(object sender, RoutedEventArgs e)
        {
            IPGroupListServersGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Lists the selected group's members by name, falling back to the id when a member is not
        /// in ServerList; e.g. members 10 and 11 with only 10 known give "web1" and "11". With
        /// members present but an empty ServerList, the label is left blank.
        /// </summary>
        private void btnIPGroupServerList_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder("Servers Sharing this IP Group:" + Environment.NewLine);
            
            SharedIPGroup sig = (SharedIPGroup)dgIPGroups.SelectedItem;
            if (sig == null)
            {
                MessageBox.Show("No IP Group Selected.", "Nothing selected", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            lblIPGroupNameServList.Content = "IP Group: " + sig.Name;
            
            string sl_results = "";
            if (sig.servers.Count == 0)
            {
                sl_results = "Servers: " + Environment.NewLine + "No Servers Found For this Shared IP Group";
            }
            else if (ServerList != null && ServerList.Count > 0)
            {
                foreach (int svrId in sig.servers)
                {
                    // ?. gives null for an unknown id and ?? replaces it with the id as text.
                    sb.Append((ServerList.Find(m => m.Id == svrId)?.Name ?? svrId.ToString()) + Environment.NewLine);
                }
                sl_results = sb.ToString();
            }
            lblIPGroupListServers.Content = sl_results;

            IPGroupListServersGrid.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Deletes each group in ipGroups2Delete by passing a Server that carries only the group
        /// id; a No answer closes the panel without deleting.
        /// </summary>
        private void DeleteIPGroupConfirm_Click(object sender, RoutedEventArgs e)
        {
            string message = "Really delete?";
            MessageBoxResult rsltMb = MessageBox.Show(message, "Really Delete?", MessageBoxButton.YesNo, MessageBoxImage.Question);
            
            switch (rsltMb)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    DeleteIPGroupGrid.Visibility = Visibility.Collapsed;
                    return;
            }

            this.Cursor = Cursors.Wait;
            bool result = true;
            foreach (SharedIPGroup sg in ipGroups2Delete)
            {
                Server svr = new Server();
                svr.SharedIPGroupId = sg.Id;
                this.Cursor = Cursors.Wait;
                lock (disAllowAsyncTransactionsLock)
                {
                    // The call comes before && result, so every group is still tried after a
                    // failure; the final result is true only if every delete returned true.
                    result = sharedIpManager.DeleteSharedIPGroup(con, svr) && result;
                }
            }
            InvokePostRefreshListsAsync(CloudServerListTypes.SharedIPGroupList);
            InvokeDataGridUpdates(sender);
            DeleteIPGroupGrid.Visibility = Visibility.Collapsed;
            this.Cursor = Cursors.Arrow;
            if (result)
            {
                MessageBox.Show("Selected IP Groups Deleted", "Delete Status", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Unable to Delete IP Groups", "Delete Status", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void DeleteIPGroupCancel_Click(object sender, RoutedEventArgs e)
        {
            DeleteIPGroupGrid.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Copies the selected groups into ipGroups2Delete, lists them as "IP Group: " plus a tab
        /// and the name, and shows the panel.
        /// </summary>
        private void DeleteIPGroupMain_Click(object sender, RoutedEventArgs e)
        {
            if (dgIPGroups.SelectedItems.Count == 0)
            {
                string m = "Nothing selected for this action.";
                MessageBox.Show(m, "Nothing selected", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            ipGroups2Delete.Clear();
            foreach (SharedIPGroup s in dgIPGroups.SelectedItems)
            {
                ipGroups2Delete.Add(s);
            }

            lstboxDeleteIPGroup.Items.Clear();
            lstboxDeleteIPGroup.DataContext = ipGroups2Delete;

            string tmp;
            foreach (SharedIPGroup s in ipGroups2Delete)
            {
                tmp = "IP Group: \t" + s.Name;
                lstboxDeleteIPGroup.Items.Add(tmp);
            }

            DeleteIPGroupGrid.Visibility = Visibility.Visible;
        }

        private void btnErrorDtlClose_Click(object sender, RoutedEventArgs e)
        {
            errorDetailsGrid.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region image stuff
        /// <summary>
        /// Adds one line per image: "Image: ", a tab and the image's GalleRelImage2Text.
        /// </summary>
        private void LoadDeleteImagesListBoxItems()
        {
            string tmp;
            foreach (GallerelImage img in GalleRelImages2Delete)
            {
                tmp = "Image: \t" + img.GalleRelImage2Text;

                lstboxDeleteImage.Items.Add(tmp);
            }
        }
        /// <summary>
        /// After a yes, deletes each chosen image by passing a Server carrying only its ImageId
        /// converted to a number; a non-OK status marks that image as not deleted and the loop
        /// continues.
        /// </summary>
        private void DeleteImageConfirm_Click(object sender, RoutedEventArgs e)
        {
            string rslt = "Image Deletion Successful" + Environment.NewLine;
            string failed = "Image Deletion Failure" + Environment.NewLine;
            bool failure = false;
            if (GalleRelImages2Delete.Count == 0)
            {
                string m = "No Images to Delete.";
                MessageBox.Show(m, "Response from Delete Image", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            string message = "Really delete?";
            MessageBoxResult rsltDelete = MessageBox.Show(message, "Really Delete?", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (rsltDelete)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    return;
            }

            this.Cursor = Cursors.Wait;
            foreach (GallerelImage img in GalleRelImages2Delete)
            {
                InvokeUpdateStatusAsync(ConnectionStatusString, "Deleting: " + img.Name);
                Server destSvr = new Server();
                destSvr.ImageId = Convert.ToInt32(img.ImageId);
                imgMan.DeleteImage(con, destSvr);
                if (con.ReturnStatusCode != HttpStatusCode.OK)
                {
                    DisplayConnectionResponse(con);
                    failed = failed + "Not Deleted: " + img.Name + Environment.NewLine;
                    failure = true;
                    continue;
                }
                rslt = rslt + "Deleted: " + img.Name + Environment.NewLine;
            }

            InvokePostRefreshListsAsync(CloudServerListTypes.GallerelImagesList);
            // The request flag makes the next grid load rebind even with the deleted rows still
            // selected.
            userRequestedImagesRefresh = true;
            InvokeDataGridUpdates(sender);
            DeleteImageGrid.Visibility = Visibility.Collapsed;
            this.Cursor = Cursors.Arrow;
            if (failure)
            {
                rslt = rslt + Environment.NewLine + failed;
            }
            MessageBox.Show(rslt, "Response from Delete Image", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void DeleteImageCancel_Click(object sender, RoutedEventArgs e)
        {
            DeleteImageGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Refuses when nothing is selected or the selected index is the grid's last row. Selected
        /// rows are gathered first, then any image flagged RowSelected is added unless one with the
        /// same ImageId is already there; e.g. grid selection A plus flagged A and B gives A and B.
        /// </summary>
        private void DeleteImageMain_Click(object sender, RoutedEventArgs e)
        {
            if (dgImages.SelectedItems.Count == 0 || dgImages.SelectedIndex == dgImages.Items.Count - 1)
            {
                string m = "Nothing selected for this action.";
                MessageBox.Show(m, "Nothing selected", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            GalleRelImages2Delete.Clear();

            foreach (GallerelImage img in dgImages.SelectedItems)
            {
                GalleRelImages2Delete.Add(img);
            }

            foreach (GallerelImage curImage in GalleRelImages)
            {
                if (curImage.RowSelected)
                {
                    // add only if its not already there...
                    GallerelImage foundImage = GalleRelImages2Delete.Find(m => m.ImageId.Equals(curImage.ImageId));
                    if (foundImage == null)
                    {
                        GalleRelImages2Delete.Add(curImage);
                    }
                }
            }
            
            lstboxDeleteImage.Items.Clear();
            lstboxDeleteImage.DataContext = GalleRelImages2Delete;

            LoadDeleteImagesListBoxItems();

            DeleteImageGrid.Visibility = Visibility.Visible;
        }

        private void btnCancelImageCreate_Click(object sender, RoutedEventArgs e)
        {
            CreateImageGrid.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Rebuilds "Name: ... Image: ... Status: ..." for each server and compares after
        /// upper-casing and removing all spaces. E.g. "Name: web1   Image: Ubuntu   Status: ACTIVE"
        /// becomes "NAME:WEB1IMAGE:UBUNTUSTATUS:ACTIVE", so the combo text must equal it apart from
        /// spaces and case. Returns null when nothing matches.
        /// </summary>
        private Server RetrieveServerFromImageServerList(string item2Match)
        {
            string tmp;
            foreach(Server svr in ServerList)
            {
                tmp = "Name: " + svr.Name + "   Image: " + svr.ImageName + "   Status: " + svr.Status;
                tmp = tmp.ToUpper().Trim().Replace(" ","");
                item2Match = item2Match.ToUpper().Trim().Replace(" ", "");
                if (tmp.Equals(item2Match))
                {
                    return svr;
                }
            }
            return null;
        }
        /// <summary>
        /// Creates an image from the chosen server under the entered name. The finally block always
        /// closes the panel, queues an image refresh and rebinds, including after the early return
        /// on a non-OK status.
        /// </summary>
        private void btnImageCreate_Click(object sender, RoutedEventArgs e)
        {
            if (txtImageName.Text.Equals(CreateImageText))
            {
                string m = "You must enter an Image name.";
                MessageBox.Show(m, "Missing Image Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (cmbImageServerList.SelectedItem.Equals("Select"))
            {
                MessageBox.Show("You Must select a Server to copy.", "Missing Server Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            Server srvrNewImageSource = RetrieveServerFromImageServerList(cmbImageServerList.SelectedItem.ToString());
            srvrNewImageSource.ImageName = txtImageName.Text;
            try
            { 
                this.Cursor = Cursors.Wait;
                imgMan.CreateNewImage(con, srvrNewImageSource);
                if (con.ReturnStatusCode != HttpStatusCode.OK)
                {
                    DisplayConnectionResponse(con);
                    CreateImageGrid.Visibility = Visibility.Collapsed;
                    return;
                }
                string m = "Create Image Sequence Initiated.";
                MessageBox.Show(m, "Response from Create Image", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception exc)
            {
                string m = "Unable to Create Image." + Environment.NewLine + " Message: " + exc.Message;
                MessageBox.Show(m, "Response from Create Image", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
                CreateImageGrid.Visibility = Visibility.Collapsed;
                userRequestedImagesRefresh = true;
                InvokePostRefreshListsAsync(CloudServerListTypes.GallerelImagesList);
                InvokeDataGridUpdates(sender);
            }
        }

        private void CreateImage_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
            CreateGlowImage.Opacity = 100;
        }

        private void CreateImage_Button_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            CreateGlowImage.Opacity = 0;
        }

        /// <summary>
        /// Fills the combo with each server's ServerImageInfo after a selected "Select" entry;
        /// RetrieveServerFromImageServerList has to rebuild that text to find the server again.
        /// </summary>
        private void LoadCreateImageComboBoxListWithServerNames(ComboBox cmbLocal)
        {

            cmbLocal.DataContext = null;
            cmbLocal.Items.Clear();
            cmbLocal.Items.Add("Select");
            cmbLocal.SelectedItem = cmbLocal.Items[0];

            foreach (Server s in ServerList)
            {
                cmbLocal.Items.Add(s.ServerImageInfo);
            }
        }
        /// <summary>
        ///     Posts the Image Create Grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateImage_Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            #region if no connection bail..
            if (!Connected())
                return;
            #endregion

            txtImageName.Text = CreateImageText;
            LoadCreateImageComboBoxListWithServerNames(cmbImageServerList);

            CreateImageGrid.Visibility = Visibility.Visible;
        }
        #endregion

        #region Login Screen
        private void btnLoginAddAccount_Click(object sender, RoutedEventArgs e)
        {
            CreateAccountGrid.Visibility = Visibility.Visible;
            LoginGrid.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Takes the user name from the drop-down and the key from lblApiKey.Content, queues the
        /// connection attempt and shows a notice. The attempt runs on a pool thread while the box
        /// is open, and its status updates still appear because MessageBox.Show pumps messages.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (ddLoginUserName.SelectedIndex < 0)
            {
                string m = "No user selected. " + Environment.NewLine + "Unable to Login.  " + Environment.NewLine + "Please select select a username.";
                MessageBox.Show(m, "No Username Selected", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            

            currentUserName = ddLoginUserName.SelectedItem.ToString();
            currentApiKey = lblApiKey.Content.ToString();
            InvokeUpdateStatusAsync(ConnectionStatusString, AttemptingToConnectString);
            PostCloudConnectionAttempt();
            string m1 = "Attempting Cloud Connection for: " + currentUserName + Environment.NewLine;
            MessageBox.Show(m1, "Attempting Connection", MessageBoxButton.OK, MessageBoxImage.Information);
            LoginGrid.Visibility = Visibility.Collapsed;
            this.Cursor = Cursors.Arrow;
        }

        #endregion

        #region Option Configuration User Account Management

        /// <summary>
        /// Hides the options panel and shows again the grid that was hidden when options opened.
        /// </summary>
        private void btnCloseOptions_Click(object sender, RoutedEventArgs e)
        {
            OptionsGrid.Visibility = Visibility.Collapsed;
            RestoreSavedGridAndMakeVisible();
        }

        private void btnOptionsAddAccount_Click(object sender, RoutedEventArgs e)
        {
            CreateAccountGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Fills a list box with a heading and then one text line per limit: false loads the
        /// absolute limits, true the rate limits.
        /// </summary>
        private void LoadListBoxFromGallerelLimits(ListBox whichList, bool loadRateLimits)
        {
            whichList.Items.Clear();
            if (!loadRateLimits )
            {
                whichList.Items.Add("Absolute Rate Limit Settings:" + Environment.NewLine);
                foreach (CloudServerAbsoluteLimit csal in AbsoluteLimits)
                {

                    whichList.Items.Add(csal.AbsoluteLimit2Text);
                }
            }
            else if(loadRateLimits)
            {
                whichList.Items.Add("Operational Rate Limit Settings:" + Environment.NewLine);
                foreach (CloudServerRateLimit rl in RateLimits)
                {

                    whichList.Items.Add(rl.RateLimit2Text);
                }
            }
        }
        
        private void Options_Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            #region clean up the API Limit List Boxes
            // Both boxes start with a not-available line, which is replaced only when connected
            // and the matching list is non-null.
            lstBoxRateLimitsList.Items.Clear();
            lstBoxRateLimitsList.Items.Add("Cloud Rate Limits Information not available.");
            lstBoxAbsoluteLimitsList.Items.Clear();
            lstBoxAbsoluteLimitsList.Items.Add("Cloud Absolute Limits Information not available.");
            #endregion

            if (con != null && con.CurrentConnectionState == Connection.ConnectionState.Connected)
            {
                // The refresh is queued on a pool thread, so the panel shows the limits and
                // versions held from an earlier fetch.
                InvokePostRefreshListsAsync(CloudServerListTypes.APILimitsList);

                this.Cursor = Cursors.Wait;
                // Save the current grid
                SaveCurrentGridAndCollapse();

                // Populate Views
                //  API Version
                if (Versions == null || Versions.Count == 0)
                {
                    lblOptionsAPIVersion.Content = "API Version Information not available.";
                }
                else
                {
                    lblOptionsAPIVersion.DataContext = null;
                    lblOptionsAPIVersion.DataContext = Versions;
                }

                
                //  Limits
                if (RateLimits != null)
                {
                    lstBoxRateLimitsList.DataContext = RateLimits;
                    LoadListBoxFromGallerelLimits(lstBoxRateLimitsList, true);
                }
            
                if (AbsoluteLimits != null)
                {
                    lstBoxAbsoluteLimitsList.DataContext = AbsoluteLimits;
                    LoadListBoxFromGallerelLimits(lstBoxAbsoluteLimitsList, false);
                }
            }

            // The accounts grid is filled even without a connection, so accounts can be managed
            // before logging in.
            ResetDgAccounts();
            this.Cursor = Cursors.Arrow;
            OptionsGrid.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// Swaps the options panel for the login panel; the saved grid is not restored on this
        /// path.
        /// </summary>
        private void btnSwitchAccount_Click(object sender, RoutedEventArgs e)
        {

            OptionsGrid.Visibility = Visibility.Collapsed;
            LoginGrid.Visibility = Visibility.Visible;
        }

        private void btnCancelAccountAdd_Click(object sender, RoutedEventArgs e)
        {
            CreateAccountGrid.Visibility = Visibility.Collapsed;
            LoginGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rejects a placeholder name or key and any name already stored in another case (e.g.
        /// "Admin" after "admin"), then saves the new account and rebuilds the accounts grid and
        /// the login list.
        /// </summary>
        private void btnAccountAdd_Click(object sender, RoutedEventArgs e)
        {
            if (txtIUserName.Text.Equals("[Enter User Name]"))
            {
                string m = "No User Name Entered." + Environment.NewLine + "Please enter a user name to be added.";
                MessageBox.Show(m, "No User Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                
                return;
            }

            if (txtAPIKey.Text.Equals("[Enter API Key]"))
            {
                string m = "No API Key." + Environment.NewLine + "Please enter the API Key for this account.";
                MessageBox.Show(m, "No API Key", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            string loginUserName = txtIUserName.Text;
            string apiKey = txtAPIKey.Text;

            if (UserAccounts == null)
            {
                UserAccounts = new List<UserAccount>();
            }

            //  Check for null and duplicate account requests...

            UserAccount ua = UserAccounts.Find(m => m.UserName.ToUpper().Equals(loginUserName.ToUpper()));
            
            if (ua != null)
            {
                string m = "Duplicate UserName Not Allowed." + Environment.NewLine + "Please enter a unique user name to be added or delete the previous account.";
                MessageBox.Show(m, "Duplicate User Name", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
            UserAccounts.Add(new UserAccount(true, "VSAddInTestAccount", loginUserName, apiKey));
            userManager.SaveUserAccountsToStorage(UserAccounts);
            string m1 = "Adding User Account:  " + loginUserName;
            MessageBox.Show(m1, "Account Added", MessageBoxButton.OK, MessageBoxImage.Warning);
            CreateAccountGrid.Visibility = Visibility.Collapsed;
            ResetDgAccounts();
            ResetAddUserAccountFields();
            SetLoginScreenInitialValues();
            LoginGrid.Visibility = Visibility.Visible;
            
        }

        private void ResetAddUserAccountFields()
        {
            txtIUserName.Text = "[Enter User Name]";
            txtAPIKey.Text = "[Enter API Key]";
        }
        /// <summary>
        /// Clears the grid first, so with no accounts it stays empty; otherwise it binds
        /// UserAccounts and sorts the view by Name.
        /// </summary>
        private void ResetDgAccounts()
        {
            dgAccounts.DataContext = null;
            dgAccounts.ItemsSource = null;
            dgAccounts.Items.Refresh();
            
            if (UserAccounts == null || UserAccounts.Count == 0)
            {
                return;
            }

            dgAccounts.DataContext = UserAccounts;
            dgAccounts.ItemsSource = UserAccounts;
            dgAccounts.Items.Refresh();
            var dataview = CollectionViewSource.GetDefaultView(dgAccounts.ItemsSource);
            dataview.SortDescriptions.Clear();
            dataview.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
            dataview.Refresh();
        }

        /// <summary>
        /// Deletes the selected account after a yes, matching by exact user name, saves the
        /// remaining accounts and refreshes the grid and the login list.
        /// </summary>
        private void btnDeleteAccountTop_Click(object sender, RoutedEventArgs e)
        {
            int dgRow = dgAccounts.SelectedIndex;
            
            if (dgRow == -1)
            {
                MessageBox.Show("Nothing to delete.", "No Account Selected", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            UserAccount ua = dgAccounts.SelectedItem as UserAccount;
            string uName = ua.UserName;
            string message = "Really delete account: " + uName + "?";
            MessageBoxResult mbRslt = MessageBox.Show(message, "Really Delete?", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (mbRslt)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    return;
            }
            int index = UserAccounts.FindIndex(m => m.UserName.Equals(uName));
            if(index < 0)
            {
                string m2 = "Nothing to Delete.";
                MessageBox.Show(m2, "Nothing to Delete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                UserAccounts.RemoveAt(index);
                userManager.SaveUserAccountsToStorage(UserAccounts);
                string m = "Deleting User Account:  " + uName;
                MessageBox.Show(m, "Account Deleted", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            ResetDgAccounts();
            SetLoginScreenInitialValues();
        }

        /// <summary>
        /// Clearing the items raises this with no selection, hence the null check.
        /// </summary>
        private void ddLoginUserName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ddLoginUserName.SelectedItem == null)
            {
                return;
            }
            lblApiKey.Content = GetApiKeyFromUserAccount(ddLoginUserName.SelectedItem.ToString());
        }

        /// <summary>
        /// Fills the API key instructions text and shows its panel; the close button hides it
        /// again.
        /// </summary>
        private void instructionsLink_Click(object sender, RoutedEventArgs e)
        {
            lblAPIKeyInstructions.Text = "To retrieve your current API key:" + Environment.NewLine + Environment.NewLine +
                                         "Log into https://manage.hosting.example" + Environment.NewLine + Environment.NewLine +
                                         "Click on:       Your Account -> API Access" + Environment.NewLine + Environment.NewLine +
                                         "From there, you can enable API access" + Environment.NewLine + Environment.NewLine +
                                         "Click the Show Key button to view your API key." + Environment.NewLine + Environment.NewLine +
                                         "Additional Support is available at:   " + Environment.NewLine + Environment.NewLine +
                                         "                 GaldeRel Fanatical Support" + Environment.NewLine +
                                         "                 United States:  1-800-555-0100" + Environment.NewLine +
                                         "                 Overseas:  0800-555-0199" + Environment.NewLine;
                                         
            
            
            apiKeyInstructions.Visibility = Visibility.Visible;
        }

        private void btnCloseApiInstructions_Click(object sender, RoutedEventArgs e)
        {
            apiKeyInstructions.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows one key and value pair of text boxes at a time: selection n (1 to 5) reveals pair
        /// n, while selection 0 or none resets to 0 and shows pair 1. Hidden boxes keep their text,
        /// and the create handler reads all five.
        /// </summary>
        private void cmbMetaDataItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!componentInitDone)
                return;

            List<TextBox> keyBoxes = new List<TextBox>();
            List<TextBox> valueBoxes = new List<TextBox>();

            keyBoxes.Add(metaDataKeyTxtBox1);
            keyBoxes.Add(metaDataKeyTxtBox2);
            keyBoxes.Add(metaDataKeyTxtBox3);
            keyBoxes.Add(metaDataKeyTxtBox4);
            keyBoxes.Add(metaDataKeyTxtBox5);

            valueBoxes.Add(metaDataValueTxtBox1);
            valueBoxes.Add(metaDataValueTxtBox2);
            valueBoxes.Add(metaDataValueTxtBox3);
            valueBoxes.Add(metaDataValueTxtBox4);
            valueBoxes.Add(metaDataValueTxtBox5);

            foreach (TextBox tb in keyBoxes)
            {
                tb.Visibility = System.Windows.Visibility.Collapsed;
            }
            foreach (TextBox tb in valueBoxes)
            {
                tb.Visibility = System.Windows.Visibility.Collapsed;
            }

            int selectionItem = cmbMetaDataItem.SelectedIndex;
            if (selectionItem > 0)
            {
                keyBoxes[selectionItem - 1].Visibility = System.Windows.Visibility.Visible;
                valueBoxes[selectionItem - 1].Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Setting SelectedIndex here can raise this handler again, which takes the same
                // branch and then finds the index unchanged.
                cmbMetaDataItem.SelectedIndex = 0;
                keyBoxes[0].Visibility = System.Windows.Visibility.Visible;
                valueBoxes[0].Visibility = System.Windows.Visibility.Visible;

            }

        }

        /// <summary>
        /// Shows the old password only while the pointer is over the label and shows the warning
        /// text the rest of the time.
        /// </summary>
        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            this.lblDisplayPwd.Content = "Current Password";
            lblPwdWarning.Visibility = Visibility.Collapsed;
            lblOldPassword.Visibility = Visibility.Visible;
        }
        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            this.lblDisplayPwd.Content = "View Here";
            lblOldPassword.Visibility = Visibility.Collapsed;
            lblPwdWarning.Visibility = Visibility.Visible;
        }

        #endregion
        #endregion

    }
    #endregion
}
