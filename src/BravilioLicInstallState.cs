/*
 * Numbers a license install's stages and outcomes 1 to 6, so the default value 0 has no name.
 */
namespace TalbeRia
{
    public enum BravilioLicInstallState
    {
        NotStartedYet = 1,
        DownloadingCustomLic = 2,
        InstallingNow = 3,
        ErrorOccurred = 4,
        NoUpatesNeeded = 5,
        InstalledOK = 6
    }
}
