using CalnoNia.Metrics.Common.Logging;
using System;
using System.Net;
using System.Xml;

namespace CalnoNia.Metrics.Common.InternetAccess
{
    /// <summary>
    /// Downloads an XML file by a conditional HTTP GET.
    /// </summary>
    internal sealed class FileDownloadHttp
    {
        private readonly IWebProxy _proxy;

        /// <summary>
        /// A null proxy uses the system's default proxy.
        /// </summary>
        internal FileDownloadHttp(IWebProxy proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// Gets the file unless it is unchanged since lastModified (If-Modified-Since). The document
        /// is set only on 200; a 304, 404 or other status is returned in HttpStatus, which stays
        /// null when the server could not be reached.
        /// </summary>
        internal FileDownloadInfoHttp DownloadFile(Uri uri, DateTime lastModified, out XmlDocument document, bool notFoundOK)
        {
            FileDownloadInfoHttp info = new FileDownloadInfoHttp();
            document = null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            if (_proxy != null)
            {
                request.Proxy = _proxy;
            }
            if (lastModified > DateTime.MinValue)
            {
                request.IfModifiedSince = lastModified;
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    info.HttpStatus = response.StatusCode;
                    if (response.Headers[HttpResponseHeader.LastModified] != null)
                    {
                        info.DateLastModified = response.LastModified;
                    }
                    // Whitespace is kept, because the signature covers the exact text.
                    document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                    document.Load(response.GetResponseStream());
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                info.HttpStatus = ((HttpWebResponse)ex.Response).StatusCode;
                Logger.Log(info.HttpStatus == HttpStatusCode.NotFound && notFoundOK ? Logger.LogSeverity.Information : Logger.LogSeverity.Warning,
                    "Download of {0} answered {1}", uri, info.HttpStatus);
                ex.Response.Close();
            }
            catch (WebException ex)
            {
                Logger.Log(Logger.LogSeverity.Warning, "Download of {0} failed: {1}", uri, ex.Message);
            }
            return info;
        }
    }

    /// <summary>
    /// Outcome of a download.
    /// </summary>
    internal sealed class FileDownloadInfoHttp
    {
        /// <summary>
        /// The HTTP status; null when no answer came.
        /// </summary>
        internal HttpStatusCode? HttpStatus { get; set; }

        /// <summary>
        /// The Last-Modified date of the file; null when the server gave none.
        /// </summary>
        internal DateTime? DateLastModified { get; set; }
    }
}
