using System;
using System.Collections;
using System.Collections.Generic;

namespace IxviRen
{
    /// <summary>
    /// User friendly page information.
    /// </summary>
    [Serializable()]
    public class PageInfo : IEnumerable
    {
        private int _pageNumber;       // ugly pagenumber for addressing

        /// <summary>
        /// Bits 0 and 1 give a priority from 0 to 3. The setters below clear bits with 255-mask, so
        /// any bits above 7 are cleared too.
        /// </summary>
        private int _attribute;        // Bitfield: 
                                       // 0: Priority of page: LSB
                                       // 1: Priority of page: MSB
                                       // 2: Page is expanded (used by CursesDetsoft)
                                       // 3: Page is Debug extension (used by CursesDetsoft)

        private int _pageUniqueID;     // A unique identifier for this page. The identifier is definied in
                                       // the [PAGEINFO...] section in the IniFiles.

        private int _numOfParamsOnPage;// Numbers of parameters on this page    

        private string _nameOfPage;    // Name of the page that will be shown to the user earlier than 
                                       // the pagenumber.

        private List<DetParam> _detParamList;

        /// <summary>
        /// A parameter goes into every list whose read flag it has, so the lists can overlap.
        /// </summary>
        private List<DetParam> _detParamListEngineer;
        private List<DetParam> _detParamListTech;
        private List<DetParam> _detParamListUser;

        private List<DetParam> _currentList;

        /// <summary>
        /// Starts at Engineer and drops to Technician or User as parameters readable at those
        /// levels are added. HasVisibleParameters compares the current level against it.
        /// </summary>
        private UserLevel _userLevelForLeastRestrictiveParameter;

        /// <summary>
        /// The manager is not serialized, so after deserialization PrepareDeserializedPageInfo must
        /// be called to subscribe again.
        /// </summary>
        [NonSerialized()]
        private UserLevelManager _ulm;

        [NonSerialized()]
        private UserLevelManager.UserLevelChangedDelegate _levelHandler;

        internal bool Poll;

        public bool HasVisibleParameters
        {
            get
            {
                return (UserLevelManager.userLevel >= _userLevelForLeastRestrictiveParameter);
            }
        }

        public int PageNumber
        {
            get { return _pageNumber; }
            set { _pageNumber = value; }
        }

        public int PageUniqueID
        {
            get { return _pageUniqueID; }
            set { _pageUniqueID = value; }
        }

        public int NumOfParamsOnPage
        {
            get { return _numOfParamsOnPage; }
            set { _numOfParamsOnPage = value; }
        }

        public int Attribute
        {
            get { return _attribute; }
            set { _attribute = value; }
        }

        public List<DetParam> ParamsOnPage
        {
            get { return _currentList; }
        }

        public bool PageIsExpanded
        {
            get { return ((_attribute & 4) == 4); }
            set
            {
                if (value)
                {
                    _attribute |= 4;
                }
                else
                {
                    _attribute &= (255-4);
                }
            }
        }

        public bool PageIsDebugExtension
        {
            get { return ((_attribute & 8) == 8); }
            set
            {
                if (value)
                {
                    _attribute |= 8;
                }
                else
                {
                    _attribute &= (255-8);
                }
            }
        }

        public int PagePriority
        {
            get
            {
                int priority = 0;

                if ((_attribute & 1) == 1)
                    priority++;
                if ((_attribute & 2) == 2)
                    priority += 2;

                return (priority);
            }
            set
            {
                if ((value & 1) == 1)
                {
                    _attribute |= 1;
                }
                else
                {
                    _attribute &= (255 - 1);
                }
                if ((value & 2) == 2)
                {
                    _attribute |= 2;
                }
                else
                {
                    _attribute &= (255 - 2);
                }
            }
        }

        public string NameOfPage
        {
            set { _nameOfPage = value; }
        }

