/*
 * Builds and checks access codes tied to one machine. A machine ID is the SHA-1 hash of the
 * computer name, user name and an Ethernet physical address, cut to four bytes. GetCode packs that
 * ID, an hour count and a user level into seven bytes and encrypts them with Triple DES. WorkWith
 * takes a hex key, decrypts its eight bytes and keeps them only when the first four match this
 * machine's ID; GetExpiration then reads the hour field from the kept bytes. GetSettingsValue
 * encrypts an expiry time and a level byte the same way.
 */
using System.IO;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System;
using System.Windows.Forms;
using System.Text;

namespace IxviRen
{
    public class ULTools
    {
        #region crypto stuff
        private SHA1Managed _shaM;

        /// <summary>
        /// Set by WorkWith only after a key decrypts and its first four bytes match the machine ID;
        /// while it is null, GetExpiration returns DateTime.MinValue.
        /// </summary>
        byte[] _decKey;

        /// <summary>
        /// 24-byte Triple DES key shared by EncloseWith and UnpackFrom; each access builds a new
        /// array.
        /// </summary>
        private byte[] baLong
        {
            get
            {
                return new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };//placeholder key
            }
        }
        /// <summary>
        /// 8-byte initialization vector paired with baLong; encrypting and decrypting must use the
        /// same pair to get the original bytes back.
        /// </summary>
        private byte[] baShort
        {
            get
            {
                return new byte[8] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };//placeholder IV
            }
        }
        #endregion

        /// <summary>
        /// Indexed by the low nibble of byte 6 of a decrypted key (see GetDuration). The entry -1
        /// maps to TimeSpan.MaxValue. Only codes 0 to 9 exist.
        /// </summary>
        private long[] _durationMinutes = new long[10] { 60, //one hour
                                        1 * 60 * 24,//1 day
                                        3 * 60 * 24,//3 days
                                        7 * 60 * 24,//1 week
                                        31 * 60 * 24,//1 month
                                        -1,//99 years
                                        62 * 60 * 24,//2 months
                                        92 * 60 * 24,//3 months
                                        183 * 60 * 24,//6 months
                                        365 * 60 * 24};//1 year

        /// <summary>
        /// Constructor initializes SHA
        /// </summary>
        public ULTools()
        {
            _shaM = new SHA1Managed();                    
        }

        /// <summary>
        /// Returns true only when stKey parses to exactly 8 bytes (16 hex characters), decrypts,
        /// and carries this machine's ID in its first four bytes. Any exception along the way, such
        /// as a null from the parse or decrypt step, gives false.
        /// </summary>
        public bool WorkWith(string stKey)
        {
            bool success = false;
            byte[] enclosedKey;
            byte[] decrypted;

            try
            {
                enclosedKey = StringHEXtoByteArray(stKey);
                if (enclosedKey.Length==8)
                {
                    decrypted = UnpackFrom(enclosedKey);

                    success = IDMatches(decrypted);
                    if (success)
                    {
                        _decKey = new byte[8];
                        Buffer.BlockCopy(decrypted, 0, _decKey, 0, 8);
                    }
                }
            }
            catch
            {
                return false;
            }

            return success;
        }

        public DateTime GetExpiration() 
        {           
            // The ID is checked again against the current machine values before the time field is
            // read.
            if ((_decKey != null) && (_decKey.Length == 8) && IDMatches(_decKey))
            {
                return GetTimeFromKey(_decKey);
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Reads the first 8 bytes big-endian: byte 0 fills bits 56 to 63 and byte 7 fills bits 0
        /// to 7, so {0,0,0,0,0,0,1,0} gives 256. Fewer than 8 bytes gives 0, and extra bytes are
        /// ignored. LongToByteArray does the reverse.
        /// </summary>
        public long ByteArrayToLong(byte[] p)
        {
            ulong rVal = 0;
            try
            {
                for (int i = 0; i < 8; i++)
                {
                    rVal = rVal + (((ulong)p[i]) << ((7 * 8) - 8 * i));
                }
            }
            catch (IndexOutOfRangeException)
            {
                return 0L;
            }
            return (long)rVal;
        }

        #region private funcs

        /// <summary>
        /// From an un-enclosed decrypted key, returns the time from the time storage field
        /// </summary>
        /// <param name="decKey"></param>
        /// <returns></returns>
        internal DateTime GetTimeFromKey(byte[] decKey)
        {
            // Bytes 4 and 5 form a big-endian hour count, e.g. 0x01,0x00 gives 256 hours; the
            // largest, 65535, is about 7.5 years after the start.
            int hours =((decKey[4]*256) + decKey[5]);   //time field is in hours elapsed since 1 Jan 2016   
            TimeSpan offset = new TimeSpan(hours, 0, 0);
            DateTime key = new DateTime(2016, 1, 1, 0, 0, 0, 0) + offset;
            return key;            
        }

        /// <summary>
        /// from an un-enclosed decKey, returns the duration in minutes
        /// </summary>
        /// <param name="decKey"></param>
        /// <returns></returns>
        internal TimeSpan GetDuration(byte []decKey)
        {
            TimeSpan ts;
            int durationCode, minutes;
            try
            {
                // Only the low four bits choose the duration; the high four bits carry the level
                // read by GetUserLevel. Codes 10 to 15 throw in the lookup and give a zero
                // TimeSpan.
                durationCode = decKey[6] & 0x0F;
                minutes = (int)_durationMinutes[durationCode];//look up the value for this code
            }
            catch (IndexOutOfRangeException)//no message of that type yet defined
            {
                return new TimeSpan(0, 0, 0);
            }
            if (minutes == -1)
            {
                ts = TimeSpan.MaxValue;
            }
            else
            {
                // e.g. code 3 gives 7*60*24 = 10080 minutes, one week.
                ts = new TimeSpan(0, minutes, 0);
            }

            return ts;                
        }

        public byte[] StringHEXtoByteArray(string hex)
        {
            // The array is sized from the string, but only eight hex pairs are parsed. A string
            // under 16 characters throws in the loop and returns null. A longer one leaves the
            // extra bytes zero, and WorkWith rejects that length.
            byte[] bData = new byte[(hex.Length + 1) / 2];//round it
            try
            {
                for (int i = 0; i < 8; i++)
                {                    
                    bData[i] = Convert.ToByte(hex.Substring(2*i, 2), 16);                    
                }
            }
            catch (Exception )
            {
                return null;
            }
            return bData;

        }

        public string ByteArrayToHexString(byte []ba)
        {
            string str = String.Empty;
            foreach (byte b in ba)
            {
                // Two uppercase hex digits per byte, e.g. {0x0A,0xFF} gives "0AFF".
                str += string.Format("{0:X2}", Convert.ToByte(b));
            }
            return str;        
        }

        public byte[] GetCode(UserLevel ul)
        {
            // Plain layout: bytes 0 to 3 hold the machine ID, 4 and 5 the big-endian hour count, 6
            // the level. These 7 bytes encrypt to one 8-byte block, the length WorkWith requires.
            byte[] baData = new byte[7];
            Buffer.BlockCopy(getHashedID(), 0, baData, 0, 4);

            //hours elapsed since 1 Jan 2016
            DateTime theStart = new DateTime(2016, 1, 1, 0, 0, 0, 0);
            TimeSpan deltaT = DateTime.Now - theStart;
            
            ushort HoursElapsed = 0;
            try
            {
                // The conversion rounds to the nearest hour and throws once the count passes
                // 65535, so no code is produced after that.
                HoursElapsed = Convert.ToUInt16(deltaT.TotalHours);                
            }
            catch (OverflowException)
            {
                return null;
            }

            baData[4] = (byte)(HoursElapsed >> 8);
            baData[5] = (byte)(HoursElapsed & 0xFF);           
            baData[6] = (byte)ul;//for this sofware version all we have is 0x00(regULAR),0x10(TECH),0x20(ENG), so this is satisfactory... 

            return EncloseWith(baData);//encrypt it             
        }

        internal UserLevel GetUserLevel(byte[] decKey)
        {
            UserLevel[] ul = new UserLevel[3];
            ul[0] = UserLevel.User;
            ul[1] = UserLevel.Technician;
            ul[2] = UserLevel.Engineer;
            
            UserLevel rVal = UserLevel.NotSet;
            try
            {
                // The high nibble picks the level: 0x00 gives User, 0x10 Technician, 0x20
                // Engineer. Values 3 to 15 fall outside the array and give NotSet.
                rVal = ul[decKey[6] >> 4];
            }
            catch (IndexOutOfRangeException)
            {
                return UserLevel.NotSet;
            }
            return rVal;
        }

        /// <summary>
        /// Compares only the first four bytes of key with the current machine hash.
        /// </summary>
        public bool IDMatches(byte[] key)
        {
            byte[] hashedID = getHashedID();
            for (int i = 0; i < 4; i++)
            {
                if (hashedID[i] != key[i])
                {
                    return false;
                }
            }
            return true;
        }

        internal byte[] EncloseWith(byte[] Data)
        {
            try
            {
                MemoryStream memStr = new MemoryStream();
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                // Uses the provider's default mode and padding, so output rounds up to whole
                // 8-byte blocks: 7 bytes give 8, and 9 give 16.
                CryptoStream encStream = new CryptoStream(memStr, tdes.CreateEncryptor(baLong, baShort), CryptoStreamMode.Write);

                encStream.Write(Data, 0, Data.Length);
                encStream.FlushFinalBlock();
                byte[] encryptedBin  = memStr.ToArray();

                encStream.Close();
                memStr.Close();
                return encryptedBin;
            }
            catch (CryptographicException)
            {
                return null;
            }        
        }

        internal byte[] UnpackFrom(byte[] Data)
        {
            try
            {
                MemoryStream memStr = new MemoryStream(Data);
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

                CryptoStream decStream = new CryptoStream(memStr, tdes.CreateDecryptor(baLong, baShort), CryptoStreamMode.Read);

                byte[] decBytes = new byte[Data.Length];
                // Padding is stripped on decryption, so the result can hold fewer meaningful bytes
                // than its length, with the rest left zero.
                decStream.Read(decBytes, 0, decBytes.Length);
                return decBytes;
            }
            catch (CryptographicException)
            {
                return null;
            }

        }

        internal byte[] LongToByteArray(long p)
        {
            byte[] rVal = new byte[8];
            ulong tVal = (ulong)p;
            for (int i = 0; i < 8; i++)
            {
                // i=0 puts the lowest byte at index 7, making the array big-endian to match
                // ByteArrayToLong.
                rVal[7-i] = (byte)(tVal >> (i * 8));//big endian. 
            }
            return rVal;
        }

        /// <summary>
        /// duration is in minutes: -1 gives DateTime.MaxValue and 0 gives DateTime.MinValue. The
        /// big-endian ToBinary form of the expiry plus the level byte make 9 bytes, which encrypt
        /// to 16.
        /// </summary>
        internal byte[] GetSettingsValue(int duration, byte newLevel)
        {
            DateTime newExpires;
            if (duration == -1)
            {
                newExpires = DateTime.MaxValue;
            }
            else if (duration == 0)
            {
                newExpires = DateTime.MinValue;
            }
            else
            {
                TimeSpan ts = new TimeSpan(0, duration, 0);
                newExpires = DateTime.Now + ts;
            }

            byte[] firstEightBytes = LongToByteArray(newExpires.ToBinary());
            byte[] newSettingsValue = new byte[firstEightBytes.Length + 1];
            Buffer.BlockCopy(firstEightBytes, 0, newSettingsValue, 0, firstEightBytes.Length);
            newSettingsValue[firstEightBytes.Length] = newLevel;
            return EncloseWith(newSettingsValue);
        }

        private string GetIDString()
        {
            string macAddr = string.Empty;
            NetworkInterface[] NICs = NetworkInterface.GetAllNetworkInterfaces();
            if (NICs == null || NICs.Length < 1)
            {
                macAddr = "no mac address found";
            }
            else
            {
                // Each Ethernet adapter overwrites the previous one, so the last one listed
                // supplies the address. If none is Ethernet, the string stays empty.
                foreach (NetworkInterface NIC in NICs)
                {
                    if (NIC.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        PhysicalAddress pa = NIC.GetPhysicalAddress();
                        macAddr = pa.ToString();
                    }
                }
            }
            return SystemInformation.ComputerName + SystemInformation.UserName + macAddr;
        }

        internal byte[] getHashedID()
        {
            byte[] key = new byte[4];
            // Bytes 2 to 5 of the 20-byte SHA-1 hash become the ID. Changing the computer name,
            // the user name or that adapter's address changes it.
            byte[] hash = _shaM.ComputeHash(new ASCIIEncoding().GetBytes(GetIDString()));
            Buffer.BlockCopy(hash, 2, key, 0, 4);            
            return key;
        }

        internal bool CompareBuffer(byte[] buf1, int start1, byte[] buf2, int start2, int count)
        {
            if ((buf1 == null) || (buf2 == null))
            {
                return false;
            }

            int i = 0;
            int minBufSize = 0;

            // The length limit ignores start1 and start2. For example, lengths 8 and 6 with count
            // 10 compare 6 bytes, and a count of 0 or less returns true.
            minBufSize = (buf1.Length < buf2.Length)?buf1.Length:buf2.Length;
            
            if (count < minBufSize)//this not needed, but i like the idea for now.
            {
                minBufSize = count;
            }
            for (i = 0; i < minBufSize; i++)
            {
                if (buf1[start1 + i] != buf2[start2 + i])
                {
                    return false;//a mismatch ...
                }
            }
            return true;
        }
        #endregion
    }
}
