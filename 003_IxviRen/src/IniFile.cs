/*
 * Holds the parameter descriptors and page layout for one detector model, identified by PDID and
 * family, and exposes them filtered by the current user level. Parameters arrive through
 * AddParametersFromMsg and pages through AddPageInfo or UpdatePageInfo. Each parameter goes into a
 * master list and, by its read-access flags, into technician and customer lists. ChoseParamList
 * picks one of these lists for enumeration. Localized names live in one DetParamLocale per
 * supported culture. UpdateStatus merges page and parameter completion into IsFull, and
 * PrepareFileFromDisk must run after deserialization to rebuild the nonserialized state.
 */
using System;
using System.ComponentModel;
using System.Resources;

namespace IxviRen
{
    [Serializable()]
    public class IniFile : System.Collections.IEnumerable
    {
        /// <summary>
        /// Together with _family this identifies the detector model; both are set only in the
        /// constructor and are matched against Detector.FWPDID and BHFamily elsewhere.
        /// </summary>
        private UInt32 _PDID;
        private UInt32 _family;

        /// <summary>
        /// Master list of every accepted parameter in arrival order; every lookup by ID, page or
        /// parameter number scans it linearly, and the per-page arrays below depend on this order.
        /// </summary>
        private System.Collections.Generic.List<DetParam> _detParamList;
        /// <summary>
        /// Parameters whose AccessTechR flag was set when they were added; AddToLists fills it once
        /// and nothing re-sorts it later.
        /// </summary>
        private System.Collections.Generic.List<DetParam> _detParamListTech;
        /// <summary>
        /// Parameters whose AccessCustomerR flag was set when they were added.
        /// </summary>
        private System.Collections.Generic.List<DetParam> _detParamListUser;
        /// <summary>
        /// Whichever of the three lists matches the active user level; enumeration yields it and
        /// ToString counts it. It is null until ChoseParamList first runs.
        /// </summary>
        private System.Collections.Generic.List<DetParam> _currentList;

        /// <summary>
        /// Pages in the order they were added; position in this list is the "page index" that
        /// several methods take or return.
        /// </summary>
        private System.Collections.Generic.List<PageInfo> _listOfPages;
        /// <summary>
        /// Page numbers to cycle through. AddPageInfo fills it from pages with a positive priority;
        /// when no page has declared one, AddParametersFromMsg fills it from pages that hold
        /// graphed non-bit parameters.
        /// </summary>
        private System.Collections.Generic.List<int> _priorityPageList;
        /// <summary>
        /// Numbers of pages holding at least one bit parameter; created lazily, so it stays null
        /// until the first bit parameter arrives.
        /// </summary>
        private System.Collections.Generic.List<int> _pagesWithBitValuesOnly;

        /// <summary>
        /// Not serialized; InstantiateLocaleInformation rebuilds it with one entry per
        /// Protocol.supportedCultures name.
        /// </summary>
        [NonSerialized]
        private DetParamLocale[] _detParamLocale;
        /// <summary>
        /// The entry whose culture name equals the thread UI culture, or the first entry when none
        /// does; the indexer and enum-name methods all read through it.
        /// </summary>
        [NonSerialized]
        private DetParamLocale _currentParamLocale;

        /// <summary>
        /// Last parameter decoded by AddParametersFromMsg, set even when its ID was already known
        /// and it was not added.
        /// </summary>
        private DetParam _current;

        /// <summary>
        /// Set once a page with a positive priority is added; from then on AddParametersFromMsg
        /// stops deriving priority pages from graphed parameters.
        /// </summary>
        private bool _supportsPriorityPages;

        /// <summary>
        /// Not serialized, so after deserialization this and the handler are null until
        /// PrepareFileFromDisk re-subscribes.
        /// </summary>
        [NonSerialized]
        private UserLevelManager _userLevelManager;
        /// <summary>
        /// The exact delegate instance that was subscribed is kept so the finalizer or a failed
        /// load can remove that same instance.
        /// </summary>
        [NonSerialized]
        private UserLevelManager.UserLevelChangedDelegate _levelHandler;

