/*
 * Outcomes of a subscription file download attempt, returned by
 * ISubscriptionManager.DownloadSubscriptionFile.
 */
namespace CalnoNia.Metrics.Services.FileDownloader
{
    public enum DownloadSubscriptionFileResult
    {
        AlreadyAttemptedDownloadToday,
        Success,
        NotModified,
        ServerCannotBeFound,
        Untrusted,
        Failed,
        NotFound
    }
}
