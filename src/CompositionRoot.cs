/*
 * Builds the standard view model. CreateStdVm first deploys the embedded DLLs, then creates each
 * service in turn, stores it in its public property and passes all of them to the ALUtilVM
 * constructor. Order matters where one service is handed to another, as Slm, FileDownloader and
 * FileIO are, and where the global config override must be read before the web logger is built. If
 * DLL deployment fails, it returns null and creates nothing else.
 */
using TalbeRia.Interfaces;

namespace TalbeRia
{
    //Create view model and all components, Business logic later
    public class CompositionRoot
    {
        private IUpdateWebLogger _updateWebLogger;
        public IUpdateWebLogger WebLogger
        {
            get { return _updateWebLogger; }
            set { _updateWebLogger = value; }
        }
        private IFileIO _fileIo;
        public IFileIO FileIO
        {
            get { return _fileIo; }
            set { _fileIo = value; }
        }
        private ISLMBucketInfo _slmBucketInfoUtil;
        public ISLMBucketInfo SlmBucketInfoUtil
        {
            get { return _slmBucketInfoUtil; }
            set { _slmBucketInfoUtil = value; }
        }
        private ISLM _slm;
        public ISLM Slm
        {
            get { return _slm; }
            set { _slm = value; }
        }
        private ILocalServerChecker _localServerCheckerUtil;
        public ILocalServerChecker LocalServerCheckerUtil
        {
            get { return _localServerCheckerUtil; }
            set { _localServerCheckerUtil = value; }
        }
        private IBravilioSupportAccount _supportAccount;
        public IBravilioSupportAccount SupportAccount
        {
            get { return _supportAccount; }
            set { _supportAccount = value; }
        }
        private IBravilioFileDownloader _fileDownloader;
        public IBravilioFileDownloader FileDownloader
        {
            get { return _fileDownloader; }
            set { _fileDownloader = value; }
        }
        private INorbeVoPrefs _prefs;
        public INorbeVoPrefs Prefs
        {
            get { return _prefs; }
            set { _prefs = value; }
        }
        private IInteraction _interactionStd;
        public IInteraction InteractionStd
        {
            get { return _interactionStd; }
            set { _interactionStd = value; }
        }
        private IDllDeployer _deployer;
        public IDllDeployer Deployer
        {
            get { return _deployer; }
            set { _deployer = value; }
        }
        /// <summary>
        /// Closer is the only service created along with the object, and CreateStdVm never replaces
        /// it, so a requester assigned before the call is the one the view model gets.
        /// </summary>
        private ICloseRequester _closer = new CloseRequester();
        public ICloseRequester Closer
        {
            get { return _closer; }
            set { _closer = value; }
        }

        public ALUtilVM CreateStdVm()
        {
            //Deploy the dlls if this is from the exe, comes from the Workbench initialization class if it is from Excel
            Deployer = new DllDeployer();
            // On failure the method returns null with only Deployer set, so callers must check for
            // null before using the result.
            if (!Deployer.IsDeployedOk)
                return null;

            InteractionStd = new Interaction();
            Slm = new SLM();
            // VLSinitialize runs right after construction, so this Slm instance is initialized
            // before SLMBucketInfo, UpdateWebLogger and the view model receive it.
            Slm.VLSinitialize();
            FileIO = new FileIOStd();
            FileDownloader = new BravilioFileDownloader();
            SlmBucketInfoUtil = new SLMBucketInfo(Slm);
            // The override file may name another web methods URL, so it is read before the web
            // logger is built with that URL.
            Global.ReadConfigOverrideFile();
            WebLogger = new UpdateWebLogger(Global.WebMethodUrl, Slm);
            LocalServerCheckerUtil = new LocalServerChecker();
            SupportAccount = new BravilioSupportAccount(FileDownloader);
            Prefs = new NorbeVoPrefs(FileIO);
            // Stored preferences are loaded through FileIO before the view model is built, so it
            // starts with the values read from disk.
            Prefs.ReadPrefValsFromDisk();
            return new ALUtilVM(WebLogger, SlmBucketInfoUtil, Slm, LocalServerCheckerUtil, SupportAccount, FileDownloader, Prefs, InteractionStd, Deployer, Closer, FileIO);
        }
    }
}