        /// <summary>
        /// Localized parameter name in the current culture, looked up by parameter ID.
        /// </summary>
        public string this[UInt16 paramID]
        {
            get { return _currentParamLocale[paramID]; }
            internal set { _currentParamLocale[paramID] = value; }
        }

        internal System.Collections.Generic.List<DetParam> AllParams { get { return _detParamList; } }

        public string[] EnumNamesByID(UInt16 paramID)
        {
            return _currentParamLocale.GetEnumNamesByID(paramID);
        }

        public void SetEnumNamesByID(UInt16 paramID, string[] enumNames)
        {
            _currentParamLocale.SetEnumNamesByID(paramID, enumNames);
        }

        /// <summary>
        /// Counts the master list, independent of the user level.
        /// </summary>
        public int numOfParamsTotal { get { return _detParamList.Count; } }

        public UInt16 Family
        {
            // The family is stored as 32 bits but exposed truncated to 16 bits.
            get { return (UInt16)_family; }
        }
        public UInt32 PDID
        {
            get { return _PDID; }
        }

        public System.Collections.Generic.List<PageInfo> ListOfPages
        {
            get { return _listOfPages; }
            set { _listOfPages = value; }
        }
        public System.Collections.Generic.List<int> PriorityPagesList { get { return _priorityPageList; } }
        public System.Collections.Generic.List<int> PagesWithBitValuesOnly { get { return _pagesWithBitValuesOnly; } }

        /// <summary>
        /// Same sentinel that GetUniqueID returns when no parameter matches.
        /// </summary>
        public UInt16 InvalidParamID { get { return UInt16.MaxValue; } }

        /// <summary>
        /// Completion state: HasPageInfo and HasParamInfo combine into IsFull in UpdateStatus, and
        /// the manager only saves or keeps files that reach IsFull.
        /// </summary>
        public enum Status
        {
            IsEmpty = 0,
            InifileNA = 3,
            HasPageInfo = 5,
            HasParamInfo = 10,
            IsFull = 20
        }

        private Status _iniFileStatus;

        public DetParam CurrentParam { get { return _current; } }

        /// <summary>
        /// Family defaults to 0, which the manager's single-argument overloads also pass.
        /// </summary>
        public IniFile(UInt16 PDID)
            : this(PDID, 0)
        {

        }

        public IniFile(UInt16 PDID, UInt16 Family)
            : base()
        {
            _detParamList = new System.Collections.Generic.List<DetParam>();
            _detParamListTech = new System.Collections.Generic.List<DetParam>();
            _detParamListUser = new System.Collections.Generic.List<DetParam>();
            _priorityPageList = new System.Collections.Generic.List<int>();

            _userLevelManager = SelbeFenLib.GetSelbeFenLib().GetUserLevelManager();
            // The lambda reaches the instance only through its ini argument and does not capture
            // this; the result is stored so it can be unsubscribed later.
            _levelHandler = WeakUserLevelHandler.For(this, (ini, o, newLevel) => ini.ulm_UserLevelChanged(o, newLevel));
            _userLevelManager.UserLevelChanged += _levelHandler;

            _listOfPages = new System.Collections.Generic.List<PageInfo>();
            _PDID = PDID;
            _current = null;
            _supportsPriorityPages = false;
            _family = Family;
            _iniFileStatus = Status.IsEmpty;

            // Runs after _family is assigned, because every locale object is built with the
            // family.
            InstantiateLocaleInformation();
        }

