using System;
using System.Net;
using LorbeTec;

namespace TelmeTro
{
    /// <summary>
    /// The device side of the cloud (Data API): a base station activates itself with vendor,
    /// model and serial number and then reads and writes its dataports by alias with the key it
    /// got. Answers: read gives "alias=value" (empty when there is no value), write gives "",
    /// and a refused key gives "unauthorized". A request that fails to connect is tried again up
    /// to the given number of times.
    /// </summary>
    public class HttpDataAPI
    {
        private string _url;
        private int _retries;

        /// <param name="url">the alias endpoint, e.g. https://host/api:v1/stack/alias</param>
        public HttpDataAPI(string url, int retries)
        {
            _url = url;
            _retries = retries;
        }

        /// <summary>
        /// Returns the key of the activated device, or null when the cloud refuses or can't be
        /// reached (the base station's timer tries again later).
        /// </summary>
        public string activate(string vendor, string model, string sn)
        {
            Uri uri = new Uri(_url);
            string body = "vendor=" + Uri.EscapeDataString(vendor) + "&model=" + Uri.EscapeDataString(model) + "&sn=" + Uri.EscapeDataString(sn);
            string answer;
            try
            {
                answer = Send(uri.GetLeftPart(UriPartial.Authority) + "/provision/activate", "POST", null, body);
            }
            catch (WebException)
            {
                return null;
            }
            return answer == "unauthorized" ? null : answer;
        }

        public string read(string cik, string alias)
        {
            return Decode(Send(_url + "?" + Uri.EscapeDataString(alias), "GET", cik, null));
        }

        public string write(string cik, string alias, string value)
        {
            return Send(_url, "POST", cik, Uri.EscapeDataString(alias) + "=" + Uri.EscapeDataString(value));
        }

        /// <summary>Writes value to writeAlias, then reads readAlias, in one request.</summary>
        public string readWrite(string cik, string writeAlias, string value, string readAlias)
        {
            return Decode(Send(_url + "?" + Uri.EscapeDataString(readAlias), "POST", cik, Uri.EscapeDataString(writeAlias) + "=" + Uri.EscapeDataString(value)));
        }

        static string Decode(string answer)
        {
            return answer == "unauthorized" ? answer : Uri.UnescapeDataString(answer.Replace('+', ' '));
        }

        string Send(string url, string method, string cik, string body)
        {
            for (int attempt = 0; ; attempt++)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                if (cik != null)
                    request.Headers["X-Exosite-CIK"] = cik;
                try
                {
                    return HttpHelper.Exchange(request, body, "application/x-www-form-urlencoded; charset=utf-8");
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    HttpStatusCode code = ((HttpWebResponse)ex.Response).StatusCode;
                    if (code == HttpStatusCode.Unauthorized || code == HttpStatusCode.Forbidden || code == HttpStatusCode.Conflict)
                        return "unauthorized";
                    throw;
                }
                catch (WebException ex)
                {
                    LogSystem.AddToLog(new LogEntry(Severity.ModerateError, "HttpDataAPI", url + ": " + ex.Message));
                    if (attempt + 1 >= _retries)
                        throw;
                }
            }
        }
    }
}
