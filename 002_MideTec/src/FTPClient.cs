using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace MideTec
{
    /// <summary>
    /// Lists and uploads firmware files on the firmware FTP server, below the root URL given to
    /// the constructor (for example "ftp://host"). Paths are "/dir/sub" or "" for the root.
    /// </summary>
    public class FTPClient
    {
        private readonly string _rootUrl;
        private readonly NetworkCredential _credentials;
        private readonly bool _enableSsl;

        public FTPClient(string rootUrl, string username, string password, bool enableSsl)
        {
            _rootUrl = rootUrl.TrimEnd('/');
            _credentials = new NetworkCredential(username, password);
            _enableSsl = enableSsl;
        }

        public List<string> DirectoryListing()
        {
            return DirectoryListing(string.Empty);
        }

        /// <summary>
        /// Names of the entries in the folder; throws WebException when the login or the folder
        /// is refused.
        /// </summary>
        public List<string> DirectoryListing(string path)
        {
            var result = new List<string>();
            FtpWebRequest request = CreateRequest(path + "/", WebRequestMethods.Ftp.ListDirectory);
            using (var response = (FtpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0)
                        result.Add(line);
                }
            }
            return result;
        }

        public void UploadFile(string localFile, string remotePath)
        {
            FtpWebRequest request = CreateRequest(remotePath, WebRequestMethods.Ftp.UploadFile);
            byte[] content = File.ReadAllBytes(localFile);
            request.ContentLength = content.Length;
            using (Stream s = request.GetRequestStream())
            {
                s.Write(content, 0, content.Length);
            }
            using (request.GetResponse()) { }
        }

        private FtpWebRequest CreateRequest(string path, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(_rootUrl + path);
            request.Method = method;
            request.Credentials = _credentials;
            request.EnableSsl = _enableSsl;
            request.UseBinary = true;
            request.KeepAlive = false;
            return request;
        }
    }
}