        /// <summary>
        /// Builds one DetParamLocale per supported culture name and selects the one whose name
        /// equals the UI culture name exactly. For example, a "de-DE" UI culture does not match a
        /// "de" entry, so the fallback to index 0 applies.
        /// </summary>
        private void InstantiateLocaleInformation()
        {
            _detParamLocale = new DetParamLocale[Protocol.supportedCultures.Length];

            for (int x = 0; x < Protocol.supportedCultures.Length; x++)
            {
                _detParamLocale[x] = new DetParamLocale(new System.Globalization.CultureInfo(Protocol.supportedCultures[x]), Family);

                if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.CompareTo(Protocol.supportedCultures[x]) == 0)
                    _currentParamLocale = _detParamLocale[x];
            }

            // With an empty culture list, nothing is selected and _currentParamLocale stays null.
            if (_currentParamLocale == null && _detParamLocale.Length > 0)
                _currentParamLocale = _detParamLocale[0];
        }

        /// <summary>
        /// Used after pages arrive live from the detector: each page completes its load step, then
        /// the active list is chosen. A NullReferenceException from either step is swallowed and
        /// leaves _currentList unchanged.
        /// </summary>
        internal void PrepareFileFromDetector()
        {
            try
            {
                foreach (PageInfo pi in _listOfPages)
                    pi.PrepareLoadedPageInfo();
                ChoseParamList(UserLevelManager.userLevel);
            }
            catch (System.NullReferenceException) { }
        }

        /// <summary>
        /// Required after binary deserialization, because the level manager, handler and locale
        /// objects are nonserialized and come back null. It re-subscribes and rebuilds the locales
        /// before preparing the pages.
        /// </summary>
        internal void PrepareFileFromDisk()
        {
            _userLevelManager = SelbeFenLib.GetSelbeFenLib().GetUserLevelManager();
            _levelHandler = WeakUserLevelHandler.For(this, (ini, o, newLevel) => ini.ulm_UserLevelChanged(o, newLevel));
            _userLevelManager.UserLevelChanged += _levelHandler;

            InstantiateLocaleInformation();

            try
            {
                foreach (PageInfo pi in _listOfPages)
                    pi.PrepareDeserializedPageInfo();
                ChoseParamList(UserLevelManager.userLevel);
            }
            catch (System.NullReferenceException)
            {
                // When page preparation fails, the locales are dropped and the level subscription
                // made above is removed again.
                if (_detParamLocale != null)
                    _detParamLocale = null;
                _userLevelManager.UserLevelChanged -= _levelHandler;
            }
        }

        /// <summary>
        /// Reached through the weak handler whenever the user level changes.
        /// </summary>
        private void ulm_UserLevelChanged(object o, UserLevel newLevel)
        {
            ChoseParamList(newLevel);
        }

        /// <summary>
        /// Removes the level subscription on collection, when one was ever made.
        /// </summary>
        ~IniFile()
        {
            if (_userLevelManager != null)
                _userLevelManager.UserLevelChanged -= _levelHandler;
        }

        /// <summary>
        /// The list is chosen from the static UserLevelManager.userLevel: Technician gives the
        /// technician list, Engineer the full list, and any other level the customer list.
        /// </summary>
        private void ChoseParamList(UserLevel ulm)
        {
            switch (UserLevelManager.userLevel)
            {
                case UserLevel.Technician: _currentList = _detParamListTech; break;
                case UserLevel.Engineer: _currentList = _detParamList; break;
                default: _currentList = _detParamListUser; break;
            }
            System.Collections.IEnumerator ie = (_currentList as System.Collections.IEnumerable).GetEnumerator();
            if (ie != null)
                ie.Reset();
        }

        /// <summary>
        /// Reads the access flag directly rather than list membership: Engineer checks AccessDevR,
        /// Technician checks AccessTechR, and User or any other level checks AccessCustomerR.
        /// </summary>
        public bool IsVisible(DetParam dp)
        {
            switch (UserLevelManager.userLevel)
            {
                case UserLevel.Engineer: return dp.AccessDevR;
                case UserLevel.Technician: return dp.AccessTechR;
                case UserLevel.User:
                default: return dp.AccessCustomerR;
            }
        }

