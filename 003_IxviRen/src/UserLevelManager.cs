using System;
using System.Threading;

using System.Management;
using System.Security.Cryptography;

namespace IxviRen
{
    /// <summary>
    /// Contains methods to check and decode a key to log into technician and engineer levels,
    /// and parameter access rights per level.
    /// </summary>
    public sealed class UserLevelManager
    {
        /// <summary>
        /// Stored form of the technician key as produced by the packing step; null once it has
        /// expired or been replaced, all zeros after DeleteKeys.
        /// </summary>
        byte[] _techKey;
        byte[] _engKey;

        /// <summary>
        /// One-shot timer that reloads the keys when the current level's expiry time is reached.
        /// </summary>
        Timer _timer;

        ULTools _tools;

        /// <summary>
        /// Returns the internal array itself, so callers can change what Load later reads.
        /// </summary>
        public byte[] TechKey { get { return _techKey; } }
        public byte[] EngKey  { get { return _engKey; } }

        enum ReadWrite : int
        {
            Read = 0,
            ReadWrite = 1
        }

        /// <summary>
        /// Static, so every instance shares one current level, and Check reads the value last set
        /// by any instance.
        /// </summary>
        UserLevel _lastUserLevel;
        static UserLevel _userLevel;

        /// <summary>
        /// Identifies if the User is logged in as Technician, Engineer or None.
        /// </summary>
        public static UserLevel userLevel { get { return _userLevel; } }

        /// <summary>
        /// Indexed by level: 0 for User/NotSet, 1 for Technician, 2 for Engineer. A show mask
        /// covers both bits of a level, so an edit bit also grants visibility.
        /// </summary>
        byte[] _ShowMasks = new byte[] { 0x03, 0x0C, 0x30 };
        /// <summary>
        /// Edit rights need the lower bit of each pair, so a permission of 0x08 lets a technician
        /// see a parameter but not edit it.
        /// </summary>
        byte[] _EditMasks = new byte[] { 0x01, 0x04, 0x10 };

        //           | stdKey     bits 0 and 1
        // Visible   | techKey    bits 2 and 3
        //           | engKey     bits 4 and 5

        //           | stdKey     bit  0
        // ReadWrite | techKey    bit  2
        //           | engKey     bit  4

        public event UserLevelChangedDelegate UserLevelChanged;
        public delegate void UserLevelChangedDelegate(object o, UserLevel newLevel);

        public event KeysChangedDelegate KeysChanged;
        public delegate void KeysChangedDelegate(object o, byte[][] keys);

        public event EngineeringKeyExpiredDelegate EngineeringKeyExpired;
        public delegate void EngineeringKeyExpiredDelegate(object o);

        public event TechnicianKeyExpiredDelegate TechnicianKeyExpired;
        public delegate void TechnicianKeyExpiredDelegate(object o);