        /// <summary>
        /// Empty Constructor
        /// </summary>
        public PageInfo()
        {
            _nameOfPage = "No Name";
            _pageNumber = 0;
            _attribute = 0;
            _pageUniqueID = 0;
            _attribute = 0;
            _detParamList = new List<DetParam>();

            _detParamListEngineer = new List<DetParam>();
            _detParamListTech = new List<DetParam>();
            _detParamListUser = new List<DetParam>();

            // Starts on the User list until ChoseParamList is called.
            _currentList = _detParamListUser;
            _userLevelForLeastRestrictiveParameter = UserLevel.Engineer;

            // Get access to UserLevelManager to register for userlevel change events
            _ulm = SelbeFenLib.GetSelbeFenLib().GetUserLevelManager();
            // Register event
            _levelHandler = WeakUserLevelHandler.For(this, (page, o, newLevel) => page.userLevelManager_UserLevelChanged(o, newLevel));
            _ulm.UserLevelChanged += _levelHandler;

            Poll = false;
        }

        /// <summary>
        /// Call once after deserialization. A second call would subscribe twice.
        /// </summary>
        public void PrepareDeserializedPageInfo()
        {
            // Get access to UserLevelManager to register for userlevel change events
            _ulm = SelbeFenLib.GetSelbeFenLib().GetUserLevelManager();
            // Register event
            _levelHandler = WeakUserLevelHandler.For(this, (page, o, newLevel) => page.userLevelManager_UserLevelChanged(o, newLevel));
            _ulm.UserLevelChanged += _levelHandler;

            ChoseParamList(UserLevelManager.userLevel);
        }

        internal void PrepareLoadedPageInfo()
        {
            ChoseParamList(UserLevelManager.userLevel);
        }

        void userLevelManager_UserLevelChanged(object o, UserLevel newLevel)
        {
            ChoseParamList(newLevel);
        }

        /// <summary>
        /// Primary Constructor
        /// </summary>
        /// <param name="Number"></param>
        public PageInfo(int Number)
            : this()
        {
            _pageNumber = Number;
        }

        public override string ToString()
        {
            return (_nameOfPage);
        }

        internal void AddDetParamToList(DetParam dp)
        {
            // Not adding a parameter to the lists a second time.
            if (!_detParamList.Contains(dp))
            {
                _detParamList.Add(dp);

                // Add a parameter to the parameter list of the engineers that overview all paramters in this page
                if (dp.AccessDevR)
                {
                    _detParamListEngineer.Add(dp);
                }
                
                // Add a parameter to the parameter list of the technicians that overview all paramters in this page
                if (dp.AccessTechR)
                {
                    _detParamListTech.Add(dp);
                    if (this._userLevelForLeastRestrictiveParameter == UserLevel.Engineer)
                    {
                        this._userLevelForLeastRestrictiveParameter = UserLevel.Technician;
                    }
                }
                
                // Add a parameter to the parameter list of the customer that overview all paramters in this page
                if (dp.AccessCustomerR)
                {
                    _detParamListUser.Add(dp);
                    // User is the least restrictive level, so it overrides Technician.
                    if (this._userLevelForLeastRestrictiveParameter != UserLevel.User)
                    {
                        this._userLevelForLeastRestrictiveParameter = UserLevel.User;
                    }
                }
            }
        }

        public void UpdateList(UserLevelManager ulm)
        {
            if (ulm != null)
            {
                ChoseParamList(UserLevelManager.userLevel);
            }
        }

        private void ChoseParamList(UserLevel ul)
        {
            // Switches on the static level, not on the argument, so events and direct calls both
            // reflect the current global level.
            switch (UserLevelManager.userLevel)
            {
                case UserLevel.Engineer:
                    _currentList = _detParamListEngineer;
                    break;
                case UserLevel.Technician:
                    _currentList = _detParamListTech;
                    break;
                default:
                    _currentList = _detParamListUser;
                    break;
            }
            System.Collections.IEnumerator myEnumerator = _currentList.GetEnumerator();

            if (myEnumerator != null)
            {
                myEnumerator.Reset();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _currentList.GetEnumerator();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~PageInfo()
        {
            // The finalizer runs on the finalizer thread and may reach the library singleton.
            // Removing the handler needs the same manager that was subscribed to.
            if (_ulm == null)
            {
                _ulm = SelbeFenLib.GetSelbeFenLib().GetUserLevelManager();
            }
            // DeRegister event
            _ulm.UserLevelChanged -= _levelHandler;
        }
    }
}
