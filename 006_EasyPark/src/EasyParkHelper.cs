/*
 * Sends parking-area registrations and sensor occupancy updates to a web service as hand-built
 * JSON POST requests, authenticating with HTTP Basic credentials held in static fields. Both
 * request methods read the shared Authorization field, which CreateAuthorization fills (directly
 * or from the credentials dialog in RegisterParkingArea), LoadAuthorization restores from
 * application settings, and SaveAuthorization or ClearAuthorization write back to those settings.
 * The two-argument RegisterParkingArea gathers country and city through a dialog and hands off to
 * the five-argument overload. ForwardStatus turns a sensor status update into an AddUpdateSensor
 * call. Identifiers pass through UnifyToCapitalHex, so they are sent upper-cased with one "0x"
 * prefix.
 */
using System;
using System.Text;

using System.IO;
using System.Net;
using System.Windows.Forms;

using LorbeTec;

namespace EasyPark
{
    public static class EasyParkHelper
    {
        public static readonly bool available = true;

        /// <summary>
        /// Base64 of "username:password", sent after "Basic " in every request; while it is still
        /// empty the header is just "Basic ".
        /// </summary>
        internal static String Authorization = String.Empty;
        internal static String Username = String.Empty;

        /// <summary>
        /// Each URL is the ServiceUrl setting with a relative path appended directly, so the
        /// setting must end with its own path separator.
        /// </summary>
        private static string registerParkingAreaURL { get { return Properties.Settings.Default.ServiceUrl + "register/parkingarea"; } }
        private static string getRegisteredParkingAreasURL { get { return Properties.Settings.Default.ServiceUrl + "parkingareas"; } }
        private static string updateAddPODURL { get { return Properties.Settings.Default.ServiceUrl + "import"; } }