        /// <summary>
        /// Joins the priority page numbers with single spaces, so pages 3, 7 and 12 give "3 7 12".
        /// It returns null, not an empty string, when the list is null or empty.
        /// </summary>
        public string GetPagesWithParams()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (_priorityPageList != null && _priorityPageList.Count > 0)
            {
                for (int i = 0; i < _priorityPageList.Count; i++)
                {
                    sb.Append((i == 0 ? "" : " ") + _priorityPageList[i].ToString());
                }
            }
            else
                sb = null;

            return sb != null ? sb.ToString() : null;
        }

        public Status IniFileStatus { get { return _iniFileStatus; } }

        /// <summary>
        /// Maps a position in the page list to its page number; any out-of-range index, negative
        /// ones included, gives -1.
        /// </summary>
        public int PageNrFromIndex(int x)
        {
            try { return _listOfPages[x].PageNumber; }
            catch (ArgumentOutOfRangeException) { return -1; }
        }

        /// <summary>
        /// Same as PageNrFromIndex but over the priority list: position to page number, or -1 when
        /// out of range.
        /// </summary>
        public int PageNrFromPriorityIndex(int x)
        {
            try { return _priorityPageList[x]; }
            catch (ArgumentOutOfRangeException) { return -1; }
        }

        /// <summary>
        /// Replaces the page that has the same PageUniqueID. If several match, only the last one
        /// found is removed. The new page goes through AddPageInfo, so it ends up at the end of the
        /// list.
        /// </summary>
        public void UpdatePageInfo(PageInfo newPage)
        {
            // first, we need to remove the old PageInfo...
            PageInfo toRemove = null;

            if (_listOfPages == null)
                _listOfPages = new System.Collections.Generic.List<PageInfo>();

            // find the old (local) Page on the list, and remove (delete) it...
            if (_listOfPages.Count > 0)
            {
                foreach (PageInfo _pageInfo in _listOfPages)
                    if (_pageInfo.PageUniqueID == newPage.PageUniqueID)
                        toRemove = _pageInfo;
            }

            if (toRemove != null)
                _listOfPages.Remove(toRemove);
            AddPageInfo(newPage);
        }

        /// <summary>
        /// Looks the page up by page number, not index, and returns -1 when no page has that
        /// number.
        /// </summary>
        public int ParamsOnPage(int x)
        {
            foreach (PageInfo pi in _listOfPages)
            {
                if (pi.PageNumber == x)
                    return pi.NumOfParamsOnPage;
            }

            return -1;
        }

        /// <summary>
        /// The page is always appended; only the priority list is kept free of repeated page
        /// numbers.
        /// </summary>
        public void AddPageInfo(PageInfo pi)
        {
            bool dup = false;

            _listOfPages.Add(pi);

            if (pi.PagePriority > 0)
            {
                for (int i = 0; i < _priorityPageList.Count; i++)
                    if (_priorityPageList[i] == pi.PageNumber)
                        dup = true;

                if (!dup)
                {
                    _priorityPageList.Add(pi.PageNumber);
                    _supportsPriorityPages = true;
                }
            }
        }

        /// <summary>
        /// A parameter is added only when no stored parameter has its paramID; the return value
        /// tells whether it was added.
        /// </summary>
        internal bool AddParameter(DetParam par)
        {
            bool newParamIsUnique = true;

            if ((newParamIsUnique = (GetParamByID(par.paramID) == null)))
            {
                AddToLists(par);
            }
            return newParamIsUnique;
        }

        /// <summary>
        /// Each parameter is filed by its read flags at insertion time only, so changing those
        /// flags later does not move it between lists.
        /// </summary>
        private void AddToLists(DetParam dp)
        {
            if (!_detParamList.Contains(dp))
            {
                _detParamList.Add(dp);
                if (dp.AccessTechR)
                    _detParamListTech.Add(dp);
                if (dp.AccessCustomerR)
                    _detParamListUser.Add(dp);
            }
        }

        /// <summary>
        /// A null manager leaves the active list untouched.
        /// </summary>
        public void UpdateList(UserLevelManager ulm)
        {
            if (ulm != null)
                ChoseParamList(UserLevelManager.userLevel);
        }

        /// <summary>
        /// Decodes one descriptor message into a new DetParam and records it as current, whether or
        /// not it turns out to be new.
        /// </summary>
        internal void AddParametersFromMsg(byte[] msg, Detector det)
        {
            DetParam newParam = new DetParam(this);
            newParam.DecodeParamInfo(msg, det);
            bool foundPage = false;
            _current = newParam;
            if (GetParamByID(newParam.paramID) == null)
            {
                AddParameter(newParam);
                // Finds the parameter's page through the master list, so it must follow
                // AddParameter. GetPageIndexFromPageNumber throws ArgumentException when that page
                // has not been received yet.
                _listOfPages[GetPageIndexFromPageNumber(GetPageNumberByDetParamID(newParam.paramID))].AddDetParamToList(newParam);
            }

            // Without declared page priorities, pages that hold graphed non-bit parameters become
            // priority pages, in order of first appearance.
            if (!_supportsPriorityPages && newParam.paramIsOnGraph && !newParam.isBit)
            {
                for (int i = 0; i < _priorityPageList.Count; i++)
                {
                    if (_priorityPageList[i] == newParam.pageNr)
                        foundPage = true;
                }

                if (!foundPage)
                    _priorityPageList.Add(newParam.pageNr);
            }

            // The flag is reset because the priority check above reused it.
            foundPage = false;
            if (newParam.isBit)
            {
                // On first creation the list is empty, so the scan is skipped and the page is
                // added directly.
                if (_pagesWithBitValuesOnly == null)
                    _pagesWithBitValuesOnly = new System.Collections.Generic.List<int>();
                else
                {
                    for (int i = 0; i < _pagesWithBitValuesOnly.Count; i++)
                    {
                        if (_pagesWithBitValuesOnly[i] == newParam.pageNr)
                            foundPage = true;
                    }
                }

                if (!foundPage)
                    _pagesWithBitValuesOnly.Add(newParam.pageNr);
            }
        }

        /// <summary>
        /// Returns false while no bit parameter has been recorded, when the list is still null.
        /// </summary>
        public bool PageHasBitValuesOnly(int page)
        {
            if (null != _pagesWithBitValuesOnly)
            {
                for (int i = 0; i < _pagesWithBitValuesOnly.Count; i++)
                    if (_pagesWithBitValuesOnly[i] == page) return true;
            }

            return false;
        }

        /// <summary>
        /// Because AddParameter rejects repeated IDs, at most one entry can match; null means the
        /// ID is unknown.
        /// </summary>
        public DetParam GetParamByID(UInt16 uniqueID)
        {
            for (int x = 0; x < _detParamList.Count; x++)
            {
                if (_detParamList[x].paramID == uniqueID)
                    return _detParamList[x];
            }
            return null;
        }

        /// <summary>
        /// Lists the page's parameter IDs in master-list order. GetOffsetArray, GetSizeArray and
        /// GetTypeIndexArray use the same filter and order, so their arrays line up index by index.
        /// </summary>
        internal Int32[] GetIDArray(int pageNr)
        {
            System.Collections.Generic.List<Int32> ja = new System.Collections.Generic.List<int>();
            for (int x = 0; x < _detParamList.Count; x++)
            {
                if (_detParamList[x].pageNr == pageNr)
                    ja.Add(_detParamList[x].paramID);
            }
            return ja.ToArray();
        }

        /// <summary>
        /// Each entry is the running total of sizes including that parameter, so it is the end
        /// offset rather than the start. Sizes 2, 4 and 1 give 2, 6 and 7.
        /// </summary>
        internal Int32[] GetOffsetArray(int pageNr)
        {
            int fullOffset = 0;
            System.Collections.Generic.List<Int32> ja = new System.Collections.Generic.List<int>();
            for (int x = 0; x < _detParamList.Count; x++)
            {
                if (_detParamList[x].pageNr == pageNr)
                {
                    ja.Add(_detParamList[x].dataTypeSize + fullOffset);
                    fullOffset += _detParamList[x].dataTypeSize;
                }
            }
            return ja.ToArray();
        }

        /// <summary>
        /// Gives the data type size of each of the page's parameters, in the same order as
        /// GetIDArray.
        /// </summary>
        internal Int32[] GetSizeArray(int pageNr)
        {
            System.Collections.Generic.List<Int32> ja = new System.Collections.Generic.List<int>();
            for (int x = 0; x < _detParamList.Count; x++)
            {
                if (_detParamList[x].pageNr == pageNr)
                    ja.Add(_detParamList[x].dataTypeSize);
            }
            return ja.ToArray();
        }

        /// <summary>
        /// Gives the data type index of each of the page's parameters, in the same order as
        /// GetIDArray.
        /// </summary>
        internal Int32[] GetTypeIndexArray(int pageNr)
        {
            System.Collections.Generic.List<Int32> ja = new System.Collections.Generic.List<int>();
            for (int x = 0; x < _detParamList.Count; x++)
            {
                if (_detParamList[x].pageNr == pageNr)
                    ja.Add(_detParamList[x].dataTypeIndex);
            }
            return ja.ToArray();
        }

        /// <summary>
        /// Also returns 0 when the ID is unknown, so a result of 0 alone does not show whether the
        /// ID was found.
        /// </summary>
        public byte GetPageNumberByDetParamID(int uniqueID)
        {
            for (int x = 0; x < _detParamList.Count; x++)
            {
                if (_detParamList[x].paramID == uniqueID)
                    return _detParamList[x].pageNr;
            }
            return 0;
        }

        /// <summary>
        /// Returns the first page by list position, or null while no page exists.
        /// </summary>
        public PageInfo GetFirstPage()
        {
            if (_listOfPages.Count > 0)
                return _listOfPages[0];
            return null;
        }

        /// <summary>
        /// Returns the page after the one numbered pageNr, wrapping from the last to the first, so
        /// a single page returns itself. Null when no page has that number.
        /// </summary>
        public PageInfo GetNextPage(int pageNr)
        {
            for (int i = 0; i < _listOfPages.Count; i++)
                if (_listOfPages[i].PageNumber == pageNr)
                {
                    if (i == (_listOfPages.Count - 1))
                        return _listOfPages[0];
                    else
                        return _listOfPages[i + 1];
                }

            return null;
        }

        /// <summary>
        /// Takes the first priority entry greater than pageNr in list order, which is insertion
        /// order and not sorted. With entries 5, 2 and 9 and pageNr 3, page 5 results. It returns
        /// null when nothing is greater; there is no wraparound.
        /// </summary>
        public PageInfo GetNextPriorityPage(int pageNr)
        {
            int i = -1; // find first appearence...
            if (_priorityPageList == null || _priorityPageList.Count == 0)
                return null;
            for (int j = 0; j < _priorityPageList.Count; j++)
                if (_priorityPageList[j] > pageNr)
                {
                    i = j;
                    break;
                }

            if (i == -1)
                return null;
            // Throws ArgumentException when the priority page number is not in the page list.
            return _listOfPages[GetPageIndexFromPageNumber(_priorityPageList[i])];
        }

        /// <summary>
        /// Searches the page list, not the priority list, starting after the page numbered pageNr
        /// and wrapping round to end at that page itself. It returns the first page whose
        /// PagePriority is at least the minimum. The priority list only decides whether the search
        /// runs.
        /// </summary>
        public PageInfo GetNextPriorityPage(int pageNr, int minimumPriorityLevel)
        {
            if (_priorityPageList != null && _priorityPageList.Count > 0)
            {
                for (int i = 0; i < _listOfPages.Count; i++)
                    if (_listOfPages[i].PageNumber == pageNr)
                    {
                        // start loop counting matches since our current page
                        for (int x = i + 1; x < _listOfPages.Count; x++)
                        {
                            if (_listOfPages[x].PagePriority >= minimumPriorityLevel)
                                return _listOfPages[x];
                        }

                        // ok, we haven't found anything after our current start, 
                        // go to beginning...
                        for (int x = 0; x <= i; x++)
                        {
                            if (_listOfPages[x].PagePriority >= minimumPriorityLevel)
                                return _listOfPages[x];
                        }
                        return null;
                    }
            }
            return null;
        }

        /// <summary>
        /// Unlike most lookups here, a missing page throws ArgumentException instead of returning a
        /// sentinel.
        /// </summary>
        public int GetPageIndexFromPageNumber(int PageNr)
        {
            for (int i = 0; i < _listOfPages.Count; i++)
            {
                if (_listOfPages[i].PageNumber == PageNr)
                    return i;
            }

            throw new ArgumentException("Page Nr" + PageNr.ToString() + " not found!");
        }

        /// <summary>
        /// Returns 0 when no parameter has this ID.
        /// </summary>
        public byte GetParaNumber(int uniqueID)
        {
            for (int x = 0; x < _detParamList.Count; x++)
            {
                if (_detParamList[x].paramID == uniqueID)
                    return _detParamList[x].paramNr;
            }
            return 0;
        }

        /// <summary>
        /// Returns null when no parameter has this ID.
        /// </summary>
        public System.Type GetParamType(int uniqueID)
        {
            for (int x = 0; x < _detParamList.Count; x++)
            {
                if (_detParamList[x].paramID == uniqueID)
                    return _detParamList[x].dataType;
            }
            return null;
        }

        /// <summary>
        /// Returns UInt16.MaxValue, the same value as InvalidParamID, when no parameter has this
        /// page and parameter number.
        /// </summary>
        public UInt16 GetUniqueID(int pageNr, int paramNr)
        {
            for (int x = 0; x < _detParamList.Count; x++)
            {
                if (_detParamList[x].pageNr == pageNr && _detParamList[x].paramNr == paramNr)
                    return _detParamList[x].paramID;
            }
            return UInt16.MaxValue;
        }

        #region IEnumerable Members

        /// <summary>
        /// Enumerates the level-filtered list and chooses it on first use. This is the List's own
        /// enumerator, so adding parameters while enumerating makes the next MoveNext throw.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            if (_currentList == null)
                ChoseParamList(UserLevelManager.userLevel);
            return (_currentList as System.Collections.IEnumerable).GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Page info and parameter info may finish in either order; whichever arrives second turns
        /// the status into IsFull. HasPageInfo followed by HasParamInfo gives IsFull. Any other
        /// status simply overwrites the current one.
        /// </summary>
        internal void UpdateStatus(Status iniFileStatus)
        {
            switch (iniFileStatus)
            {
                case Status.HasPageInfo:
                    {
                        if (_iniFileStatus == Status.HasParamInfo)
                            _iniFileStatus = Status.IsFull;
                        else
                            _iniFileStatus = iniFileStatus;
                    }
                    break;
                case Status.HasParamInfo:
                    {
                        if (_iniFileStatus == Status.HasPageInfo)
                            _iniFileStatus = Status.IsFull;
                        else
                            _iniFileStatus = iniFileStatus;
                    }
                    break;
                default: _iniFileStatus = iniFileStatus; break;
            }

        }
        /// <summary>
        /// For every supported culture and every parameter, stores the name from Locale, or
        /// dp.ToString() when Locale has none, plus any enum texts. A pending cancellation ends the
        /// pass over parameters for the current culture.
        /// </summary>
        internal void ApplyLanguageResources(BackgroundWorker worker)
        {
            string locName;
            string[] tmpEnumNameArr;

            for (int x = 0; x < Protocol.supportedCultures.Length; x++)
            {
                foreach (DetParam dp in _detParamList)
                {
                    if (worker.CancellationPending == true)
                    {
                        break;
                    }
                    if ((locName = Locale.GetLocalizedName((UInt16)_family, dp.paramID)) != null)
                        _detParamLocale[x].AddLocalizedParamName(dp.paramID, locName);
                    else
                        _detParamLocale[x].AddLocalizedParamName(dp.paramID, dp.ToString());

                    if ((tmpEnumNameArr = Locale.GetEnumValues((UInt16)_family, dp.paramID)) != null)
                    {
                        _detParamLocale[x].AddLocalizedEnumValues(dp.paramID, tmpEnumNameArr);
                    }
                }
            }
        }

        /// <summary>
        /// True when some bit parameter whose bitSourceID belongs to this page sits on an expanded
        /// page. An out-of-range index gives false. An unknown page number from
        /// GetPageIndexFromPageNumber throws ArgumentException, which is not caught here.
        /// </summary>
        public bool DependentPageIsOpen(int PageIndex)
        {
            bool open = false;
            int page; // page number
            System.Collections.Generic.List<int> IDs = new System.Collections.Generic.List<int>();    // list of IDs belonging to page

            try
            {
                page = _listOfPages[PageIndex].PageNumber;
                foreach (DetParam dp in _detParamList)
                {
                    if (dp.pageNr == page)
                        IDs.Add(dp.paramID);
                }

                for (int x = 0; x < _detParamList.Count; x++)
                {
                    if (_detParamList[x].isBit && IDs.Contains(_detParamList[x].bitSourceID))
                    {
                        PageInfo lookAtPage = _listOfPages[GetPageIndexFromPageNumber(_detParamList[x].pageNr)];
                        if (lookAtPage.PageIsExpanded)
                        {
                            open = true;
                            break;
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException) { open = false; }
            return open;
        }

        /// <summary>
        /// Acts only on a detector whose PDID and family match this file. It builds one value
        /// object per parameter, keyed by ID, and one value page per distinct page number, then
        /// replaces the detector's dictionaries. Keys cannot repeat because AddParameter rejects
        /// duplicate IDs.
        /// </summary>
        public void InstantiateParamValueStructures(Detector det)
        {
            if (det.FWPDID == _PDID && det.BHFamily == _family)
            {
                System.Collections.Generic.Dictionary<int, DetParamValue> detParamValues = new System.Collections.Generic.Dictionary<int, DetParamValue>();
                System.Collections.Generic.Dictionary<int, DetParamValuePage> detParamValuePages = new System.Collections.Generic.Dictionary<int, DetParamValuePage>();
                foreach (DetParam dp in _detParamList)
                {
                    detParamValues.Add(dp.paramID, new DetParamValue(dp, det));
                    if (detParamValuePages.ContainsKey(dp.pageNr) == false)
                        detParamValuePages.Add(dp.pageNr, new DetParamValuePage(dp.pageNr, det, this));
                }
                det.DetParamValues = detParamValues;
                det.DetParamValuePages = detParamValuePages;
            }
        }

        /// <summary>
        /// Covers every detector on the port; detectors of another model are skipped by the match
        /// check.
        /// </summary>
        internal void InstantiateParamValueStructures(COMPort port)
        {
            foreach (Detector det in port)
                InstantiateParamValueStructures(det);
        }

        public override string ToString()
        {
            // Family is shown as two hex digits and PDID as four decimal digits. The entry count
            // is that of the level-filtered list, or 0 before a list is chosen.
            return string.Format("Family: {0:X2}, PDID: {1:D4}, Entries: {2:D4}, Status: {3}", Family, PDID, _currentList != null ? _currentList.Count : 0, IniFileStatus.ToString());
        }

    }
}
