using CalnoNia.Metrics.Common.InternetAccess;
using CalnoNia.Metrics.Common.Logging;
using Evritra.CertificateValidation;
using Microsoft.Win32;
using System;
using System.IO;
using System.Xml;
using System.Net;

namespace CalnoNia.Metrics.Services.FileDownloader
{
    /// <summary>
    /// The FileDownloader class is responsible for ensuring the subscription configuration file is 
    /// the right version, up to date and trusted,
    /// </summary>
    public sealed class SubscriptionFileDownloader
    {
        static readonly string QualityStatsRegKey = ("HKEY_LOCAL_MACHINE\\Software\\Evritra\\QualityStats");
        static readonly string QualityStatsTestValue = "QSTest";

        /// <summary>
        /// Despite the name, this returns false once MinDaysBetweenFileDownloads whole calendar
        /// days have passed since lastAttempt; e.g. with 7 it is false from day 7 on. It then sets
        /// lastAttempt to now, as a download is about to be tried.
        /// </summary>
        public static bool HaveWeAttemptedToDownloadTheFile(uint MinDaysBetweenFileDownloads, ref DateTime lastAttempt)
        {
            bool fileDownloadedToday = true;

            // Check last download attempt
            DateTime todaysDate = DateTime.Now.Date;
            DateTime timeOfLastDownloadTry = lastAttempt.Date;

            // A lastAttempt in the future gives negative days, which the cast to uint turns into a
            // very large number, so the result is false.
            if ((uint)(todaysDate - timeOfLastDownloadTry).Days >= MinDaysBetweenFileDownloads)
            {
                fileDownloadedToday = false;
                lastAttempt = DateTime.Now;
            }

            return fileDownloadedToday;
        }

        /// <summary>
        /// Checks whether the subscription file is trusted against a known CA.
        /// </summary>
        /// <returns>True if the subscription file is trusted, else False.</returns>
        public static bool IsFileTrusted(string subscriptionFile, bool missingFileIsTrusted)
        {
            // With no file on disk the result is the caller's choice, not a signature check.
            bool fileIsTrusted = missingFileIsTrusted;  // If no file to look at then it is "trusted"
            XMLFileValidator validator = new XMLFileValidator();

            if (File.Exists(subscriptionFile) == true)
            {
                // We want to know if the XML is "signed by a certificate that chains to a trusted anchor.
                fileIsTrusted = (validator.GetTrustStatus(subscriptionFile) == TrustStatus.TrustedSigned);
            }
            return fileIsTrusted;
        }

        public static bool IsFileTrusted(XmlDocument subscriptionFile)
        {
            bool fileIsTrusted = false;
            // Any exception from validation is logged and treated as untrusted.
            try
            {
                XMLFileValidator validator = new XMLFileValidator();

                // We want to know if the XML is "signed by a certificate that chains to a trusted anchor.
                fileIsTrusted = (validator.GetTrustStatus(subscriptionFile) == TrustStatus.TrustedSigned);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception Occurred in {0}: {1}", "SubscriptionManager.IsFileTrusted:", ex.Message);
            }
            return fileIsTrusted;
        }


