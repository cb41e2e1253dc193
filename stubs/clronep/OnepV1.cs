// Stand-in for the cloud's RPC client library "clronep" (not served by any package registry).
// Written from its callers in 001_TelmeTro: OnepV1(url, timeout) with read and wait, Result,
// EmptyOption and the two HTTP exceptions. One JSON call per request:
//   {"auth":{"cik":KEY},"calls":[{"id":1,"procedure":"read"|"wait","arguments":[RID,OPTIONS]}]}
// answered by [{"id":1,"status":"ok"|..., "result":...}].
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace clronep
{
    /// <summary>
    /// Outcome of one call: status OK with the JSON result as message, or FAIL with the server's
    /// status text (for example "expire" when a wait timed out) as message.
    /// </summary>
    public class Result
    {
        public const string OK = "ok";
        public const string FAIL = "fail";

        public string status;
        public string message;

        public Result(string status, string message)
        {
            this.status = status;
            this.message = message;
        }
    }

    /// <summary>No options: sent as {}.</summary>
    public sealed class EmptyOption
    {
        public static readonly EmptyOption Instance = new EmptyOption();
        private EmptyOption() { }
    }

    /// <summary>The request could not be sent or no answer came (no connection, timeout).</summary>
    public class HttpRPCRequestException : Exception
    {
        public HttpRPCRequestException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The server answered with an HTTP error or an answer that is not a call result.</summary>
    public class HttpRPCResponseException : Exception
    {
        public HttpRPCResponseException(string message, Exception inner) : base(message, inner) { }
    }

    public class OnepV1
    {
        readonly string _url;
        readonly int _timeout;

        /// <param name="url">RPC endpoint</param>
        /// <param name="timeout">HTTP timeout in milliseconds; a wait adds its own timeout to it</param>
        public OnepV1(string url, int timeout)
        {
            _url = url;
            _timeout = timeout;
        }

        /// <summary>Latest values of a resource; message is [[timestamp,value],...].</summary>
        public Result read(string cik, string rid, object options)
        {
            return call(cik, "read", rid, options, _timeout);
        }

        /// <summary>
        /// Waits up to options["timeout"] ms for a new value of a resource; message is
        /// [timestamp,value], or status FAIL with message "expire" when none came.
        /// </summary>
        public Result wait(string cik, string rid, Dictionary<string, object> options)
        {
            int waitMs = options != null && options.ContainsKey("timeout") ? Convert.ToInt32(options["timeout"]) : 0;
            return call(cik, "wait", rid, options, _timeout + waitMs);
        }

        Result call(string cik, string procedure, string rid, object options, int timeout)
        {
            var body = new JObject(
                new JProperty("auth", new JObject(new JProperty("cik", cik))),
                new JProperty("calls", new JArray(new JObject(
                    new JProperty("id", 1),
                    new JProperty("procedure", procedure),
                    new JProperty("arguments", new JArray(rid, options is EmptyOption || options == null ? new JObject() : JObject.FromObject(options)))))));
            string answer;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(_url);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                using (var s = request.GetRequestStream())
                    s.Write(bytes, 0, bytes.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    answer = reader.ReadToEnd();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                throw new HttpRPCResponseException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new HttpRPCRequestException(ex.Message, ex);
            }
            try
            {
                JToken first = JArray.Parse(answer)[0];
                string status = (string)first["status"];
                if (status == "ok")
                    return new Result(Result.OK, first["result"].ToString(Formatting.None));
                return new Result(Result.FAIL, status);
            }
            catch (Exception ex)
            {
                throw new HttpRPCResponseException("unexpected answer: " + answer, ex);
            }
        }
    }
}
