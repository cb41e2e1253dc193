using System;
using System.IO;
using System.Net;
using System.Text;
using LorbeTec;

namespace TelmeTro
{
    /// <summary>
    /// Sends the requests of the Portals API. Every request carries the portal sign-in that
    /// CloudSingleton.SignIn stored. A refused or failed request is logged and its WebException
    /// passed on; a DELETE hands back the server's answer, whatever its status.
    /// </summary>
    public static class HttpHelper
    {
        internal static string UserName;
        internal static string Password;

        static void SignIn(HttpWebRequest request, string method)
        {
            request.Method = method;
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password));
        }

        static string Send(HttpWebRequest request, string method, string content)
        {
            SignIn(request, method);
            try
            {
                return Exchange(request, content, "application/json; charset=utf-8");
            }
            catch (WebException ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.FAIL, "HttpHelper", method + " " + request.RequestUri + ": " + ex.Message));
                throw;
            }
        }

        /// <summary>Sends the body (if any) as UTF-8 of the given type and returns the answer's text.</summary>
        internal static string Exchange(HttpWebRequest request, string body, string contentType)
        {
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentType = contentType;
                using (Stream s = request.GetRequestStream())
                    s.Write(bytes, 0, bytes.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public static string GetResponseFromHttpGet(HttpWebRequest request)
        {
            return Send(request, "GET", null);
        }

        public static string GetResponseFromHttpPost(HttpWebRequest request, string content)
        {
            return Send(request, "POST", content);
        }

        public static string GetResponseFromHttpPut(HttpWebRequest request, string content)
        {
            return Send(request, "PUT", content);
        }

        public static HttpWebResponse GetResponseFromHttpDelete(HttpWebRequest request)
        {
            SignIn(request, "DELETE");
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                LogSystem.AddToLog(new LogEntry(Severity.FAIL, "HttpHelper", "DELETE " + request.RequestUri + ": " + ex.Message));
                return (HttpWebResponse)ex.Response;
            }
        }
    }
}
