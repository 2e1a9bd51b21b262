/*
 * Keeps an in-memory cache of versioned lists keyed by ListId, asks the comms service for lists it
 * lacks, and retries on a timer until they arrive. It writes the cache to a text file and reads it
 * back at startup, and it turns POI and POI-category lists into waypoints for the check-waypoint
 * model. Run wires up the data-handler events, the timer callback and login changes, loads the
 * saved file and starts a background POI refresh. Each received list goes through ListReceived,
 * which stores it, completes pending requests and their callbacks, requests dependent lists
 * through CheckList, prunes older versions and schedules a save. Shared dictionaries are guarded
 * by separate lock objects. The model also shows POI arrival alerts on a message screen and sends
 * the acknowledgement on to a follow-up screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using log4net;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.API.Events;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.Core.IO;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Gui.Controls;
using MelbeMex.Transport.CE.Gui.Poi;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
 

namespace MelbeMex.Transport.CE.Gui
{
    /// <summary>
    /// Model behind IListModel on top of BaseModel. Initialise must run before Run, because
    /// LoadListsFromFile and every save depend on the file name that Initialise reads from
    /// configuration.
    /// </summary>
    public class ListModel : BaseModel,IListModel
    {
        public delegate void UpdateCategoryPoiAddresses();
        /// <summary>
        /// Raised at the end of each RefreshPoiWayPoints pass, after the POI waypoints have been
        /// rebuilt and while that pass still holds _savingCheckWaypoints.
        /// </summary>
        public event UpdateCategoryPoiAddresses SetPoiCategoryAddresses;

        private readonly ILog _log = LogManager.GetLogger(typeof(ListModel));
        /// <summary>
        /// Guards the decision made from _currentlySavingList and _newListToSaveRequest, both in
        /// SaveListsToFile and in the saver's finally block, so a save request cannot slip between
        /// the check and the reset.
        /// </summary>
        private readonly object _syncLockSaveList = new object();
        /// <summary>
        /// Serialises access to the saved file. Loading and each write pass hold it, so the file is
        /// never read while it is being rewritten.
        /// </summary>
        private readonly object _syncLockSaveListThread = new object();
        /// <summary>
        /// Guards _requestedLists. GetList, ListReceived, ReDownloadAllLists and ClearTimer all
        /// take it before touching pending requests.
        /// </summary>
        private readonly object _requestedListsSyncObject = new object();
        /// <summary>
        /// Guards _latestVersionOfList, which ListReceived writes and GetListNoDownload reads.
        /// </summary>
        private readonly object _latestVersionSyncObject = new object();
        /// <summary>
        /// Makes each RefreshPoiWayPoints pass run alone, so that one background thread's
        /// remove-all step cannot land in the middle of another thread's adds.
        /// </summary>
        private readonly object _savingCheckWaypoints = new object();
        /// <summary>
        /// Cache keyed by id and version, so several versions of one id can sit here until
        /// RemoveUnusedLists drops the older ones. Locking this dictionary also guards _poiLists
        /// and _categoryLists.
        /// </summary>
        private readonly Dictionary<ListId, IList> _lists = new Dictionary<ListId, IList>();
        /// <summary>
        /// Pending downloads. A key with Version -1 stands for "latest version"; ListReceived
        /// matches an arriving list against its exact id first and then against the (id, -1) key.
        /// </summary>
        private readonly Dictionary<ListId, RequestList> _requestedLists = new Dictionary<ListId, RequestList>();
        /// <summary>
        /// Maps a list id number to the version that answered a -1 request, so that later -1
        /// lookups in GetListNoDownload go straight to that cached entry.
        /// </summary>
        private readonly Dictionary<int, int> _latestVersionOfList = new Dictionary<int, int>();
        /// <summary>
        /// POI lists in use. They are saved to the file, resolved by GetPoiLists, and protected
        /// from pruning by ListModel_CheckListBeingUsed.
        /// </summary>
        private readonly List<ListId> _poiLists = new List<ListId>();
        /// <summary>
        /// Category lists in use, with the same role for GetPoiCategories and for pruning.
        /// </summary>
        private readonly List<ListId> _categoryLists = new List<ListId>();
        private bool _currentlySavingList;
        private bool _newListToSaveRequest;
        /// <summary>
        /// Per-request timer cookie. For example, id 12 version 3 gives "REQUEST_LIST:id12v3".
        /// Timer_ResponseTimedOut recognises these cookies by their prefix.
        /// </summary>
        private const string REQUEST_LISTS = "REQUEST_LIST:id{0}v{1}";
        /// <summary>
        /// Cookie for the one-off delayed re-request of every pending list, armed after login.
        /// </summary>
        private const string REQUEST_ALL_LISTS = "REQUEST_ALL_LISTS";
        private string _listFileName;
        private LoginService _loginService;
        private InterfaceCommsService _service;

        private ICheckWaypointModel _checkWaypointModel;
        /// <summary>
        /// Timer cookie that auto-dismisses the POI arrived alert.
        /// </summary>
        readonly string POIARRIVED_ALERT = "PoiArrivedAlert";
        private POIMessageScreen _messageScreen;
        /// <summary>
        /// The single POI alert being shown or waiting to start. PoiWaypointAlert replaces it, and
        /// finishing it sets it back to null.
        /// </summary>
        private PoiWayPointAlert _currentPoiArrivedAlert;

        //Constructor
        public ListModel()
        {

        }

        public override void Initialise(string name, IConfigSection configSection)
        {
            base.Initialise(name, configSection);
            // Falls back to "list.dat" when the config section has no SavedFileName entry.
            _listFileName = configSection["SavedFileName", "list.dat"];
        }

        /// <summary>
        /// Returns a list item, if not downloaded list is requested from mcc
        /// </summary>
        /// <param name="listId">id of the requested list</param>
        /// <param name="method">delegate to be called once the list is downloaded</param>
        /// <returns>the requested list</returns>        
        public IList GetList(ListId listId, ListDownloaded method)
        {
            // Login state is respected here: if no user is logged in, the request is only
            // recorded, and ReDownloadAllLists sends it after login.
            return GetList(listId, method, false);
        }

        public IList GetPreTripList(ListId listId, ListDownloaded method)
        {
            // Pre-trip lists skip the login check, so they are requested straight away even before
            // anyone logs in.
            return GetList(listId, method, true);
        }

        /// <summary>
        /// Reads the cache only and never starts a request. It returns null when nothing matches.
        /// </summary>
        public IList GetListNoDownload(ListId listId)
        {
            bool needToDownload;
            return GetListNoDownload(listId, out needToDownload);
        }

        /// <summary>
        /// Lookup order is: the exact key; for Version -1, the version recorded by an earlier
        /// latest reply; otherwise the highest cached version of that id. The last case also sets
        /// downloadRequired, so the caller re-requests while still getting the cached copy.
        /// Example: with (7,2) and (7,5) cached and no record, asking for (7,-1) returns (7,5) with
        /// downloadRequired true.
        /// </summary>
        private IList GetListNoDownload(ListId listId, out bool downloadRequired)
        {
            downloadRequired = false;

            // Lists arrive on the window's thread while the save and refresh threads read them.
            lock (_lists)
            {
                if (_lists.ContainsKey(listId))
                {
                    return _lists[listId];
                }

                // A missing specific version skips this block and returns null. Only a -1 request
                // falls back to other versions.
                if (listId.Version == -1)
                {
                    lock (_latestVersionSyncObject)
                    {
                        if (_latestVersionOfList.ContainsKey(listId.Id))
                        {
                            var key = new ListId(listId.Id, _latestVersionOfList[listId.Id]);
                            if (_lists.ContainsKey(key))
                            {
                                return _lists[key];
                            }
                        }
                    }

                    // Starting at -1 means that finding no cached version of the id leaves version
                    // below 0, so the method returns null.
                    var version = -1;

                    // search for the latest version of any list
                    foreach (var id in _lists.Keys)
                    {
                        if (id.Id == listId.Id)
                        {
                            version = Math.Max(version, id.Version);
                        }
                    }

                    if (version >= 0)
                    {
                        downloadRequired = true;
                        return _lists[new ListId(listId.Id, version)];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Entries whose id is already cached keep the existing copy. Afterwards older versions are
        /// pruned and a save is always scheduled, because forceSaveList is true.
        /// </summary>
        public void AddLists(List<IList> lists)
        {
            lock (_lists)
            {
                foreach (var list in lists)
                {
                    if (!_lists.ContainsKey(list.Id))
                    {
                        _lists.Add(list.Id, list);
                    }
                }
            }
            RemoveUnusedLists(true);
        }

        /// <summary>
        /// Raised once per pruning candidate in RemoveUnusedLists. A handler keeps the list by
        /// setting the ref flag; Run subscribes ListModel_CheckListBeingUsed.
        /// </summary>
        public event IsListBeingUsed CheckListBeingUsed;


        /// <summary>
        /// Resolves each registered category id through the cache and skips ids that are not cached
        /// or that resolve to an instance already added. The lock is re-entered by
        /// GetListNoDownload on the same thread.
        /// </summary>
        public List<IList> GetPoiCategories()
        {
            var list = new List<IList>();
            lock (_lists)
            {
                foreach (var listId in _categoryLists)
                {
                    IList tmpList = GetListNoDownload(listId);
                    if (tmpList != null && !list.Contains(tmpList))
                        list.Add(tmpList);
                }
            }
            return list;
        }

        /// <summary>
        /// Same resolution as GetPoiCategories, applied to the registered POI list ids.
        /// </summary>
        public List<IList> GetPoiLists()
        {
            var list = new List<IList>();
            lock (_lists)
            {
                foreach (var listId in _poiLists)
                {
                    IList tmpPois = GetListNoDownload(listId);
                    if (tmpPois != null && !list.Contains(tmpPois))
                        list.Add(tmpPois);
                }
            }
            return list;
        }

        //Private functions
        private void Timer_ResponseTimedOut(object cookie, object data)
        {
            // A list request is re-sent only while online, but it is re-armed every 60 s whatever
            // the comms state. It keeps retrying until ListReceived clears the cookie.
            if (cookie.ToString().StartsWith("REQUEST_LIST:"))
            {
                var listId = data as ListId;
                if (data != null && _service.CurrentCommsState == CommsState.Online)
                {
                    _log.DebugFormat("Timer timed out - send request to Mcc for list id {0} ver {1}", listId.Id, listId.Version);
                    _service.DataHandler.SendListRequest(listId);
                }
                this.WinCEProcess.Timer.SetTimer(cookie, data, 60000);
            }
            else if (cookie.Equals(REQUEST_ALL_LISTS))
            {
                // Fires once, 10 s after login, to resend every pending request.
                ReDownloadAllLists();
            }
            else if (cookie.Equals(POIARRIVED_ALERT))
            {
                // The alert's display time has run out. Dismissal is marshalled to the UI thread
                // and does not open the alert's follow-up screen.
                UISafeInvoker.Instance.BeginInvoke(SafeFinishPoiArrivedAlert, null);
            }
             
        }

        private void PreTripReceived(object data)
        {
            // Ignoring login here also lets CheckList request the pre-trip list's dependent lists
            // without a logged-in user.
            ListReceived(data, true);
        }
        
        private void ListReceived(object data)
        {
            ListReceived(data, false);
        }

        /// <summary>
        /// Steps are ordered: store the list, settle the pending request, record the latest
        /// version, request dependent lists, run callbacks, register POI or category ids, prune,
        /// and refresh waypoints.
        /// </summary>
        private void ListReceived(object data, bool ignoreLoginState)
        {
            // Payloads that are not a List are ignored without logging.
            var list = data as List;
            if (list != null)
            {
                _log.DebugFormat("Received list id {0} ver {1} form MCC", list.Id.Id, list.Id.Version);

                lock (_lists)
                {
                    // A second copy of the same id and version replaces the cached one.
                    if (_lists.ContainsKey(list.Id))
                    {
                        _lists[list.Id] = list;
                    }
                    else
                    {
                        _lists.Add(list.Id, list);
                    }
                }

                RequestList requestList = null;
                var isLatest = false;

                // The exact-version request is matched first. isLatest is set only when the list
                // answers a -1 request, and only then is the version recorded for later -1
                // lookups.
                lock (_requestedListsSyncObject)
                {
                    if (_requestedLists.ContainsKey(list.Id))
                    {
                        requestList = _requestedLists[list.Id];
                        _requestedLists.Remove(list.Id);
                    }
                    else
                    {
                        var latestVersion = new ListId(list.Id.Id, -1);
                        if (_requestedLists.ContainsKey(latestVersion))
                        {
                            requestList = _requestedLists[latestVersion];
                            _requestedLists.Remove(latestVersion);
                            isLatest = true;
                        }
                    }
                }

                if (requestList != null)
                {
                    // Stops the 60 s retry for this request.
                    this.WinCEProcess.Timer.ClearTimer(requestList.Cookie);
                }

                if (isLatest)
                {
                    lock (_latestVersionSyncObject)
                    {
                        if (_latestVersionOfList.ContainsKey(list.Id.Id))
                        {
                            _latestVersionOfList[list.Id.Id] = list.Id.Version;
                        }
                        else
                        {
                            _latestVersionOfList.Add(list.Id.Id, list.Id.Version);
                        }
                    }
                }


                // Runs before the callbacks, so dependent lists are already requested by the time
                // callers receive this list.
                CheckList(list, ignoreLoginState);

                if (requestList != null)
                {
                    // the list has been overwritten so can call the delegate now
                    foreach (var method in requestList.Methods)
                    {
                        // Callbacks run outside every lock in this model, after the list is in the
                        // cache.
                        method(list);
                    }
                }

                // POI and category id registration shares the _lists lock with GetPoiLists,
                // GetPoiCategories and the save snapshot.
                lock (_lists)
                {
                    // An older version arriving after a newer one is not used, as with other lists.
                    if (list.ListType == ListTypes.Poi && !_poiLists.Contains(list.Id)
                        && !_poiLists.Exists((ListId listId) => listId.Id == list.Id.Id && listId.Version > list.Id.Version))
                    {
                        _log.DebugFormat("Poi List Received : {0}, {1}",list.Id.Id,list.Id.Version);
                        _poiLists.Add(list.Id);
                        _poiLists.RemoveAll((ListId listId) => listId.Id == list.Id.Id && listId.Version < list.Id.Version);
                    }

                    // Registers the category id and drops older versions of the same id. For
                    // example, receiving (9,3) while (9,1) is registered leaves only (9,3).
                    if (list.ListType == ListTypes.PoiCategory && !_categoryLists.Contains(list.Id))
                    {
                        _log.DebugFormat("Poi Category List Received: {0}, {1}", list.Id.Id, list.Id.Version);
                        _categoryLists.Add(list.Id);
                        _categoryLists.RemoveAll((ListId listId) => listId.Id == list.Id.Id && listId.Version < list.Id.Version);
                    }
                }

                // Older cached versions are pruned here, and a save is always scheduled.
                RemoveUnusedLists(true);

                if (list.ListType == ListTypes.Poi || list.ListType == ListTypes.PoiCategory)
                {
                    // The waypoint rebuild runs on a background thread, so the receiving thread
                    // does not wait for it.
                    ThreadStart start = () => RefreshPoiWayPointsForList(list);
                    var thread = new Thread(start) {IsBackground = true};
                    thread.Start();
                }

            }

        }

        private void OwnerListReceived(object data, int ownerId)
        {
            // Treated like any other list, with login state respected for dependent requests.
            ListReceived(data);
        }

        /// <summary>
        /// Loads all the saved lists back into memory
        /// </summary>
        private void LoadListsFromFile()
        {
            // File layout is a count line; one "Type|hex" line per list, with bytes written as hex
            // pairs joined by '-'; then "Poi|n" followed by n "id|version" lines; then
            // "PoiCategory|n" and its lines. This matches SaveListsToFileThread.
            if (ReadDatFile.FileExists(_listFileName))
            {
                try
                {
                    // Taking the save lock stops a save pass from rewriting the file while it is
                    // being read.
                    lock (_syncLockSaveListThread)
                    {
                        using (var readFile = new ReadDatFile(_listFileName, true))
                        {
                            var listAmount = readFile.ReadNextLineAsInt();
                            for (var i = 0; i < listAmount;i++)
                            {
                                readFile.SplitNextLine('|', 2);
                                var listType = (ListTypes)Enum.Parse(typeof(ListTypes), readFile.ReadNextSplitAsString(), false);
                                var tmpStr = readFile.ReadNextSplitAsString();
                                // Each '-' separated hex pair is parsed to an int, and only
                                // element 0 of its bytes is kept. On a little-endian device that
                                // is the low byte, so "0A" gives 10.
                                var tmp = tmpStr.Split(new char[] { '-' });
                                var rawData = new byte[tmp.Length];
                                for (var y = 0; y < tmp.Length; y++)
                                {
                                    var bytes = new byte[4];
                                    bytes = BitConverter.GetBytes(Convert.ToInt32(tmp[y].Trim(), 16)); // Parse hex and get bytes
                                    rawData[y] = bytes[0];
                                }

                                var offset = 0;
                                IList list = null;
                                // The stored type picks the concrete class. Every type other than
                                // Question and Poi decodes as a plain List.
                                switch (listType)
                                {
                                    case ListTypes.Question:
                                        list = new QuestionList();
                                        break;
                                    case ListTypes.Poi:
                                        list = new PoiList();
                                        break;
                                    default:
                                        list = new List();
                                        break;
                                }
                                if (list != null)
                                {
                                    list.Decode(rawData, ref offset);
                                }
                                
                                _log.DebugFormat("Loading generic list {0}, {1}, {2}",list.Id.Id,list.Id.Version,list.ListType);
                                 // A duplicate id throws here. The catch below then logs it, and
                                 // the lists added before it stay loaded while the rest of the
                                 // file is skipped.
                                 _lists.Add(list.Id, list);
                            }

                            // The POI section is read only when another line can be split, that
                            // is, when values is not null.
                            var values = readFile.SplitNextLine('|', 2);

                            if (values != null)
                            {
                                // read the poi list
                                var type = (ListTypes)Enum.Parse(typeof(ListTypes), readFile.ReadNextSplitAsString(), false);
                                // The count is the second field of the section header, after the
                                // type name.
                                listAmount = readFile.ReadNextSplitAsInt();
                                for (var i = 0; i < listAmount; i++)
                                {
                                    readFile.SplitNextLine('|', 2);
                                    var id = readFile.ReadNextSplitAsInt();
                                    var version = readFile.ReadNextSplitAsInt();
                                    var poiId = new ListId(id, version);
                                    // Ids already registered are not added twice.
                                    if (!_poiLists.Contains(poiId))
                                    {
                                        _poiLists.Add(poiId);
                                    }
                                }
                            }

                            values = readFile.SplitNextLine('|', 2);

                            // The category section is read only when another line is present, in
                            // the same way as the POI section.
                            if (values != null)
                            {
                                // read the category list
                                var type = (ListTypes)Enum.Parse(typeof(ListTypes), readFile.ReadNextSplitAsString(), false);
                                listAmount = readFile.ReadNextSplitAsInt();
                                for (var i = 0; i < listAmount; i++)
                                {
                                    readFile.SplitNextLine('|', 2);
                                    var id = readFile.ReadNextSplitAsInt();
                                    var version = readFile.ReadNextSplitAsInt();
                                    var poiId = new ListId(id, version);
                                    if (!_categoryLists.Contains(poiId))
                                    {
                                        _categoryLists.Add(poiId);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A parse or IO error stops the load. Whatever was read before it stays in
                    // memory.
                    _log.ErrorFormat("unable to load {0}. {1}", _listFileName, e.Message);
                }
            }
        }

        /// <summary>
        /// Coalesces save requests: if a pass is already running, the request is only flagged and
        /// the running saver loops once more.
        /// </summary>
        private void SaveListsToFile()
        {
            // save the file creation in threaded function so it doesn't hog the comms thread
            try
            {
                lock (_syncLockSaveList)
                {
                    if (_currentlySavingList)
                    {
                        _newListToSaveRequest = true;
                    }
                    else
                    {
                        _currentlySavingList = true;
                        ThreadPool.QueueUserWorkItem(SaveListsToFileThread);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("SaveListsToFile() " + e.Message, e);
            }
        }

        /// <summary>
        /// Each pass writes a full snapshot and then sleeps 10 s while still holding the file lock.
        /// Requests made meanwhile set _newListToSaveRequest, which triggers one more pass, so
        /// bursts of changes produce about one write every 10 s.
        /// </summary>
        private void SaveListsToFileThread(object state)
        {
            try
            {
                do
                {
                    _currentlySavingList = true;
                    // Cleared before writing, so a request that arrives during this pass makes the
                    // loop run again.
                    _newListToSaveRequest = false;

                    lock (_syncLockSaveListThread)
                    {
                        using (var writeFile = new WriteDatFile(_listFileName, 1))
                        {
                            // The lists and ids are copied before writing, so the counts match
                            // what is written. Even so, the foreach casts every entry to List, so
                            // an IList of another type would throw here.
                            List<IList> templists;
                            List<ListId> poiLists;
                            List<ListId> categoryLists;
                            lock (_lists)
                            {
                                templists = new List<IList>(_lists.Values);
                                poiLists = new List<ListId>(_poiLists);
                                categoryLists = new List<ListId>(_categoryLists);
                            }
                            _log.DebugFormat("Saving {0} lists",templists.Count);
                            // The count comes first, because LoadListsFromFile reads exactly that
                            // many list lines.
                            writeFile.Write(templists.Count);
                            writeFile.WriteNewLine();
                            foreach (List list in templists)
                            {
                                writeFile.Write(list.ListType.ToString());
                                writeFile.WriteSplitChar('|');

                                using (var memoryStream = new MemoryStream())
                                {
                                    list.Encode(memoryStream);
                                    var raw = memoryStream.ToArray();
                                    // BitConverter.ToString writes uppercase hex pairs joined by
                                    // '-'. For example, {10, 255} becomes "0A-FF", the form that
                                    // LoadListsFromFile splits on '-'.
                                    var str = BitConverter.ToString(raw);
                                    writeFile.Write(str);
                                    writeFile.WriteNewLine();
                                }
                            }
                            // Section headers repeat the type name so the loader can read the
                            // count from the second field.
                            writeFile.Write(ListTypes.Poi.ToString());
                            writeFile.WriteSplitChar('|');
                            writeFile.Write(poiLists.Count);
                            writeFile.WriteNewLine();
                            foreach (var value in poiLists)
                            {
                                // A null id is written as -1|-1, which keeps the number of lines
                                // equal to the count above.
                                if(value != null)
                                {
                                    writeFile.Write(value.Id);
                                    writeFile.WriteSplitChar('|');
                                    writeFile.Write(value.Version);
                                }
                                else
                                {
                                    writeFile.Write(-1);
                                    writeFile.WriteSplitChar('|');
                                    writeFile.Write(-1);
                                }
                                writeFile.WriteNewLine();
                            }

                            writeFile.Write(ListTypes.PoiCategory.ToString());
                            writeFile.WriteSplitChar('|');
                            writeFile.Write(categoryLists.Count);
                            writeFile.WriteNewLine();
                            foreach (var value in categoryLists)
                            {
                                if (value != null)
                                {
                                    writeFile.Write(value.Id);
                                    writeFile.WriteSplitChar('|');
                                    writeFile.Write(value.Version);
                                }
                                else
                                {
                                    writeFile.Write(-1);
                                    writeFile.WriteSplitChar('|');
                                    writeFile.Write(-1);
                                }
                                writeFile.WriteNewLine();
                            }
                        }

                        // Sleeping inside the lock throttles saves and also holds off any load
                        // until the pause ends.
                        Thread.Sleep(10000);
                    }

                } while (_newListToSaveRequest);
            }
            catch (Exception e)
            {
                _log.ErrorFormat("unable to save {0}. {1}", _listFileName, e.Message);
            }
            finally
            {
                // Cleared under the same lock that SaveListsToFile tests; a request that came in
                // after the loop's last check starts a fresh thread.
                lock (_syncLockSaveList)
                {
                    _currentlySavingList = false;
                    if (_newListToSaveRequest)
                    {
                        SaveListsToFile();
                    }
                }
            }
        }

        /// <summary>
        /// Requests every list that the given list's items refer to, passing ignoreLoginState
        /// through. Cached lists come back from GetList without a request, so only missing or stale
        /// ones go out, with no callback.
        /// </summary>
        private void CheckList(IList list, bool ignoreLoginState)
        {
            _log.DebugFormat("Check list id {0} ver {1}", list.Id.Id, list.Id.Version);

            switch (list.ListType)
            {
                case ListTypes.Question:
                    {
                        // Only LookUpList questions refer to another list.
                        foreach (QuestionItem item in list.ListItems)
                        {
                            if (item.QuestionType == QuestionTypes.LookUpList)
                            {
                                GetList(item.ListId, null, ignoreLoginState);
                            }
                        }
                        break;
                    }
                case ListTypes.PartLib:
                    {
                        foreach (IListItem tlistItem in list.ListItems)
                        {
                            var item = (PartItem)tlistItem;
                            // An id of 0 or less means the part has no question list.
                            if (item.QuestionList.Id > 0)
                            {
                                GetList(item.QuestionList, null, ignoreLoginState);
                            }
                        }
                        break;
                    }
                case ListTypes.JobTemplate:
                    {
                        foreach (IListItem tlistItem in list.ListItems)
                        {
                            var item = (JobTemplateItem)tlistItem;
                            // A template can name several lists plus a title list. Each id above 0
                            // is fetched.
                            foreach (var listId in item.ListIds)
                            {
                                if (listId.Id > 0)
                                {
                                    GetList(listId, null, ignoreLoginState);
                                }
                            }
                            if (item.GenericInfo.TitleListId.Id > 0)
                            {
                                GetList(item.GenericInfo.TitleListId, null, ignoreLoginState);
                            }
                        }
                        break;
                    }
                case ListTypes.TransferStation:
                    {
                        foreach (IListItem tlistItem in list.ListItems)
                        {
                            var item = (TransferStationItem)tlistItem;
                            // Waste-type and material lists are checked independently, and each is
                            // skipped when its id is 0 or less.
                            if (item.WasteTypeListId.Id > 0)
                            {
                                GetList(item.WasteTypeListId, null, ignoreLoginState);
                            }
                            if (item.MaterialListId.Id > 0)
                            {
                                GetList(item.MaterialListId, null, ignoreLoginState);
                            }
                        }
                        break;

                    }
                case ListTypes.Poi:
                    var poiList = list as PoiList;
                    if (poiList != null)
                    {
                        // A POI list needs its category list before RefreshPoiWayPoints can turn
                        // it into waypoints.
                        if (poiList.CategoryListId != null)
                        {
                            GetList(poiList.CategoryListId, null, ignoreLoginState);
                            _log.DebugFormat("Request category list. ListID: {0}, Version: {1}", poiList.CategoryListId.Id, poiList.CategoryListId.Version);
                        }
                    }
                    break;


            }
        }

        private bool IsUserLoggedIn()
        {
            try
            {
                // Any exception from the login service counts as not logged in.
                IUser[] usersLoggedIn = _loginService.UsersLoggedIn("MccLoginProvider");
                if (usersLoggedIn.Length > 0)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        private void OnLoginStatusChanged(string providerName, LoginResult result)
        {
            // Only successful status changes for this provider matter. A login schedules a resend
            // of everything pending after 10 s; any other status stops all request timers.
            if (providerName.Equals("MccLoginProvider") && result.IsStatusChangeSuccessful)
            {
                if (result.Status == LoginStatus.LoggedIn)
                {
                    // set timer to download all lists!
                    _log.Debug("Set Timer for ALL lists to be downloaded");
                    WinCEProcess.Timer.SetTimer(REQUEST_ALL_LISTS, null, 10000);
                }
                else
                {
                    ClearTimer();
                }
            }
        }

        /// <summary>
        /// When online, resends every pending request. Each cookie is re-armed with staggered
        /// timeouts of 60 s, 61 s, 62 s and so on, so the retries do not all fire together. When
        /// offline, the requests are only re-armed.
        /// </summary>
        private void ReDownloadAllLists()
        {
            var timeout = 60000;
            var send = false;
            // request all lists in _requestedLists!
            lock (_requestedListsSyncObject)
            {
                if (_service.CurrentCommsState == CommsState.Online)
                {
                    send = true;
                }

                foreach (var tmpListId in _requestedLists.Keys)
                {
                    if(send)
                    {
                        _log.DebugFormat("ReDownload All list Timer timed out - send request to Mcc for list id {0} ver {1}", tmpListId.Id, tmpListId.Version);
                        _service.DataHandler.SendListRequest(tmpListId);
                    }

                    // The timer data is the ListId, which is what Timer_ResponseTimedOut resends.
                    WinCEProcess.Timer.SetTimer(_requestedLists[tmpListId].Cookie, tmpListId, timeout);
                    timeout += 1000;
                }
            }
        }

        /// <summary>
        /// Stops the login resend and every per-request retry. The pending entries stay in
        /// _requestedLists for the next login.
        /// </summary>
        private void ClearTimer()
        {
            WinCEProcess.Timer.ClearTimer(REQUEST_ALL_LISTS);
            lock (_requestedListsSyncObject)
            {
                foreach (var tmpListId in _requestedLists.Keys)
                {
                    WinCEProcess.Timer.ClearTimer(_requestedLists[tmpListId].Cookie);
                }
            }
        }

        /// <summary>
        /// One pending download: the timer cookie plus every callback waiting for the list. A null
        /// method is not stored, so callers may pass null when they need no callback.
        /// </summary>
        private class RequestList
        {
            private readonly string _cookie;
            private readonly List<ListDownloaded> _methods;

            public string Cookie => _cookie;

            public List<ListDownloaded> Methods => _methods;

            public RequestList(string cookie, ListDownloaded method)
            {
                _cookie = cookie;
                _methods = new List<ListDownloaded>();
                if (method != null)
                {
                    _methods.Add(method);
                }
            }
        }

        /// <summary>
        /// In one pass, tracks the highest version seen per id and marks every lower version as a
        /// candidate. Example with keys in the order (4,1), (4,3), (4,2): (4,1) is recorded; (4,3)
        /// marks (4,1); (4,2) is lower than 3, so it is marked. Each candidate is removed unless a
        /// CheckListBeingUsed handler keeps it. The method returns true when it schedules a save.
        /// </summary>
        private bool RemoveUnusedLists(bool forceSaveList)
        {
            var latestArray = new Dictionary<int, int>();
            var rmList = new List<ListId>();
            var needToSaveList = false;
            foreach (var id in _lists.Keys)
            {
                if (latestArray.ContainsKey(id.Id))
                {
                    if (latestArray[id.Id] > id.Version)
                    {
                        rmList.Add(id);
                    }
                    else
                    {
                        rmList.Add(new ListId(id.Id, latestArray[id.Id]));
                        latestArray[id.Id] = id.Version;
                    }
                }
                else
                {
                    latestArray.Add(id.Id, id.Version);
                }
            }
            try
            {
                foreach (var id in rmList)
                {
                    bool isBeingUsed = false;
                    // With no handler attached, every candidate is removed.
                    if (CheckListBeingUsed != null)
                    {
                        CheckListBeingUsed(id, ref isBeingUsed);
                    }
                    if (!isBeingUsed)
                    {
                        lock (_lists)
                        {
                            _lists.Remove(id);
                        }
                        needToSaveList = true;
                    }
                }
            }
            catch (Exception ex) { _log.Error(ex.Message, ex); }

            // Saving happens when the caller forces it or when at least one list was removed.
            if (forceSaveList || needToSaveList)
            {
                SaveListsToFile();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns a list item, if not downloaded list is requested from mcc
        /// </summary>
        /// <param name="listId">id of the requested list</param>
        /// <param name="method">delegate to be called once the list is downloaded</param>
        /// <returns>the requested list</returns>
        private IList GetList(ListId listId, ListDownloaded method, bool ignoreLoginState)
        {
            bool needToDownload;
            var list = GetListNoDownload(listId, out needToDownload);

            if (list == null || needToDownload)
            {
                string cookie = null;
                lock (_requestedListsSyncObject)
                {
                    // Only the first request for this key creates a cookie; without
                    // ignoreLoginState, later calls send nothing.
                    if (!_requestedLists.ContainsKey(listId))
                    {
                        cookie = string.Format(REQUEST_LISTS, listId.Id, listId.Version);
                        _requestedLists.Add(listId, new RequestList(cookie, method));
                    }
                    else
                    {
                        if(ignoreLoginState)
                          cookie = string.Format(REQUEST_LISTS, listId.Id, listId.Version);
                        if (method != null)
                        {
                            _requestedLists[listId].Methods.Add(method);
                        }
                    }
                }

                // Without a login, the request stays pending until ReDownloadAllLists sends it
                // after login.
                if (cookie != null && (ignoreLoginState || IsUserLoggedIn()))
                {
                    _log.DebugFormat("Request list list id {0} ver {1} form MCC", listId.Id, listId.Version);
                    _service.DataHandler.SendListRequest(listId);
                    // The 60 s retry is handled by Timer_ResponseTimedOut, which resends and
                    // re-arms until the list arrives.
                    WinCEProcess.Timer.SetTimer(cookie, listId, 60000);
                }
            }
            else if (list.ListType == ListTypes.Poi)
            {
                // A POI list already in the cache still has its category list checked, so it is
                // requested if missing.
                CheckList(list, ignoreLoginState);
            }

            return list;
        }

        /// <summary>
        /// Handles only the POI multi-list. It brings _poiLists into line with the received set:
        /// ids that are not in the set are removed, and each listed id is requested through
        /// GetList. Cached lists are registered at once, and missing ones when ListReceived
        /// delivers them. A save and a full waypoint refresh happen only when something was
        /// removed.
        /// </summary>
        private void MultiListReceived(object data)
        {
            _log.Debug("Loading Multilists");
            var multiList = data as ListDefaultList;

            if (multiList != null && multiList.Type == ListFleetDefaultsMultiTypes.Poi)
            {
                var removalList = new List<ListId>();
                // Removals are collected first and applied afterwards, because _poiLists cannot
                // change while it is being enumerated.
                foreach (var list in _poiLists)
                {
                    _log.DebugFormat("Default List: {0}, Version: {1}",list.Id,list.Version);
                    if (!multiList.Lists.Contains(list))
                    {
                        removalList.Add(list);
                    }
                }
                IList tList;
                foreach (var list in multiList.Lists)
                {
                    // A stale or missing list is requested with no callback. A registered copy is
                    // added below under its own id.
                    tList = GetList(list, null);
                    if (tList != null)
                    {
                        lock (_lists)
                        {
                            if (!_poiLists.Contains(tList.Id))
                            {
                                _poiLists.Add(tList.Id);
                            }
                        }
                    }
                    else
                    {
                        _log.DebugFormat("Request for poi list. ListId: {0}, Version: {1}", list.Id, list.Version);
                    }
                }
                 
                var isPoiListRemoved = false;
                foreach (var poiListId in removalList)
                {
                    lock (_lists)
                    {
                        _poiLists.Remove(poiListId);
                    }
                    isPoiListRemoved = true;
                    _log.DebugFormat("Poi List Removed. ListId: {0}, Version: {1}", poiListId.Id, poiListId.Version);
                }

                // Removed POI lists must lose their waypoints, so the whole set is rebuilt in the
                // background.
                if(isPoiListRemoved)
                {
                    SaveListsToFile();
                    _log.Debug("Refresh poi waypoints after poi list removal");
                    new Thread(RefreshAllPois) { IsBackground = true }.Start();
                }
            }
        }

        /// <summary>
        /// This thread refreshes ALL poi waypoints.
        /// </summary>
        private void RefreshAllPois()
        {
            // Takes the POI lists and the categories as two separate reads. Each read holds the
            // _lists lock only while it runs.
            var poiLists = GetPoiLists();
            var categoryLists = GetPoiCategories();


            // Refresh all poi waypoints in CheckWaypointModel.
            RefreshPoiWayPoints(poiLists, categoryLists);
        }

        /// <summary>
        ///  Refresh all poi waypoints in CheckWaypointModel.
        /// </summary>
        /// <param name="poiLists"></param>
        /// <param name="categoryLists"></param>
        private void RefreshPoiWayPoints(List<IList> poiLists, List<IList> categoryLists)
        {
            try
            {
                lock (_savingCheckWaypoints)
                {
                    if (_checkWaypointModel != null) _checkWaypointModel.RemoveAll<PoiWayPoint>();
                    _log.Debug("Start - Refresh Poiwaypoints");
                    _log.DebugFormat("PoiLists : {0}, CategoryLists: {1}", poiLists.Count, categoryLists.Count);
                    var amount = 0;
                    foreach (var poiList in poiLists)
                    {

                        var tPoiList = poiList as PoiList;
                        IList tCategoryList = null;
                        // The first category list with the same id number is used, whatever its
                        // version. The order follows _categoryLists.
                        foreach (var category in categoryLists)
                        {
                            if (category.Id.Id == tPoiList.CategoryListId.Id)
                            {
                                tCategoryList = category;
                                break;
                            }
                        }
                        if (tCategoryList != null)
                        {
                            CategoryItem categoryItem = null;
                            foreach (CategoryItem item in tCategoryList.ListItems)
                            {
                                if (item.ItemId == tPoiList.CategoryListItemId ||
                                    item.UniqueKey == tPoiList.CategoryListItemUniqueKey)
                                {
                                    categoryItem = item;
                                    break;
                                }
                            }

                            if (categoryItem != null)
                            {
                                amount += tPoiList.ListItems.Count;
                                foreach (PoiListItem item in tPoiList.ListItems)
                                {
                                    var wayPoint = new PoiWayPoint(tPoiList.Id, item, categoryItem);
                                    if (_checkWaypointModel != null)
                                    {
                                        _checkWaypointModel.AddCheckWaypoint(wayPoint);
                                    }
                                    else
                                    {
                                        _log.Debug("CheckWaypointsModel is null");
                                    }
                                }
                            }
                            else
                            {
                                _log.Debug("CategoryItem is null");
                            }
                        }
                    }
                    _log.DebugFormat("End - Refresh Poiwaypoints. Added: {0}", amount);

                    // Runs only when the whole pass succeeds, because an exception skips it.
                    if (SetPoiCategoryAddresses != null)
                        SetPoiCategoryAddresses();
                }
            }
            catch(Exception e)
            {
                _log.Error("Failed to add poi waypoints", e);
            }
        }

        /// <summary>
        /// A category list or a POI list refreshes every POI list with all known categories, since
        /// RefreshPoiWayPoints removes all POI waypoints first and POI lists left out would lose
        /// their waypoints until the next full refresh.
        /// </summary>
        private void RefreshPoiWayPointsForList(List list)
        {
            // Only ListReceived calls this, for Poi and PoiCategory lists. With any other type
            // both lists would stay empty, and the refresh would only remove waypoints.
            if(list != null)
            {
                var poiLists = new List<IList>();
                var categoryLists = new List<IList>();

                if (list.ListType == ListTypes.PoiCategory)
                {
                    poiLists = GetPoiLists();
                    categoryLists = GetPoiCategories();
                }
                else if (list.ListType == ListTypes.Poi)
                {
                    categoryLists = GetPoiCategories();
                    poiLists = GetPoiLists();
                }

                RefreshPoiWayPoints(poiLists, categoryLists);
            }
        }

        /// <summary>
        /// Run function of the model. Sets all the callbacks for the comms.
        /// </summary>
        public void Run()
        {
            // Setup order matters: the service and events come first; the waypoint model must be
            // set before the load and the refresh; prune handling starts after the file is loaded.
            // An exception stops the remaining steps and is logged.
            try
            {

                _service = ServicesList.Instance["Mcc"] as InterfaceCommsService;

                IMccDataHandler dataHandler = _service.DataHandler;
                dataHandler.OnGenericList += ListReceived;
                dataHandler.OnDelayReasonList += ListReceived;
                dataHandler.OnDivisionList += ListReceived;
                dataHandler.OnRejectReasonList += ListReceived;
                dataHandler.OnPalletTypeList += ListReceived;
                dataHandler.OnTrailerList += ListReceived;
                dataHandler.OnVehicleUsageList += ListReceived;
                dataHandler.OnPickupQuestions += ListReceived;
                dataHandler.OnDeliveryQuestions += ListReceived;
                dataHandler.OnJobTemplates += ListReceived;
                dataHandler.OnPredefinedMessagesList += ListReceived;
                dataHandler.OnFuelStations += ListReceived;
                // Owner-scoped lists share the ordinary receive path.
                dataHandler.OnFleetEmailAddress += OwnerListReceived;
                dataHandler.OnDriverEmailAddress += OwnerListReceived;
                // Pre-trip lists are the only ones received with login ignored.
                dataHandler.OnPreTrip += PreTripReceived;
                dataHandler.OnPostTrip += ListReceived;
                dataHandler.OnPhoneBook += OwnerListReceived;
                dataHandler.OnAddressBook += OwnerListReceived;
                dataHandler.OnMassSchemeList += ListReceived;

                dataHandler.OnMultiList += MultiListReceived;

                WinCEProcess.Timer.ResponseTimedOut += Timer_ResponseTimedOut;

                // Must be set before RefreshAllPois starts, or the refresh has no model to add
                // waypoints to.
                _checkWaypointModel = WinCEProcess.GetModel("CheckWaypoint") as ICheckWaypointModel;

                LoadListsFromFile();

                

                _loginService = (LoginService)ServicesList.Instance["LoginService"];
                _loginService.OnLoginStatusChanged += OnLoginStatusChanged;

                // Covers a user who is already logged in, in the same way OnLoginStatusChanged
                // covers a later login.
                IUser[] usersLoggedIn = _loginService.UsersLoggedIn("MccLoginProvider");
                if (usersLoggedIn.Length > 0)
                {
                    // set timer to download all lists!
                    _log.Debug("Set Timer for ALL lists to be downloaded");
                    WinCEProcess.Timer.SetTimer(REQUEST_ALL_LISTS, null, 10000);
                }

                CheckListBeingUsed += ListModel_CheckListBeingUsed;
                foreach (var list in _lists.Values)
                {
                    // Loaded lists get their dependent lists requested. Without a login these
                    // requests are only recorded and are sent after login.
                    CheckList(list, false);
                }

                new Thread(RefreshAllPois) { IsBackground = true }.Start();
            }
            catch (Exception e)
            {
                _log.Error("Failed to run in listmodel.", e);
            }
        }

        /// <summary>
        /// A cached category list is kept if its id is registered. Otherwise it is kept only when
        /// it is the newest cached version of its id and some cached POI list refers to that id
        /// number. A cached POI list is kept only if its id is registered. Example: categories
        /// (9,1) and (9,2) are cached, neither is registered, and a POI list uses id 9. For (9,1)
        /// the newest version is 2, so it is removed.
        /// </summary>
        void ListModel_CheckListBeingUsed(ListId listId, ref bool isBeingUsed)
        {
            var tmpList = GetListNoDownload(listId);
            if (tmpList != null)
            {
                if (tmpList.ListType == ListTypes.PoiCategory)
                {
                    if (_categoryLists.Contains(listId)) isBeingUsed = true;
                    else
                    {
                        int latestVesion = -1;
                        bool isUsedInPoi = false;
                        foreach (List list in _lists.Values)
                        {
                            if (list.ListType == ListTypes.PoiCategory && list.Id.Id == listId.Id && list.Id.Version > latestVesion)
                            {
                                latestVesion = list.Id.Version;
                            }
                            if (list.ListType == ListTypes.Poi)
                            {
                                var poilist = list as PoiList;
                                if (poilist.CategoryListId.Id == listId.Id)
                                {
                                    isUsedInPoi = true;
                                }
                            }
                        }
                        // The version comparison uses the highest cached version of this category
                        // id, which was found in the loop above.
                        if (listId.Version >= latestVesion)
                        {
                            if (isUsedInPoi) isBeingUsed = true;
                        }
                    }
                }
                if (tmpList.ListType == ListTypes.Poi && _poiLists.Contains(listId)) isBeingUsed = true;
            }
        }

        
        public  event AlertCreatorEvent AddAlert;

        public  event AlertCreatorEvent RemoveAlert;

        /// <summary>
        /// Replaces the current alert. Its auto-dismiss timer is cleared and RemoveAlert is raised
        /// for it, but only when a RemoveAlert handler exists. The new alert is then registered
        /// through AddAlert, and it is only shown once it raises AlertStarted.
        /// </summary>
        public  void PoiWaypointAlert(PoiWayPointAlert poiWaypointAlert)
        {
            if (poiWaypointAlert != null)
            {
                if (_currentPoiArrivedAlert != null && RemoveAlert != null)
                {
                    // get rid of last poi arrived alert!
                    WinCEProcess.Timer.ClearTimer(POIARRIVED_ALERT);
                    RemoveAlert(_currentPoiArrivedAlert);
                }
                _currentPoiArrivedAlert = poiWaypointAlert;
                _currentPoiArrivedAlert.AlertStarted += PoiWaypointAlertStarted;
                if (AddAlert != null) AddAlert(_currentPoiArrivedAlert);
            }
        }

        public void ClosePoiWaypointAlert()
        {
            // Closing from outside is marshalled to the UI thread and returns to the last
            // non-message screen.
            UISafeInvoker.Instance.BeginInvoke(SafeFinishPoiArrivedAlert, null);
        }

        private void PoiWaypointAlertStarted(Alert alert)
        {
            // Showing the alert touches screens, so it is queued on the UI thread.
            UISafeInvoker.Instance.BeginInvoke(SafeAlertStarted, null);
        }

        /// <summary>
        /// Gets the shared message screen once and subscribes to it once. The display time is
        /// DisplayedFor seconds, so 5 gives 5000 ms; otherwise AutoDismiss gives 10 s; otherwise
        /// the alert stays until the user answers. If anything throws, the alert is finished and
        /// dropped.
        /// </summary>
        private void SafeAlertStarted(object[] obj)
        {
            try
            {
                _log.Debug("Showing Alert");
                if (_messageScreen == null)
                {
                    _messageScreen = WinCEProcess.GetScreen("POIMessage") as POIMessageScreen;
                    _messageScreen.OnMessageAcknowledged += MessageAcknowledged;
                    _messageScreen.OnMessageNotAcknowledged += MessageNotAcknowledged;
                }

                var message = "Poi alert";
                var description = string.Empty;
                System.Drawing.Image image = null;
                if (_currentPoiArrivedAlert != null)
                {
                    message = _currentPoiArrivedAlert.DisplayText;
                    if (!string.IsNullOrEmpty(_currentPoiArrivedAlert.Speech))
                    {
                        WinCEProcess.PlaySpeach(_currentPoiArrivedAlert.Speech, false);
                    }

                    if (!string.IsNullOrEmpty(_currentPoiArrivedAlert.Description))
                    {
                        description = _currentPoiArrivedAlert.Description;
                    }

                    if (_currentPoiArrivedAlert.DisplayedFor > 0)
                    {
                        WinCEProcess.Timer.SetTimer(POIARRIVED_ALERT, null, _currentPoiArrivedAlert.DisplayedFor * 1000);
                    }
                    else if (_currentPoiArrivedAlert.AutoDismiss)
                    {
                        WinCEProcess.Timer.SetTimer(POIARRIVED_ALERT, null, 10000);
                    }

                    _log.Debug("Get Image For Alert");
                    image = _currentPoiArrivedAlert.AlertImage;
                    if (image == null)
                    {
                        _log.DebugFormat("Image is null for {0}",message);
                    }
                }

                _messageScreen.SetMessage(Name, message, description, image);
                _messageScreen.Reveal();

                if (_currentPoiArrivedAlert != null)
                {
                    // Set only after the screen is revealed. The finish paths act only on an alert
                    // in the Showing state.
                    _currentPoiArrivedAlert.Status = AlertStatus.Showing;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
                if (_currentPoiArrivedAlert != null)
                {
                    _currentPoiArrivedAlert.FinishAlert();
                    _currentPoiArrivedAlert = null;
                }
            }
        }

        private void MessageAcknowledged(string messageSenderName)
        {
            // The message screen is shared with other senders, so only replies to this model's own
            // Name are handled.
            if (messageSenderName.Equals(Name))
            {
                FinishPoiArrivedAlert(true);
            }
        }

        private void MessageNotAcknowledged(string messageSenderName)
        {
            if (messageSenderName.Equals(Name))
            {
                _log.DebugFormat("message for screen {0}, ok NOT pressed", messageSenderName);
                // A not-acknowledged reply finishes the alert but leaves navigation to the message
                // screen.
                if (_currentPoiArrivedAlert != null && _currentPoiArrivedAlert.Status == AlertStatus.Showing)
                {
                    _currentPoiArrivedAlert.FinishAlert();
                    _currentPoiArrivedAlert = null;
                }
            }
        }

        /// <summary>
        /// Reads the follow-up flags before FinishAlert and then clears the alert. With openAction,
        /// the first flag set picks the screen in the order mass declaration, phone, fuel; if no
        /// flag is set, or the alert was not Showing, it returns to the last non-message screen.
        /// </summary>
        private void FinishPoiArrivedAlert(bool openAction)
        {
            // the display timer of an alert acknowledged early would otherwise reveal a screen later
            WinCEProcess.Timer.ClearTimer(POIARRIVED_ALERT);
            var massDeclaration = false;
            var phoneCall = false;
            var fuelStation = false;
            if (_currentPoiArrivedAlert != null && _currentPoiArrivedAlert.Status == AlertStatus.Showing)
            {
                massDeclaration = _currentPoiArrivedAlert.ShowMassDeclaration;
                phoneCall = _currentPoiArrivedAlert.ShowPhoneCall;
                fuelStation = _currentPoiArrivedAlert.ShowFuelStation;

                _currentPoiArrivedAlert.FinishAlert();
                _currentPoiArrivedAlert = null;
                
            }

            if (openAction)
            {
                if (massDeclaration)
                {
                    WinCEProcess.RevealScreen("Mass");
                    return;
                }

                if (phoneCall)
                {
                    WinCEProcess.RevealScreen("Phone");
                    return;
                }

                if (fuelStation)
                {
                    WinCEProcess.RevealScreen("Fuel");
                    return;
                }

                WinCEProcess.RevealLastNonMessageScreen();
            }
            else
            {
                WinCEProcess.RevealLastNonMessageScreen();
            }
        }

        private void SafeFinishPoiArrivedAlert(object[] obj)
        {
            // Used by the timer and by ClosePoiWaypointAlert, so neither of them opens the alert's
            // follow-up screen.
            FinishPoiArrivedAlert(false);
        }

        /// <summary>
        /// Uses the same priority as FinishPoiArrivedAlert: mass declaration, then phone, then
        /// fuel. When all three are false, no screen is revealed.
        /// </summary>
        public void ShowPoiScreen(bool fuelStation, bool massDeclaration, bool phoneCall)
        {
            if (massDeclaration)
            {
                WinCEProcess.RevealScreen("Mass");
            }
            else if (phoneCall)
            {
                WinCEProcess.RevealScreen("Phone");
            }
            else if (fuelStation)
            {
                WinCEProcess.RevealScreen("Fuel");
            }
        }
    }
}