        /// <summary>
        /// Initializes an instance of the UserLevelManager.
        /// </summary>
        /// <param name="TechnicianKey">Decrypted technician key (never shown to the outside world).</param>
        /// <param name="EngineerKey">Decrypted engineer key (never shown to the outside world).</param>
        internal UserLevelManager(byte[] TechnicianKey, byte[] EngineerKey)
        {
            _techKey = TechnicianKey;
            _engKey = EngineerKey;

            try
            {
                _tools = new ULTools();
            }
            catch (InvalidOperationException)
            {
                throw new ELRIVANException("unable to instantiate enc/dec-tools");
            }
            
            // Created stopped with infinite due time and period; SetTimer arms it for a single
            // shot.
            _timer = new System.Threading.Timer(new TimerCallback(this.UserLevelExpired), null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            // Must run after the timer exists, because Load may call SetTimer.
            Load();
        }

        /// <summary>
        /// Timer callback on a thread-pool thread, so the events raised by Load arrive off the UI
        /// thread.
        /// </summary>
        private void UserLevelExpired(Object target)
        {
            Load();
        }

        public bool CanShowParameter(int permission)
        {
            return Check(permission, ReadWrite.Read);
        }

        public bool CanShowParameter(DetParam dp)
        {
            return Check(dp.Permission, ReadWrite.Read);
        }

        public bool CanEditParameter(int permission)
        {
            return Check(permission, ReadWrite.ReadWrite);
        }

        public bool CanEditParameter(DetParam dp)
        {
            return Check(dp.Permission, ReadWrite.ReadWrite);
        }

        /// <summary>
        /// The page is visible when at least one parameter is readable at the current level. It
        /// returns false when inifile is null, even though inifile is not otherwise used.
        /// </summary>
        public bool PageHasVisibleParameters(PageInfo pi, IniFile inifile)
        {
            bool pageIsVisible = false;

            if(inifile != null)
                foreach (DetParam dp in pi)
                    if (Check(dp.Permission, ReadWrite.Read))
                    { pageIsVisible = true; break; }

            return pageIsVisible;
        }

        /// <summary>
        /// Any level other than Technician or Engineer falls through to the standard mask. A level
        /// is checked only against its own bits, so engineer bits do not imply technician rights.
        /// </summary>
        private bool Check(int permission, ReadWrite requestType)
        {
            bool canDo = false;

            byte[] masks;

            if (requestType == ReadWrite.ReadWrite)
                masks = _EditMasks;
            else //ReadOnly permission (for censuses etc.
                masks = _ShowMasks;

            switch (_userLevel)
            {
                case UserLevel.Technician:

                    // With permission 0x0C and Technician, 0x0C & 0x0C gives a visible result and
                    // 0x0C & 0x04 an editable one.
                    canDo = ((permission & masks[1]) > 0);
                    break;

                case UserLevel.Engineer:
                    
                    canDo = ((permission & masks[2]) > 0);
                    break;
                    
                case UserLevel.User:
                case UserLevel.NotSet:
                default:

                    canDo = ((permission & masks[0]) > 0);
                    
                    break;
            }

            return canDo;
        }

        /// <summary>
        /// Builds the 15-byte record: 6 bytes from the decrypted key, then the 8-byte binary expiry
        /// time, then the level byte. The record is packed and becomes the key for that level.
        /// </summary>
        private void Store(TimeSpan accessDuration, UserLevel grantedUL, byte[] decryptedKey)
        {
            byte[] buf = new byte[15];
            bool oldUserLevelRetained = false;

            // Despite the name, this flag is true when the level will change, and it decides
            // whether UserLevelChanged fires.
            if (grantedUL != _userLevel)
                oldUserLevelRetained = true;

            // Both keys are cleared first, so granting one level drops the other level's key.
            _techKey = null;
            _engKey = null;

            _userLevel = UserLevel.User;

            // only technician and engineer keys (and stuff)
            if ((byte)grantedUL > 161)
            {
                // store decrypted sig (16 bytes - first 6 are encrypted...)
                Buffer.BlockCopy(decryptedKey, 0, buf, 0, 6);

                DateTime expire;
                // store expiration time...
                try
                {
                    // DateTime addition throws ArgumentOutOfRangeException past the year 9999, so
                    // an over-long duration becomes MaxValue.
                    expire = DateTime.Now + accessDuration;
                }
                catch (ArgumentOutOfRangeException)
                {
                    expire = DateTime.MaxValue;
                }

                // save expiration time to array
                // and encrypt it...
                Int64 valid = expire.ToBinary();
                byte[] conv = _tools.LongToByteArray(valid);
                
                // componse biary string to 'encrypt' in the end
                Buffer.BlockCopy(conv, 0, buf, 6, 8);

                // store permission level in temporary string
                buf[14] = (byte)grantedUL;

                // encrypt all in one string
                byte[] packed = _tools.EncloseWith(buf);

                // fetch / store...
                if (grantedUL == UserLevel.Technician)
                {
                    _techKey = packed;
                    _userLevel = UserLevel.Technician;
                }
                else if (grantedUL == UserLevel.Engineer)
                {
                    _engKey = packed;
                    _userLevel = UserLevel.Engineer;
                }

                // The remaining time is far beyond Int32 milliseconds here, so SetTimer falls back
                // to a one-day recheck.
                SetTimer(expire);
            }
            else
            {
                // For a level at or below the threshold both keys become zero arrays, and the
                // level stays User.
                _techKey = new byte[16];
                _engKey = new byte[16];

                _userLevel = UserLevel.User;
            }

            if (oldUserLevelRetained)
                if (UserLevelChanged != null)
                    UserLevelChanged(this, _userLevel);

            if(KeysChanged != null)
                KeysChanged(this, new byte[][]{_techKey, _engKey});

        }

        /// <summary>
        /// The hex string is converted to bytes; the result is then handled like the byte[]
        /// overload.
        /// </summary>
        public bool ApplyKey(string stKey)
        {
            byte[] key = _tools.StringHEXtoByteArray(stKey);
            return ApplyKeyP(key);
        }

        public bool ApplyKey(byte[] key)
        {
            return ApplyKeyP(key);
        }

        /// <summary>
        /// Returns true only when the key decodes, matches this machine's ID and has not expired.
        /// An expired key raises the expiry event for its level and leaves the current state
        /// unchanged.
        /// </summary>
        private bool ApplyKeyP(byte[] key)
        {
            byte[] decryptedKey;
            bool keyAppliedSuccessfully = false;

            if (key != null)
            {
                decryptedKey = _tools.UnpackFrom(key);

                if (decryptedKey != null)
                {
                    DateTime expire = _tools.GetTimeFromKey(decryptedKey);
                    TimeSpan duration = _tools.GetDuration(decryptedKey);
                    UserLevel ul = _tools.GetUserLevel(decryptedKey);

                    if (_tools.IDMatches(decryptedKey))
                    {
                        try
                        {
                            // The key counts as expired when its time stamp plus its duration lies
                            // before now.
                            if (expire + duration < DateTime.Now)
                            {
                                if (ul == UserLevel.Engineer)
                                    if (EngineeringKeyExpired != null)
                                        EngineeringKeyExpired(this);

                                if (ul == UserLevel.Technician)
                                    if (TechnicianKeyExpired != null)
                                        TechnicianKeyExpired(this);
                            }
                            else
                            {
                                Store(duration, ul, decryptedKey);
                                keyAppliedSuccessfully = true;
                            }
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            Store(duration, ul, decryptedKey);
                            keyAppliedSuccessfully = true;
                        }
                    }
                }
                //else do nothing
            }

            return keyAppliedSuccessfully;
        }

        /// <summary>
        /// Deletes any knowledge of keys and valid user level (user level turns to User).
        /// </summary>
        public void DeleteKeys()
        {
            // UserLevelChanged fires only if the level was something other than User.
            bool toNotify = !(_userLevel == UserLevel.User);

            // Zero-filled arrays rather than null, so listeners for KeysChanged get arrays of
            // length 16.
            _techKey = new byte[16];
            _engKey = new byte[16];

            _userLevel = UserLevel.User;

            if(toNotify)
                if (UserLevelChanged != null)
                    UserLevelChanged(this, _userLevel);

            if (KeysChanged != null)
                KeysChanged(this, new byte[][] { _techKey, _engKey });
        }

        /// <summary>
        /// Re-derives the level from the stored keys. Engineer is checked first, and technician is
        /// granted only when engineer is not active. On every call the level starts at User.
        /// </summary>
        private void Load()
        {
            byte[] engDec = null;
            byte[] tchDec = null;

            // This buffer first receives the ID bytes, then the 8 expiry bytes overwrite it.
            byte[] discard     = new byte[8];
            byte[] discardTech = new byte[8];

            DateTime expire;
            DateTime expireTech;

            byte[] hashedID = null;

            byte[] eKey = _engKey;
            byte[] tKey = _techKey;

            _userLevel = UserLevel.User;

            bool informAboutExpiration = false;

            // ENGINEER
            
            if (eKey != null)
            {   
                hashedID = _tools.getHashedID();
                engDec = _tools.UnpackFrom(eKey);
            }

            if (engDec != null)
            {
                // unique ID of this site
                Buffer.BlockCopy(engDec, 0, discard, 0, 6); // unique ID of this PC...

                // The engineer key must match the first 6 bytes of this machine's hashed ID.
                if (_tools.CompareBuffer(engDec, 0, hashedID, 0, 6))
                {
                    Buffer.BlockCopy(engDec, 6, discard, 0, 8); // expiration time...

                    Int64 intRead = _tools.ByteArrayToLong(discard);
                    expire = DateTime.FromBinary(intRead);

                    // now check validity...
                    if (engDec[14] == 0xE7) // engineer!
                    {
                        if (expire > DateTime.Now)
                        {
                            // engineer level is valid...
                            _userLevel = UserLevel.Engineer;
                            // Arms the timer for the engineer expiry; Load runs again when it
                            // fires.
                            SetTimer(expire);
                        }
                        else
                        {
                            //engineering key has expired!
                            _engKey = null;
                            informAboutExpiration = true;

                            if(EngineeringKeyExpired != null)
                                EngineeringKeyExpired(this);
                        }
                    }
                }
            }

            // TECHUSIAN
            if (tKey != null)
            {
                // The hashed ID is fetched again, because the engineer branch may not have run.
                hashedID = _tools.getHashedID();
                tchDec = _tools.UnpackFrom(tKey);
            }

            if (tchDec != null)
            {
                Buffer.BlockCopy(tchDec, 6, discardTech, 0, 8); // expiration time...
                    
                // now check validity...
                if (_tools.CompareBuffer(tchDec, 0, hashedID, 0, 4)) 
                {   // allow different ID when driver
                    // compare ID only in 4 byte (hole only in ExactReports because of missing machine ID)
                    // convert to 64Bit value...

                    Int64 intRead = _tools.ByteArrayToLong(discardTech);
                    expireTech = DateTime.FromBinary(intRead);
                        
                    if (_userLevel != UserLevel.Engineer)
                    {   // only give technician privileges if engineer is not logged in...
                        if (tchDec[14] == 0xC5) // the technician!
                        {
                            if (expireTech > DateTime.Now)
                            {
                                // technician level is valid...
                                _userLevel = UserLevel.Technician;
                                SetTimer(expireTech);
                            }
                            else
                            {
                                // technician key has expired!!!
                                _techKey = null;
                                informAboutExpiration = true;

                                if (TechnicianKeyExpired != null)
                                    TechnicianKeyExpired(this);
                            }
                        }
                    }
                }
            }

            // The level-change event is raised only on expiry, not when a valid level is restored.
            if(informAboutExpiration)
                if (UserLevelChanged != null)
                    UserLevelChanged(this, _userLevel);

            if (KeysChanged != null)
                KeysChanged(this, new byte[][] { _techKey, _engKey });

        }

        /// <summary>
        /// Arms a one-shot timer for the expiry time. Values Change rejects, such as a time already
        /// passed or a value too large for the timer, land in the catch and give a one-day recheck.
        /// </summary>
        private void SetTimer(DateTime expiration)
        {
            TimeSpan difference = expiration - DateTime.Now;
            try
            {
                double interval = Convert.ToDouble(difference.TotalMilliseconds);
                _timer.Change(Convert.ToInt64(interval), System.Threading.Timeout.Infinite);
            }
            catch (ArgumentOutOfRangeException)
            {
                _timer.Change(Convert.ToInt64(TimeSpan.FromDays(1).TotalMilliseconds), System.Threading.Timeout.Infinite);
            }
        }
    }
}
