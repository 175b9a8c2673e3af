namespace TalbeRia
{
    /// <summary>
    /// The wizard's pages, numbered as the menu entries txtMenu1 to txtMenu5. ContactUs opens the
    /// support site and is no step of the wizard.
    /// </summary>
    public enum ViewPage
    {
        Undefined = 0,
        Welcome = 1,
        SelectServers = 2,
        DownloadLicences = 3,
        InstallLicenses = 4,
        ContactUs = 5
    }
}
