/*
 * Status values for partners and for file transfers; FileStatus gives each member an explicit
 * number, so its declaration order does not set the values.
 */
namespace TurboCharger
{
    public enum PartnerStatus
    {
        Unknown,
        Offline, Online,

        Unregistered,
        Removed,
        AlreadyExists,
    }

    public enum FileStatus
    {
        Unknown = 0,
        NewToSend = 1,
        NotConnected = 7,
        Waiting = 2,
        Running = 3,
        Aborted = 4,
        CRCChecking = 5,
        Copying = 8,
        Completed = 6,
        NewRecommend = 9,
        Recommended = 10,
        Recommend = 11,
        RecommendAccepted = 12
    }
}