        /// <summary>
        /// Returns "200" on an OK response, "StatusName:body" for any other status GetResponse
        /// returns without throwing, "400" when the user cancels after a 401, a retried call's
        /// result on Retry, and otherwise a status name or "417".
        /// </summary>
        public static string RegisterParkingArea(string country, string city, string zoneId, string locLat, string locLong)
        {
            // Set when the dialog credentials are not to be kept; the finally block then resets
            // the saved settings on every exit path, including the recursive retry.
            bool bOneShot = false;
            using (Credentials dlgCredentials = new Credentials())
            {
                dlgCredentials.Username = Properties.Settings.Default.Username;
                dlgCredentials.bPersistant = Properties.Settings.Default.Persistant;
                // A placeholder mask stands in for the stored password; the dialog's dirty flag
                // tells whether the user actually entered new credentials. If not, the existing
                // Authorization is reused.
                dlgCredentials.Password = "**********";

                if (dlgCredentials.ShowDialog() == System.Windows.Forms.DialogResult.OK
                 && dlgCredentials.dirty)
                {
                    CreateAuthorization(dlgCredentials.Username, dlgCredentials.Password);
                    Username = dlgCredentials.Username;
                    if (dlgCredentials.bPersistant) SaveAuthorization();
                    else bOneShot = true;
                }
            }
            
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(registerParkingAreaURL);

            // Values are inserted without escaping. For example, country "DE", city "Berlin",
            // zoneId "ab12", lat "52,5" and long "13,4" give {"country":
            // "DE","city":"Berlin","zoneId":"0xAB12","latitude":52.5,"longitude":13.4}.
            // Coordinates are unquoted numbers, so a decimal comma from the current culture is
            // turned into a dot.
            StringBuilder postBuilder = new StringBuilder(@"{""country"": """);
            postBuilder.Append(country);                      postBuilder.Append(@""",");
            postBuilder.Append(@"""city"":""");
            postBuilder.Append(city);                         postBuilder.Append(@""",");
            postBuilder.Append(@"""zoneId"":""");
            postBuilder.Append(UnifyToCapitalHex(zoneId));    postBuilder.Append(@""",");
            postBuilder.Append(@"""latitude"":");
            postBuilder.Append(locLat.Replace(',', '.'));     postBuilder.Append(@",");
            postBuilder.Append(@"""longitude"":");
            postBuilder.Append(locLong.Replace(',', '.'));
            postBuilder.Append(@"}");
            string post = postBuilder.ToString();

            webRequest.Method = "POST";
            webRequest.ContentType = "application/json; charset=utf-8";
            webRequest.Headers.Add("Authorization", "Basic " + Authorization);
            byte[] postBytes = Encoding.UTF8.GetBytes(post);
            // ContentLength must be the UTF-8 byte count, not the character count, because
            // non-ASCII city names take more than one byte per character.
            webRequest.ContentLength = postBytes.Length;
            Stream requestStream = null;
            HttpWebResponse webResponse = null;
            StreamReader responseReader = null;

            // A failure to write the body is only printed to the console; execution still moves on
            // to requesting the response.
            try
            {
                requestStream = webRequest.GetRequestStream();
                requestStream.Write(postBytes, 0, postBytes.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                if (requestStream != null)
                {
                    requestStream.Close();
                }
            }

            try
            {
                LogSystem.AddToLog(new LogEntry(
                    Severity.INFO_NOTETOSELF,
                    "EasyParkHelper.RegisterParkingArea",
                    post));
                // HttpWebRequest.GetResponse throws a WebException for 4xx and 5xx statuses, so
                // the non-OK branch below only sees statuses it returns normally, such as 201 or
                // 204.
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                LogSystem.AddToLog(new LogEntry(
                    Severity.INFO_NOTETOSELF,
                    "EasyParkHelper.RegisterParkingArea",
                    "Response = " + webResponse.StatusDescription));
                if (webResponse.StatusCode != HttpStatusCode.OK)
                {
                    responseReader = new StreamReader(webResponse.GetResponseStream());
                    string errorMsg = responseReader.ReadToEnd();
                    return (webResponse.StatusCode.ToString() + ":" + errorMsg);
                }
                else return ((int)HttpStatusCode.OK).ToString();
            }
            catch (Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(
                    Severity.ERROR_ANOMALY,
                    "EasyParkHelper.RegisterParkingArea",
                    "Exception = " + ex.Message));
                
                // A 401 is recognised by the "(401)" text in the WebException message. Retry calls
                // this method again, which shows the credentials dialog anew. Any other exception
                // falls through to the code after the finally block.
                if (ex.Message.Contains("(401)"))
                {
                    if (System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.RetryCancel) == DialogResult.Retry)
                    {
                        return RegisterParkingArea(country, city, zoneId, locLat, locLong);
                    }
                    else return ((int)HttpStatusCode.BadRequest).ToString();
                }
            }
            finally
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }

                if (responseReader != null)
                {
                    responseReader.Close();
                }

                if (bOneShot)
                {
                    ClearAuthorization();
                }

            }
            // If GetResponse threw, webResponse is still null and the result is "417"; a response
            // exists here only when the exception came after it was obtained.
            if (webResponse != null)
            {
                return webResponse.StatusCode.ToString();
            }
            return ((int)HttpStatusCode.ExpectationFailed).ToString();
        }

        /// <summary>
        /// Registers this SYRITIA-Prg. ParkingArea with the EasyPark Cloud
        /// </summary>
        /// <param name="SerialNumber">Uniquely defines the ParkingArea, i.e. SYRITIA-Program within the Application</param>
        /// <param name="center">Lat/Long of center of the parking Area: Not in SerialNumber</param>
        /// <returns>200 for success, 417 for failure</returns>
        public static string RegisterParkingArea(String SerialNumber, PointD center)
        {
            // Prefills the dialog with the normalised zone id and the centre point, with Y used as
            // latitude and X as longitude. SerialNumber is passed on raw because the overload
            // normalises it again, and a second pass leaves an already prefixed value unchanged.
            // Returns null when the dialog is cancelled.
            Registration reg = new Registration();
            reg.ZoneID = EasyParkHelper.UnifyToCapitalHex(SerialNumber);
            reg.Lat = center.Y.ToString();
            reg.Long = center.X.ToString();
            if (reg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return EasyParkHelper.RegisterParkingArea(reg.Country, reg.City, SerialNumber, reg.Lat, reg.Long);
            }
            else return null;
        }

        /// <summary>
        /// Posts one sensor record using the current Authorization without prompting. For example,
        /// lat "48,1", long "11,5", status "FREE", PODID "a1b2" and zoneId "ff" give
        /// {"latitude":48.1,"longitude":11.5,"status":"FREE","id":"0xA1B2","zoneId":"0xFF"}.
        /// Returns "200", "StatusName:body", or an exception message.
        /// </summary>
        public static string AddUpdateSensor(String zoneId, String PODID, String OccupancyStatus, String locLat, String locLong)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(updateAddPODURL);

            StringBuilder postBuilder1Row = new StringBuilder(@"{""latitude"":");
            postBuilder1Row.Append(locLat.Replace(',', '.'));       postBuilder1Row.Append(@",");
            postBuilder1Row.Append(@"""longitude"":");
            postBuilder1Row.Append(locLong.Replace(',', '.'));      postBuilder1Row.Append(@",");
            postBuilder1Row.Append(@"""status"":""");
            postBuilder1Row.Append(OccupancyStatus);                postBuilder1Row.Append(@""",");
            postBuilder1Row.Append(@"""id"":""");
            postBuilder1Row.Append(UnifyToCapitalHex(PODID));       postBuilder1Row.Append(@""",");
            postBuilder1Row.Append(@"""zoneId"":""");
            postBuilder1Row.Append(UnifyToCapitalHex(zoneId));      postBuilder1Row.Append(@"""}");

            string post = postBuilder1Row.ToString();

            webRequest.Method = "POST";
            webRequest.ContentType = "application/json; charset=utf-8";
            webRequest.Headers.Add("Authorization", "Basic " + Authorization);
            byte[] postBytes = Encoding.UTF8.GetBytes(post);
            webRequest.ContentLength = postBytes.Length;
            Stream requestStream = null;
            HttpWebResponse webResponse = null;
            StreamReader responseReader = null;

            try
            {
                requestStream = webRequest.GetRequestStream();
                requestStream.Write(postBytes, 0, postBytes.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                if (requestStream != null)
                {
                    requestStream.Close();
                }
            }
            try
            {
                LogSystem.AddToLog(new LogEntry(
                    Severity.INFO_NOTETOSELF,
                    "EasyParkHelper.AddUpdateSensor",
                    post));
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                LogSystem.AddToLog(new LogEntry(
                    Severity.INFO_NOTETOSELF,
                    "EasyParkHelper.AddUpdateSensor",
                    "Response: " + webResponse.StatusDescription));
                if (webResponse.StatusCode != HttpStatusCode.OK)
                {
                    responseReader = new StreamReader(webResponse.GetResponseStream());
                    string errorMsg = responseReader.ReadToEnd();
                    return (webResponse.StatusCode.ToString() + ":" + errorMsg);
                }
                else return ((int)HttpStatusCode.OK).ToString();
            }
            catch (Exception ex)
            {
                 LogSystem.AddToLog(new LogEntry(
                    Severity.ERROR_ANOMALY,
                    "EasyParkHelper.AddUpdateSensor",
                    "Exception: " + ex.Message));

               // Every failure, including a 401, comes back as the exception message string, with
               // no retry or credential prompt.
               return (ex.Message);
            }
            finally
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }

                if (responseReader != null)
                {
                    responseReader.Close();
                }
            }
        }


        /// <summary>
        /// Public entry for setting credentials in memory only; nothing is written to settings
        /// until SaveAuthorization is called.
        /// </summary>
        public static void Authorize(string username, string password)
        {
          CreateAuthorization(username, password);
        }
        /// <summary>
        /// For example, "user" and "pass" become "user:pass", which encodes to "dXNlcjpwYXNz".
        /// ASCII encoding replaces any non-ASCII character with '?' before Base64.
        /// </summary>
        internal static void CreateAuthorization(string username, string password)
        {
            //For basic Auth - Username:Password should be converted to Base64 string and then reappended as "Basic " + Base64String
            string StringToAuthorize = String.Format("{0}:{1}", username, password);
            byte[] toEncodeAsBytes = System.Text.ASCIIEncoding.ASCII.GetBytes(StringToAuthorize);
            string base64based = Convert.ToBase64String(toEncodeAsBytes);
            Username = String.Copy(username);
            Authorization = String.Copy(base64based);
        }

        public static void LoadAuthorization()
        {
            // Reload discards unsaved in-memory settings changes, so the fields receive the last
            // stored values.
            Properties.Settings.Default.Reload();
            Username = Properties.Settings.Default.Username;
            Authorization = Properties.Settings.Default.Authorization;
        }

        public static void SaveAuthorization()
        {
            Properties.Settings.Default.Username = Username;
            Properties.Settings.Default.Authorization = Authorization;
            // Marks the credentials as kept, so the next credentials dialog opens with the
            // persistence option set.
            Properties.Settings.Default.Persistant = true;
            Properties.Settings.Default.Save();
        }

        public static void ClearAuthorization()
        {
            // The "<Username>" text is what RegisterParkingArea prefills into the dialog after the
            // settings have been cleared.
            Properties.Settings.Default.Username = "<Username>";
            Properties.Settings.Default.Authorization = String.Empty;
            Properties.Settings.Default.Persistant = false;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Upper-cases the value, strips one leading "0X" and adds "0x". For example, "0xab"
        /// becomes "0XAB", then "AB", then "0xAB". An empty string yields "0x". Only one prefix is
        /// stripped, and the remaining characters are not checked to be hex.
        /// </summary>
        public static string UnifyToCapitalHex(string value)
        {
            string fTmp = value.ToUpper();
            if (fTmp.Length > 1 && fTmp[0] == '0' && fTmp[1] == 'X') fTmp = fTmp.Substring(2); // Strip down any 0X prefixes so as to not generate "0X0X..."
            return ("0x" + fTmp);
        }

        /// <summary>
        /// Event-handler shape; any sender that is not a CloudPOD is ignored. The zone id comes
        /// from the owner's serial number and the sensor id from its mac.
        /// </summary>
        public static void ForwardStatus(Object sender, TelmeTro.PODStatusByte update)
        {
 	        TelmeTro.CloudPOD pod = sender as TelmeTro.CloudPOD;
            if (pod != null)
            {
                string zoneId = EasyParkHelper.UnifyToCapitalHex(pod.owner.SerialNumber);
                string PODID  = EasyParkHelper.UnifyToCapitalHex(pod.mac);
                string OccupancyStatus = "DISABLED";
                // Availability is tested first, so an update that reports both available and
                // occupied is sent as FREE; one that reports neither is sent as DISABLED.
                if (update.IsAvailable)
                {
                    OccupancyStatus = "FREE";
                }
                else if (update.IsOccupied)
                {
                    OccupancyStatus = "OCCUPIED";
                }
                else OccupancyStatus = "DISABLED";

                try
                {
                    // Coordinates are formatted in the current culture; AddUpdateSensor then turns
                    // a decimal comma into a dot. The returned code is discarded, and the empty
                    // catch swallows any exception from building or sending the update.
                    string rc = AddUpdateSensor(zoneId, PODID, OccupancyStatus, pod.LatLongRot.Latitude.ToString(), pod.LatLongRot.Longitude.ToString());
                }
                catch (Exception) { }
            }
        }
    } // public static class EasyParkHelper
} // namespace EasyPark