        public static DownloadSubscriptionFileResult DownloadFile(string subscriptionFileUrl, string subscriptionFolder, string xmlFileName, ref DateTime lastModifiedDate, bool notFoundOK=false)
        {
            DownloadSubscriptionFileResult downloadResult = DownloadSubscriptionFileResult.Success;
            try
            {
                if (true == ToolsInet.IsInternetAvailable())
                {
                    Uri subscriptionFileURI = null;
                    FileDownloadHttp fileDownloadHttp = new FileDownloadHttp(null);
                    FileDownloadInfoHttp fileDownloadInfoHttp = null;
                    XmlDocument downloadedFile;
                    DateTime fileLastModifiedDate = lastModifiedDate;

                    subscriptionFileURI = new Uri(subscriptionFileUrl);

                    Logger.Log(Logger.LogSeverity.Information, "Subscription File information: Uri = {0}, Last Modified Date = {1}", subscriptionFileURI, fileLastModifiedDate);

                    // The last-modified date is passed so the server can reply NotModified when
                    // the file is unchanged.
                    fileDownloadInfoHttp = fileDownloadHttp.DownloadFile(subscriptionFileURI, fileLastModifiedDate, out downloadedFile, notFoundOK);

                    if (HttpStatusCode.OK == fileDownloadInfoHttp.HttpStatus)
                    {
                        Logger.Log(Logger.LogSeverity.Information, "XML File downloaded");
                        // The document is saved and lastModifiedDate advanced only after the
                        // signature is trusted, so an untrusted download leaves both unchanged.
                        if (true == IsFileTrusted(downloadedFile))
                        {
                            Logger.Log(Logger.LogSeverity.Information, "XML File trusted");
                            // Value throws if the response carried no last-modified date; the
                            // outer catch then reports Failed. The date is kept only once the
                            // file is saved.
                            DateTime newLastModifiedDate = fileDownloadInfoHttp.DateLastModified.Value;
                            downloadResult = WriteNewSubscriptionFile(downloadedFile, subscriptionFolder, xmlFileName);
                            if (downloadResult == DownloadSubscriptionFileResult.Success)
                            {
                                lastModifiedDate = newLastModifiedDate;
                            }
                        }
                        else
                        {
                            Logger.Log(Logger.LogSeverity.Information, "Downloaded File {0} not trusted", subscriptionFileUrl);
                            downloadResult = DownloadSubscriptionFileResult.Untrusted;
                        }
                    }
                    else if (HttpStatusCode.NotModified == fileDownloadInfoHttp.HttpStatus)
                    {
                        downloadResult = DownloadSubscriptionFileResult.NotModified;
                    }
                    else if (HttpStatusCode.NotFound == fileDownloadInfoHttp.HttpStatus)
                    {
                        downloadResult = DownloadSubscriptionFileResult.NotFound;
                    }
                    //This section is really just for debugging to narrow down what could've happened when the Status was null.
                    else
                    {
                        string statusString = "null";
                        // Any other status, such as a server error, means no file was downloaded.
                        if (fileDownloadInfoHttp.HttpStatus != null)
                        {
                            statusString = fileDownloadInfoHttp.HttpStatus.ToString();
                            downloadResult = DownloadSubscriptionFileResult.Failed;
                        }
                        else
                        {
                            downloadResult = DownloadSubscriptionFileResult.ServerCannotBeFound;
                        }
                        Logger.Log(Logger.LogSeverity.Information, "Http Status was {0}", statusString);
                    }
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.Information, "Internet not available");
                    downloadResult = DownloadSubscriptionFileResult.ServerCannotBeFound;

                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception Occurred in {0}: {1}", "SubscriptionManager.DownloadSubscriptionFile:", ex.Message);
                downloadResult = DownloadSubscriptionFileResult.Failed;
            }

            return downloadResult;
        }

        private static DownloadSubscriptionFileResult WriteNewSubscriptionFile(XmlDocument xmlDoc, string subscriptionFolder, string xmlFileName)
        {
            DownloadSubscriptionFileResult writeResult = DownloadSubscriptionFileResult.Success;

            try
            {
                // The existing file is deleted before saving so that a Hidden or ReadOnly file
                // does not block the save.
                string fullPath = Path.Combine(subscriptionFolder, xmlFileName);
                try
                {
                    // Delete any current files (whether in temporary folder or program folder)
                    if (File.Exists(fullPath) == true)
                    {
                        File.Delete(fullPath);
                    }
                }
                catch
                {
                    // If we couldn't delete a file it may be attribute setting causing it (Hidden/ReadOnly)
                    FileAttributes fileAttr = File.GetAttributes(fullPath);
                    fileAttr = RemoveAttribute(fileAttr, FileAttributes.Hidden);
                    fileAttr = RemoveAttribute(fileAttr, FileAttributes.ReadOnly);
                    File.SetAttributes(fullPath, fileAttr);

                    File.Delete(fullPath);
                }

                xmlDoc.Save(fullPath);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception Occurred in {0}: {1}", "SubscriptionManager.WriteNewSubscriptionFile:", ex.Message);
                writeResult = DownloadSubscriptionFileResult.Failed;
            }
            return writeResult;
        }

        private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }

        //check for development registry key
        public static bool UseDevelopmentServer()
        {
            bool result = false;

            // Returns the default 0 when the value is missing but the key exists, and null when
            // the key does not exist; only a DWORD value of exactly 1 selects the development
            // server.
            object o = Registry.GetValue(QualityStatsRegKey, QualityStatsTestValue, 0);

            if (o != null)
            {
                if (o is int)
                {
                    int i = (int)o;
                    if (i == 1)
                    {
                        result = true;
                    }
                }
            }

            return result;
        }
    }
}
