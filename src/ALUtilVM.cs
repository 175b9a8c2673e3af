/*
 * Drives a four-step WPF wizard for updating licenses: sign in to a support site, choose and
 * validate license servers, download license updates bucket by bucket, then install them into the
 * local license manager. Every page move goes through RequestGotoPageNow and the CurPage setter,
 * and both check _dicStepsCompleted so a page opens only when the steps before it are marked
 * complete. Each slow step has its own BackgroundWorker. Its DoWork handler runs off the UI
 * thread, and its completion handler updates messages, step flags and busy flags; the download and
 * install handlers then start the next bucket or server until none remain. Views bind to the
 * MsgToUser* and IsBusy* properties, and a 250 ms timer re-raises the current page's message so
 * the trailing dots animate. Results go to a web logger when server selection is left, when
 * downloads and installs finish, and on close if installation did not finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Net;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    public class ALUtilVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Feature name looked up on each candidate server in AddCandidateLicServer. Its
        /// vendor_info text supplies the system name and the number of systems stored on the new
        /// server entry.
        /// </summary>
        private const string CLicenseProfileLicName = "SLM_LicenseProfile";
        #region Private Vars

        // Command pattern
        private RelayCommand _cmdCloseRequest;
        /// <summary>
        /// Each command field is created on the first read of its property and reused afterwards,
        /// so every binding gets the same RelayCommand instance.
        /// </summary>
        private RelayCommand _cmdCloseRequestFromForm;
        private RelayCommand _cmdRequestGotoPage;
        private RelayCommand _cmdGotoNextPage;
        private RelayCommand _cmdGotoPrevPage;
        private RelayCommand _cmdRemoveSelLicServer;
        private RelayCommand _cmdAddCandidateLicServer;
        private RelayCommand _cmdBrowseForLicServer;

        // Unpacks and loads the native DLLs, and cleans them up at the end
        private IDllDeployer _deployer;        

        // Internal pages visited and completed tracking objects
        private ViewPage _curPage = ViewPage.Welcome;
        /// <summary>
        /// Completion flag for each wizard page. The constructor replaces this instance and seeds
        /// five keys. LastPageCompleted, IsPageValidDestinationNow and the navigation checks index
        /// it directly, so a page that is not a key throws KeyNotFoundException. Most writes go
        /// straight to the dictionary and raise no notification; only SetStepCompletionStatus
        /// raises LastPageCompleted.
        /// </summary>
        private Dictionary<ViewPage, bool> _dicStepsCompleted = new Dictionary<ViewPage, bool>();
        
        // Logon view vars
        private string _username = string.Empty;
        /// <summary>
        /// Both fields hold what the user typed. Changing either one through its property clears
        /// the logon validation and reopens the Welcome step.
        /// </summary>
        private string _userPw = string.Empty;        

        /// <summary>
        /// Copies of the credentials, taken only when the logon worker reports success. They are
        /// kept apart from Username and UserPw, which the user may go on editing.
        /// </summary>
        private string _usernameValidated = string.Empty;
        private string _userPwValidated = string.Empty;

        /// <summary>
        /// RequestGotoPageNow opens this address when ContactUs is requested, then returns without
        /// changing CurPage.
        /// </summary>
        private readonly string _supportUrl = "https://support.northwind.example/SupportPublic/centers.html";

        /// <summary>
        /// Set only by the logon completion handler. DownloadFileFromSupport reads the field
        /// directly and refuses to run while it is false.
        /// </summary>
        private bool _isUserValidated = false;

        // Select server view vars        
        private IBravilioLicenseServer _selLicServer;

        /// <summary>
        /// Marked volatile because AddCandidateLicServer reads it on a worker thread while the UI
        /// thread may set it. Each read sees the latest write, so two reads within one validation
        /// run can return different names.
        /// </summary>
        private volatile string _candidateLicServer = string.Empty;
        /// <summary>
        /// Set to the candidate when validation starts and kept after the candidate is cleared, so
        /// MsgToUserLicServerView can still name the server in its bracketed suffix.
        /// </summary>
        private volatile string _lastLicServerAttemptedAdded = string.Empty;

        // Install View, keeping this as a private var only so VM can share state, not meant to be access by view at all!
        private int _overallInstallProgress = 0;        

        /// <summary>
        /// Re-entry guard for UpdateIsServerListValid, which raises PropertyChanged for ColBuckets
        /// while the flag is set; a nested call during that notification returns at once.
        /// </summary>
        private bool _isUpdateIsServerListValidRunning = false;
        /// <summary>
        /// Category of MainMsg. Error or Warning here makes IsMsgError true, which makes closing
        /// ask for confirmation.
        /// </summary>
        private MainMsgType _mainMsgCategory = MainMsgType.None;

        // Animation support private vars.  Animation only advances automatically on screens that can produce long wait times on valid results as no results are available
        private DispatcherTimer _timerForAnimation;

        /// <summary>
        /// Prefix for the timestamped copy of the license file made before each server's install;
        /// GetBackupFilename appends the time.
        /// </summary>
        private readonly string _backupLicFilenameBase = "LSERVRC_BACKUP";

        // Private vars to co-ordinate user messages to main screen
        private MainMsgType _msgToUserLogonViewType = MainMsgType.None;
        /// <summary>
        /// Each page has its own message text, message type and busy flag. The busy flags feed
        /// IsBusyAnyView, which blocks navigation and the server commands while any worker runs.
        /// </summary>
        private bool _isBusyLogonView = false;
        private MainMsgType _msgToUserLicServerViewType = MainMsgType.None;
        private bool _isBusyLicServerView = false;
        /// <summary>
        /// Bounds of the dot animation. The timer tick moves _animationLastNumDots through 0, 1, 2,
        /// 3, 4 and back to 0, one step per tick.
        /// </summary>
        private readonly int _animationMinNumDots = 0;
        private readonly int _animationMaxNumDots = 4;
        private int _animationLastNumDots = 0;
        private MainMsgType _msgToUserDownloadViewType = MainMsgType.None;
        private bool _isBusyDownloadView = false;
        private MainMsgType _msgToUserInstallViewType = MainMsgType.None;
        private bool _isBusyInstallView = false;

        // Background worker to handle logging on to support site
        private BackgroundWorker _bgLogonView = null;

        // Background worker to handle analyzing license servers (redundancy determination, tokens, etc)
        private BackgroundWorker _bgLicServerView = null;

        // Background worker to handle license generation, download requests (and unzip), etc
        private BackgroundWorker _bgDownloadView = null;

        // Background worker to handle ALD component installation on SLM server
        private BackgroundWorker _bgInstallView = null;        

        // Syncing objects for generic messages
        private string _tmpErrMsgAddServer = "";
        /// <summary>
        /// The lock objects guard the Tmp* values, which the server-validation worker writes and
        /// the UI-thread completion handler reads after the worker ends.
        /// </summary>
        private object _tmpErrMsgAddServerLock = new object();

        // Sync objects for the candidate license server
        private IBravilioLicenseServer _tmpBravilioLicServerCandidate = null;

        /// <summary>
        /// Guards the server built by the latest validation run until OnBgLicServerViewCompleted
        /// reads it.
        /// </summary>
        private object _tmpBravilioLicServerCandidateLock = new object();

        // Lockable private vars
        private string _backupLicFileFullErrMsg = string.Empty;

        // Wrapped private vars
        private ViewPage _pendingMoveToPage = ViewPage.Undefined;
        /// <summary>
        /// Supplies the saved server names shown by SavedServerNames, and stores each newly
        /// validated server name, which is then written back.
        /// </summary>
        private INorbeVoPrefs _prefs;
        private int? _idServiceLogUser = null;

        /// <summary>
        /// Servers that passed validation, in the order they were added. ColBuckets and ColLicenses
        /// are rebuilt from this list on every read, and the download and install chains walk it in
        /// this order.
        /// </summary>
        private ObservableCollection<IBravilioLicenseServer> _colLicServers = new ObservableCollection<IBravilioLicenseServer>();
        /// <summary>
        /// Written only by UpdateOverallProgress and OnBgInstallViewCompleted, and exposed
        /// read-only through OverallInstallState.
        /// </summary>
        private BravilioLicInstallState _overallInstallState = BravilioLicInstallState.NotStartedYet;
        private string _mainMsg = "";
        /// <summary>
        /// Nullable so that an undecided choice counts as false in UpdateDownloadViewCompleted, the
        /// same as an explicit refusal.
        /// </summary>
        private bool? _agreedToUpdateLic = false;
        private string _msgToUserLogonView = "";
        private string _msgToUserLicServerView = "";
        private string _msgToUserDownloadView = "";
        private string _msgToUserInstallView = "";
        private ObservableCollection<string> _savedServerNames = new ObservableCollection<string>();

        /// <summary>
        /// Set only through SLMBucketInfoUtil. Its setter runs CleanupSentinel on the old instance
        /// and InitSentinel on the new one under _slmBucketInfoUtilLock.
        /// </summary>
        private ISLMBucketInfo _slmBucketInfoUtil = null;

        private object _slmBucketInfoUtilLock = new object();
        private IBravilioSupportAccount _bravilioSupport;
        private ILocalServerChecker _localServerCheckerUtil;

        /// <summary>
        /// Shared translator from license-manager status codes to text, used by the validation and
        /// install workers.
        /// </summary>
        private SentinelErrorMessage _sentinelErrorMsg = new SentinelErrorMessage();
        private ICloseRequester _closeRequest;
        private IInteraction _interaction;
        private ISLM _slm;
        /// <summary>
        /// Written by the install worker from BackupLicFile. When it is false, the server gets an
        /// error and none of its buckets are installed.
        /// </summary>
        private bool _backedUpLicFileOK = false;
        /// <summary>
        /// Every page entered is appended, including repeats and ContactUs, so it records
        /// navigation history rather than a set of pages.
        /// </summary>
        private ObservableCollection<ViewPage> _colPagesVisited = new ObservableCollection<ViewPage>();
        private IFileIO _fileUtil;
        private IUpdateWebLogger _webLog;

        #endregion

        #region Public Properties

        /// <summary>
        /// Stores the injected services and prepares the wizard at the Welcome page. The candidate
        /// server starts as this machine's name, so the first validation after logon checks the
        /// local machine unless the user chose another. Assigning SLMBucketInfoUtil here calls
        /// InitSentinel on slmBucketInfo, so that argument must not be null. The animation timer
        /// starts ticking at once, whether or not any page is busy.
        /// </summary>
        public ALUtilVM(
           IUpdateWebLogger webLogger,
           ISLMBucketInfo slmBucketInfo,
           ISLM slm,
           ILocalServerChecker localServerCheckerUtil,
           IBravilioSupportAccount supportAccount,
           IBravilioFileDownloader fileDownloader,
           INorbeVoPrefs prefs,
           IInteraction interaction,
           IDllDeployer deployer,
           ICloseRequester closeRequester,
           IFileIO fileio
            )
        {
            // Set before the page and service state exists. PropertyChanged has no subscribers yet
            // at this point, so the notifications raised by the setter reach nobody.
            this.CandidateLicServer = fileio.GetLocalMachineName();

            _dicStepsCompleted = new Dictionary<ViewPage, bool>();
            // Undefined counts as complete, so IsPageValidDestinationNow(Undefined) is true.
            // LastPageCompleted starts its scan at Welcome and never reads this key.
            _dicStepsCompleted[ViewPage.Undefined] = true;
            _dicStepsCompleted[ViewPage.Welcome] = false;
            _dicStepsCompleted[ViewPage.SelectServers] = false;
            _dicStepsCompleted[ViewPage.DownloadLicences] = false;
            _dicStepsCompleted[ViewPage.InstallLicenses] = false;

            _timerForAnimation = new DispatcherTimer();
            // 250 ms per tick. With five dot counts, a full animation cycle takes 1.25 s.
            _timerForAnimation.Interval = new TimeSpan(0, 0, 0, 0, 250);
            _timerForAnimation.Tick += OnTimerForAnimationTick;
            _timerForAnimation.IsEnabled = true;

            _deployer = deployer;

            WebLog = webLogger;

            // Goes through the property setter rather than the field, so the license-manager
            // component is initialised here.
            SLMBucketInfoUtil = slmBucketInfo;             

            LocalServerCheckerUtil = localServerCheckerUtil;

            Slm = slm;

            _prefs = prefs;

            _closeRequest = closeRequester;

            BravilioSupport = supportAccount;

            FileUtil = fileio;

            // Always start at beginning
            ColPagesVisited.Add(ViewPage.Welcome);           
            // CurPage keeps its initial Welcome value without passing through its setter, so
            // bindings are told about it by hand.
            OnPropChanged("CurPage");
            this.Interaction = interaction;
        }

        /// <summary>
        /// The setter clamps forward moves to one page past LastPageCompleted in enum order. With
        /// only Welcome complete, a request for InstallLicenses lands on the page after Welcome.
        /// The inequality test runs before the clamp, so a clamped request that ends on the current
        /// page still appends to ColPagesVisited, raises the notifications and resets the main
        /// message.
        /// </summary>
        public ViewPage CurPage
        {
            get
            {
                return _curPage;
            }
            set
            {
                if (_curPage != value)
                {
                    int valueInt = (int)value;
                    // The same enum ordering that LastPageCompleted and GotoNextPageNow rely on:
                    // the next step is the current value plus one.
                    if (((int)this.LastPageCompleted) < valueInt)
                    {
                        valueInt = ((int)this.LastPageCompleted) + 1;
                    }
                    _curPage = (ViewPage)valueInt;

                    // Setup state on new page as needed
                    if (CurPage == ViewPage.DownloadLicences)
                    {
                        // Sets the in-progress message, then starts the per-bucket download chain.
                        // The chain replaces the message when no bucket is left, so each entry to
                        // this page fetches again whatever remains unfinished.
                        SetDownloadUserMsg(DownloadMsgType.Downloading);
                        TriggerDownloadUpdates();
                    }

                    // Raised after _curPage changes but before ColPagesVisited and the property
                    // notifications, so handlers see the new page with the old history.
                    if (OnCurrentViewChanged != null)
                    {
                        OnCurrentViewChanged(this, null);
                    }

                    ColPagesVisited.Add(_curPage);

                    OnPropChanged("CurPage");
                    OnPropChanged("ViewTitle");
                    OnPropChanged("IsLastPage");

                    // Clears the main banner, or shows the click-next hint when arriving on an
                    // already validated server page.
                    ResetMainMsg();
                }
            }
        }

        /// <summary>
        /// Scans pages upward from Welcome and stops at the first incomplete one, so a flag set out
        /// of order does not count. With Welcome and DownloadLicences complete but SelectServers
        /// not, the result is Welcome. With nothing complete it returns Undefined.
        /// </summary>
        public ViewPage LastPageCompleted
        {
            get
            {
                ViewPage ret = ViewPage.Undefined;
                // Every integer from Welcome to InstallLicenses is cast to a page and looked up,
                // so each one must be a key seeded in the constructor.
                for (int i = ViewPage.Welcome.ToInt(); i <= ViewPage.InstallLicenses.ToInt(); i++)
                {
                    ViewPage curCheckPage = (ViewPage)i;
                    if (!_dicStepsCompleted[curCheckPage])
                    {
                        break;
                    }
                    ret = curCheckPage;
                }
                return ret;
            }
        }

        /// <summary>
        /// Compared ordinally, so a change in letter case alone counts as a change.
        /// </summary>
        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                if (string.CompareOrdinal(_username, value) != 0)
                {
                    _username = value;
                    OnPropChanged("Username");

                    // Any change, even back to a value that was validated before, drops
                    // validation, reopens the Welcome step and clears the logon message. The user
                    // must sign in again before leaving Welcome.
                    this.IsUserValidated = false;
                    _dicStepsCompleted[ViewPage.Welcome] = false;
                    this.MsgToUserLogonView = string.Empty;
                    this.MsgToUserLogonViewType = MainMsgType.None;
                }
            }
        }

        /// <summary>
        /// Same invalidation as Username: a changed password clears validation, the Welcome step
        /// and the logon message.
        /// </summary>
        public string UserPw
        {
            get
            {
                return _userPw;
            }
            set
            {
                if (string.CompareOrdinal(_userPw, value) != 0)
                {
                    _userPw = value;
                    OnPropChanged("UserPw");

                    this.IsUserValidated = false;
                    _dicStepsCompleted[ViewPage.Welcome] = false;
                    this.MsgToUserLogonView = string.Empty;
                    this.MsgToUserLogonViewType = MainMsgType.None;
                }
            }
        }

        /// <summary>
        /// Written only by OnBgLogonViewCompleted after the support site accepts the session.
        /// </summary>
        public string UsernameValidated
        {
            get
            {
                return _usernameValidated;
            }
            set
            {
                if (string.CompareOrdinal(_usernameValidated, value) != 0)
                {
                    _usernameValidated = value;
                    OnPropChanged("UsernameValidated");
                }
            }
        }

        public string UserPwValidated
        {
            get
            {
                return _userPwValidated;
            }
            set
            {
                if (string.CompareOrdinal(_userPwValidated, value) != 0)
                {
                    _userPwValidated = value;
                    OnPropChanged("UserPwValidated");
                }
            }
        }

        public bool IsUserValidated
        {
            get
            {
                return _isUserValidated;
            }
            set
            {
                if (_isUserValidated != value)
                {
                    _isUserValidated = value;
                    OnPropChanged("IsUserValidated");
                }
            }
        }

        /// <summary>
        /// The comparison ignores case under the current culture, so changing only the letter case
        /// keeps the old string: with 'srv01' stored, assigning 'SRV01' changes nothing. A real
        /// change clears the server-page message and its type, and re-notifies the saved-name
        /// properties.
        /// </summary>
        public string CandidateLicServer
        {
            get
            {
                return _candidateLicServer;
            }
            private set
            {
                if (string.Compare(value, _candidateLicServer, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    _candidateLicServer = value;
                    OnPropChanged("CandidateLicServer");
                    OnPropChanged("SavedServerNames");
                    OnPropChanged("AreServerPrefsPresent");

                    // Clearing the message type also re-notifies ServerValidationState through the
                    // type's setter.
                    this.MsgToUserLicServerView = string.Empty;
                    this.MsgToUserLicServerViewType = MainMsgType.None;
                }
            }
        }

        public string LastLicServerAttemptedAdded
        {
            get
            {
                return _lastLicServerAttemptedAdded;
            }
            set
            {
                if (string.CompareOrdinal(_lastLicServerAttemptedAdded, value) != 0)
                {
                    _lastLicServerAttemptedAdded = value;
                    OnPropChanged("LastLicServerAttemptedAdded");
                }
            }
        }

        public ObservableCollection<IBravilioLicenseServer> ColLicServers
        {
            get
            {
                return _colLicServers;
            }
            set
            {
                _colLicServers = value;
                OnPropChanged("ColLicServers");
            }
        }

        /// <summary>
        /// Built anew on every read by flattening servers, then buckets, then licenses, in list
        /// order. Edits to the returned collection are not reflected back into the servers.
        /// </summary>
        public ObservableCollection<IBravilioLicense> ColLicenses
        {
            get
            {
                ObservableCollection<IBravilioLicense> colLics = new ObservableCollection<IBravilioLicense>();
                foreach(IBravilioLicenseServer curServ in ColLicServers)
                {
                    foreach(IBravilioBucket curBucket in curServ.ColBravilioLicBucket)
                    {
                        foreach(IBravilioLicense curLic in curBucket.ColBravilioLic)
                        {
                            colLics.Add(curLic);
                        }
                    }
                }
                return colLics;
            }
        }

        /// <summary>
        /// Rebuilt on every read, so a loop that indexes ColBuckets[i] builds a fresh copy at each
        /// access. The order is server order, then each server's bucket order; the download chain
        /// and IsLastPage depend on that order.
        /// </summary>
        public ObservableCollection<IBravilioBucket> ColBuckets
        {
            get
            {
                ObservableCollection<IBravilioBucket> colBuckets = new ObservableCollection<IBravilioBucket>();
                foreach (IBravilioLicenseServer curServ in ColLicServers)
                {
                    foreach (IBravilioBucket curBucket in curServ.ColBravilioLicBucket)
                    {
                        colBuckets.Add(curBucket);
                    }
                }
                return colBuckets;
            }
        }

        public IBravilioLicenseServer SelLicServer
        {
            get
            {
                return _selLicServer;
            }
            set
            {
                if (_selLicServer != value)
                {
                    _selLicServer = value;
                    OnPropChanged("SelLicServer");
                }
            }
        }

        public event EventHandler OnBusyWorking;
        public event EventHandler OnCurrentViewChanged;

        /// <summary>
        /// Writes the flag and raises LastPageCompleted only when the value actually changes.
        /// </summary>
        private void SetStepCompletionStatus(ViewPage page, bool isCompleted)
        {
            if (_dicStepsCompleted[page] != isCompleted)
            {
                _dicStepsCompleted[page] = isCompleted;
                OnPropChanged("LastPageCompleted");
            }
        }

        /// <summary>
        /// Returns the same fixed text on every read.
        /// </summary>
        public string OverallLicGenStatus
        {
            get
            {
                return "Overall lic. generation status...";
            }
        }

        /// <summary>
        /// Pages outside the four wizard steps, such as Undefined or ContactUs, get an empty title.
        /// </summary>
        public string ViewTitle
        {
            get
            {
                string viewTitle = string.Empty;
                switch (CurPage)
                {
                    case ViewPage.Welcome:
                        viewTitle = Global.GetString("HeadlineWelcome");
                        break;
                    case ViewPage.SelectServers:
                        viewTitle = Global.GetString("HeadlineSelLicServers");
                        break;
                    case ViewPage.DownloadLicences:
                        viewTitle = Global.GetString("HeadlineDownloadLic");
                        break;
                    case ViewPage.InstallLicenses:
                        viewTitle = Global.GetString("HeadlineInstallLic");
                        break;
                }
                return viewTitle;
            }
        }

        /// <summary>
        /// Read-only here. UpdateOverallProgress raises its change notification after every
        /// recomputation.
        /// </summary>
        public BravilioLicInstallState OverallInstallState
        {
            get
            {
                return _overallInstallState;
            }
        }

        /// <summary>
        /// 0 to 100. UpdateOverallProgress keeps it at 99 or less while any server is still
        /// pending.
        /// </summary>
        public int OverallInstallProgress
        {
            get
            {
                return _overallInstallProgress;
            }
        }

        public string MainMsg
        {
            get
            {
                return _mainMsg;
            }
            set
            {
                if (string.CompareOrdinal(_mainMsg, value) != 0)
                {
                    _mainMsg = value;
                    OnPropChanged("MainMsg");
                }
            }
        }

        public MainMsgType MainMsgCategory
        {
            get
            {
                return _mainMsgCategory;
            }
            set
            {
                if (_mainMsgCategory != value)
                {
                    _mainMsgCategory = value;
                    OnPropChanged("MainMsgCategory");
                }
            }
        }

        /// <summary>
        /// Recomputes the download step's completion before notifying, so anything that reacts to
        /// the notification already sees the new step state.
        /// </summary>
        public bool? AgreedToUpdateLic
        {
            get
            {
                return _agreedToUpdateLic;
            }
            set
            {
                if (_agreedToUpdateLic != value)
                {
                    _agreedToUpdateLic = value;
                    UpdateDownloadViewCompleted();
                    OnPropChanged("AgreedToUpdateLic");
                }
            }
        }

        /// <summary>
        /// While the logon worker runs, the text gets 0 to 4 trailing dots from the animation;
        /// otherwise it gets four spaces, the width of a full set of dots. For example,
        /// 'Connecting' with two dots reads 'Connecting..'. The setter compares and stores only the
        /// bare text.
        /// </summary>
        public string MsgToUserLogonView
        {
            get
            {
                string dots = IsBusyLogonView ? GetAnimationDots() : new string(' ', _animationMaxNumDots);
                return _msgToUserLogonView + dots;
            }
            set
            {
                if (string.CompareOrdinal(_msgToUserLogonView, value) != 0)
                {
                    _msgToUserLogonView = value;
                    OnPropChanged("MsgToUserLogonView");
                }
            }
        }

        public MainMsgType MsgToUserLogonViewType
        {
            get
            {
                return _msgToUserLogonViewType;
            }
            set
            {
                if (_msgToUserLogonViewType != value)
                {
                    _msgToUserLogonViewType = value;
                    OnPropChanged("MsgToUserLogonViewType");
                }
            }
        }

        /// <summary>
        /// The getter adds the last attempted server in brackets when that name is non-blank, the
        /// bare message is non-blank and the type is not None. For a message 'Validated' and server
        /// SRV01 it returns 'Validated [SRV01]'. The setter stores only the bare text.
        /// </summary>
        public string MsgToUserLicServerView
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(_msgToUserLicServerView);
                if (!string.IsNullOrWhiteSpace(this.LastLicServerAttemptedAdded) && !string.IsNullOrWhiteSpace(_msgToUserLicServerView) && this.MsgToUserLicServerViewType != MainMsgType.None)
                {
                    sb.Append(" [");
                    sb.Append(this.LastLicServerAttemptedAdded);
                    sb.Append("]");
                }
                return sb.ToString();
            }
            set
            {
                if (string.CompareOrdinal(_msgToUserLicServerView, value) != 0)
                {
                    _msgToUserLicServerView = value;
                    OnPropChanged("MsgToUserLicServerView");
                }
            }
        }

        public MainMsgType MsgToUserLicServerViewType
        {
            get
            {
                return _msgToUserLicServerViewType;
            }
            set
            {
                if (_msgToUserLicServerViewType != value)
                {
                    _msgToUserLicServerViewType = value;
                    OnPropChanged("MsgToUserLicServerViewType");                    
                    // ServerValidationState is derived from this type, so it is re-notified as
                    // well.
                    OnPropChanged("ServerValidationState");
                }
            }
        }

        public string MsgToUserDownloadView
        {
            get
            {
                return _msgToUserDownloadView;
            }
            set
            {
                if (string.CompareOrdinal(_msgToUserDownloadView, value) != 0)
                {
                    _msgToUserDownloadView = value;
                    OnPropChanged("MsgToUserDownloadView");
                }
            }
        }

        public MainMsgType MsgToUserDownloadViewType
        {
            get
            {
                return _msgToUserDownloadViewType;
            }
            set
            {
                if (_msgToUserDownloadViewType != value)
                {
                    _msgToUserDownloadViewType = value;
                    OnPropChanged("MsgToUserDownloadViewType");
                }
            }
        }

        public string MsgToUserInstallView
        {
            get
            {
                return _msgToUserInstallView;
            }
            set
            {
                if (string.CompareOrdinal(_msgToUserInstallView, value) != 0)
                {
                    _msgToUserInstallView = value;
                    OnPropChanged("MsgToUserInstallView");
                }
            }
        }

        public MainMsgType MsgToUserInstallViewType
        {
            get
            {
                return _msgToUserInstallViewType;
            }
            set
            {
                if (_msgToUserInstallViewType != value)
                {
                    _msgToUserInstallViewType = value;
                    OnPropChanged("MsgToUserInstallViewType");
                }
            }
        }

        /// <summary>
        /// True when any of the four page message types, or the main message category, is Error or
        /// Warning. RequestCloseNow and OfferToSaveDiagnosticInfoIfError use it to decide whether
        /// to ask the user.
        /// </summary>
        public bool IsMsgError
        {
            get
            {
                return this.MsgToUserDownloadViewType == MainMsgType.Error || MsgToUserDownloadViewType == MainMsgType.Warning ||
                    this.MsgToUserInstallViewType == MainMsgType.Error || this.MsgToUserInstallViewType == MainMsgType.Warning ||
                    this.MsgToUserLicServerViewType == MainMsgType.Error || this.MsgToUserLicServerViewType == MainMsgType.Warning ||
                    this.MsgToUserLogonViewType == MainMsgType.Error || this.MsgToUserLogonViewType == MainMsgType.Warning ||
                    this.MainMsgCategory == MainMsgType.Error || this.MainMsgCategory == MainMsgType.Warning;
            }
        }

        public bool IsBusyLogonView
        {
            get
            {
                return _isBusyLogonView;
            }
            set
            {
                if (_isBusyLogonView != value)
                {
                    _isBusyLogonView = value;
                    OnPropChanged("IsBusyLogonView");
                    // IsBusyAnyView reads every busy flag, so each busy setter re-notifies it.
                    OnPropChanged("IsBusyAnyView");
                }
            }
        }

        public bool IsBusyLicServerView
        {
            get
            {
                return _isBusyLicServerView;
            }
            set
            {
                if (_isBusyLicServerView != value)
                {
                    _isBusyLicServerView = value;
                    OnPropChanged("IsBusyLicServerView");
                    OnPropChanged("IsBusyAnyView");
                    // IsLastPage and ServerValidationState both read busy state, so they are
                    // re-notified with CurPage.
                    OnPropChanged("CurPage");
                    OnPropChanged("IsLastPage");
                    OnPropChanged("ServerValidationState");
                }
            }
        }

        public bool IsBusyDownloadView
        {
            get
            {
                return _isBusyDownloadView;
            }
            set
            {
                if (_isBusyDownloadView != value)
                {
                    _isBusyDownloadView = value;
                    OnPropChanged("IsBusyDownloadView");
                    OnPropChanged("IsBusyAnyView");
                    // IsLastPage returns false on the download page while anything is busy, so it
                    // is re-notified when this flag changes.
                    OnPropChanged("CurPage");
                    OnPropChanged("IsLastPage");
                }
            }
        }

        public bool IsBusyInstallView
        {
            get
            {
                return _isBusyInstallView;
            }
            set
            {
                if (_isBusyInstallView != value)
                {
                    _isBusyInstallView = value;
                    OnPropChanged("IsBusyInstallView");
                    OnPropChanged("IsBusyAnyView");
                    OnPropChanged("CurPage");
                    OnPropChanged("IsLastPage");
                }
            }
        }

        /// <summary>
        /// Navigation, the add and remove server commands and RequestGotoPageNow all refuse to act
        /// while this is true.
        /// </summary>
        public bool IsBusyAnyView
        {
            get
            {
                return this.IsBusyLogonView || this.IsBusyLicServerView || this.IsBusyDownloadView || this.IsBusyInstallView;
            }
        }

        public ObservableCollection<string> SavedServerNames
        {
            get
            {
                return _prefs.ColSlmServers;
            }
        }

        /// <summary>
        /// False when the preference store returns null or an empty list.
        /// </summary>
        public bool AreServerPrefsPresent
        {
            get
            {
                return this.SavedServerNames != null && this.SavedServerNames.Count > 0;
            }
        }

        public ObservableCollection<ViewPage> ColPagesVisited
        {
            get
            {
                return _colPagesVisited;
            }
            set
            {
                if (_colPagesVisited != value)
                {
                    _colPagesVisited = value;
                    OnPropChanged("ColPagesVisited");
                }
            }
        }

        public int? IdServiceLogUser
        {
            get
            {                
                return _idServiceLogUser;
            }
            set
            {
                if (_idServiceLogUser != value)
                {
                    _idServiceLogUser = value;
                    OnPropChanged("IdServiceLogUser");
                }
            }
        }

        /// <summary>
        /// Empty means the last validation run found no error. OnBgLicServerViewCompleted checks it
        /// before looking at the candidate, so an error wins even when a partly built candidate was
        /// left behind.
        /// </summary>
        public string TmpErrMsgAddServer
        {
            get
            {
                lock (_tmpErrMsgAddServerLock)
                {
                    return _tmpErrMsgAddServer;
                }
            }
            set
            {
                lock (_tmpErrMsgAddServerLock)
                {
                    _tmpErrMsgAddServer = value;
                }
            }
        }

        /// <summary>
        /// Read only when TmpErrMsgAddServer is empty. Several failure paths leave a partly built
        /// server here, and the error check hides it.
        /// </summary>
        public IBravilioLicenseServer TmpBravilioLicServerCandidate
        {
            get
            {
                lock (_tmpBravilioLicServerCandidateLock)
                {
                    return _tmpBravilioLicServerCandidate;
                }
            }
            set
            {
                lock (_tmpBravilioLicServerCandidateLock)
                {
                    _tmpBravilioLicServerCandidate = value;
                }
            }
        }

        /// <summary>
        /// Swapping instances cleans up the old one and initialises the new one under the lock;
        /// assigning the same instance does nothing. Assigning null runs CleanupSentinel on the old
        /// instance and then throws NullReferenceException at InitSentinel.
        /// </summary>
        public ISLMBucketInfo SLMBucketInfoUtil
        {
            get
            {
                return _slmBucketInfoUtil;
            }
            set
            {
                lock (_slmBucketInfoUtilLock)
                {
                    if (_slmBucketInfoUtil != value)
                    {
                        // Cleanup old object, else deallocate properly for new object
                        if (_slmBucketInfoUtil != null)
                        {
                            _slmBucketInfoUtil.CleanupSentinel();
                            _slmBucketInfoUtil = null;
                        }
                        // setup new object
                        _slmBucketInfoUtil = value;
                        _slmBucketInfoUtil.InitSentinel();
                    }
                }
            }
        }

        public IBravilioSupportAccount BravilioSupport
        {
            get
            {
                return _bravilioSupport;
            }
            set
            {
                if (_bravilioSupport != value)
                {
                    _bravilioSupport = value;
                    OnPropChanged("BravilioSupport");
                }
            }
        }

        public IUpdateWebLogger WebLog
        {
            get
            {
                return _webLog;
            }
            set
            {
                if (_webLog != value)
                {
                    _webLog = value;
                    OnPropChanged("WebLog");
                }
            }
        }

        /// <summary>
        /// Falls back to a new LocalServerChecker when nothing has been set, and keeps that
        /// instance for later reads.
        /// </summary>
        public ILocalServerChecker LocalServerCheckerUtil
        {
            get
            {
                if (_localServerCheckerUtil == null)
                {
                    _localServerCheckerUtil = new LocalServerChecker();
                }
                return _localServerCheckerUtil;
            }
            set
            {
                _localServerCheckerUtil = value;
            }
        }

        /// <summary>
        /// GotoNextPageNow closes the wizard instead of advancing when this is true on
        /// DownloadLicences. On InstallLicenses it is always true, and pages not listed, such as
        /// ContactUs, give false.
        /// </summary>
        public bool IsLastPage
        {
            get
            {
                bool ret = false;
                switch (CurPage)
                {
                    // List some pages so we don't miss if new page added and reminder to set value
                    case ViewPage.Undefined:
                    case ViewPage.Welcome:
                    case ViewPage.SelectServers:
                        // Not in the download page
                        ret = false;
                        break;
                    case ViewPage.InstallLicenses:
                        ret = true;
                        break;
                    case ViewPage.DownloadLicences:
                        if (IsBusyAnyView)
                        {
                            ret = false;
                            break;
                        }
                        ret = true;
                        // While nothing is busy, the first bucket that is Error or ReadyToInstall
                        // decides: Error gives true, ReadyToInstall gives false. Buckets [Error,
                        // ReadyToInstall] give true, [ReadyToInstall, Error] give false, and with
                        // neither state present the result stays true.
                        for (int i = 0; i < ColBuckets.Count; i++)
                        {
                            if(ColBuckets[i].BucketUpdateState == BravilioBucketUpdateState.Error)
                            {
                                ret = true;
                                break;                                
                            }
                            if(ColBuckets[i].BucketUpdateState == BravilioBucketUpdateState.ReadyToInstall)
                            {
                                ret = false;                                
                                break;
                            }
                        }
                        break;
                }
                return ret;
            }
        }

        public ICloseRequester CloseRequest
        {
            get
            {
                return _closeRequest;
            }
            set
            {
                _closeRequest = value;
            }
        }

        /// <summary>
        /// Falls back to a new Interaction when none has been set, and keeps it for later reads.
        /// </summary>
        public IInteraction Interaction
        {
            get
            {
                if(_interaction == null)
                {
                    _interaction = new Interaction();
                }
                return _interaction;
            }
            set
            {
                _interaction = value;
            }
        }

        public ISLM Slm
        {
            get
            {
                return _slm;
            }
            set
            {
                _slm = value;
            }
        }

        /// <summary>
        /// Checked in order, so a running worker shows ValidatingNow even after an earlier error.
        /// ValidatedOK needs both an Info message and a complete SelectServers step; an Info
        /// message without a complete step gives NotRunYet.
        /// </summary>
        public LicServerValidateState ServerValidationState
        {
            get
            {
                if (this.IsBusyLicServerView)
                {
                    return LicServerValidateState.ValidatingNow;
                }                
                if (this.MsgToUserLicServerViewType == MainMsgType.Error)
                {
                    return LicServerValidateState.ValidateFailed;
                }
                if (this.MsgToUserLicServerViewType == MainMsgType.Info && _dicStepsCompleted[ViewPage.SelectServers])
                {
                    return LicServerValidateState.ValidatedOK;
                }
                return LicServerValidateState.NotRunYet;                                
            }
        }

        public bool BackedUpLicFileOK
        {
            get
            {
                return _backedUpLicFileOK;
            }
            set
            {
                if (_backedUpLicFileOK != value)
                {
                    _backedUpLicFileOK = value;
                    OnPropChanged("BackedUpLicFileOK");
                }
            }
        }

        public string BackupLicFileFullErrMsg
        {
            get
            {
                return _backupLicFileFullErrMsg;
            }
            set
            {
                if (string.Compare(_backupLicFileFullErrMsg, value, StringComparison.InvariantCulture) != 0)
                {
                    _backupLicFileFullErrMsg = value;
                    OnPropChanged("BackupLicFileFullErrMsg");
                }
            }
        }

        /// <summary>
        /// Falls back to FileIOStd when no file helper has been set, and keeps that instance for
        /// later reads.
        /// </summary>
        public IFileIO FileUtil
        {
            get
            {
                if(_fileUtil == null)
                {
                    _fileUtil = new FileIOStd();
                }
                return _fileUtil;
            }
            set
            {
                _fileUtil = value;
            }
        }

        #endregion        

        #region Commands

        /// <summary>
        /// The command parameter reaches RequestCloseNow as 'skip confirmation': true closes
        /// without asking, while false or null may ask.
        /// </summary>
        public ICommand CmdCloseRequest
        {
            get
            {
                if (_cmdCloseRequest == null)
                {
                    _cmdCloseRequest = new RelayCommand(
                        (param) => RequestCloseNow(param),
                        (param) => IsCloseEnabled()
                        );
                }
                return _cmdCloseRequest;
            }
        }

        private bool IsCloseEnabled()
        {
            return true;
        }

        /// <summary>
        /// Reads the parameter with Convert.ToBoolean, so true or "True" skips the prompt, and null
        /// or a value that cannot be converted keeps it. Even then the prompt appears only when
        /// some message is an error or warning or the overall install state is not InstalledOK;
        /// declining cancels the close. If the install step never completed, a server summary goes
        /// to the web log first, with failures ignored. Past the prompt, the web session is ended
        /// before the close request is passed on.
        /// </summary>
        private void RequestCloseNow(object noConfirmationBeforeClose)
        {
            // If error occurs then ask by default, else don't ask (also used internally to always do it)
            bool promptBeforeClose = true;
            if (noConfirmationBeforeClose != null)
            {
                try
                {
                    promptBeforeClose = !Convert.ToBoolean(noConfirmationBeforeClose);
                }
                catch
                {
                    // incorrect input to method, ignore and move on
                }
            }
            // Example: after a clean install with no error messages, false as the parameter still
            // closes without asking.
            if (promptBeforeClose)
            {
                // If error occurred on last install then always offer to save log
                if (this.IsMsgError || this.OverallInstallState != BravilioLicInstallState.InstalledOK)
                {
                    if (!this.Interaction.ConfirmClose())
                    {
                        return;
                    }
                }
            }

            // Saving this information is best effort, the user should not be prompted if addtnl info can't be saved to the support site
            if (!_dicStepsCompleted[ViewPage.InstallLicenses])
            {
                // OnBusyWorking brackets the blocking web call, and the finally block clears the
                // busy state even if the call throws.
                SetOnBusyWorking(true);
                try
                {
                    _webLog.SaveSLMUpdateSummary(this.ColLicServers);
                }
                catch
                {
                    // ignore error when logging info, best effort only
                }
                finally
                {
                    SetOnBusyWorking(false);
                }
            }
            // Called on every path that gets past the prompt, including when the summary upload
            // above failed.
            _webLog.SetUserSessionEnd();
            this.CloseRequest.RequestCloseNow();
        }

        /// <summary>
        /// Same action as CmdCloseRequest, but disabled while InstallLicenses is the current page.
        /// </summary>
        public ICommand CmdCloseRequestFromForm
        {
            get
            {
                if (_cmdCloseRequestFromForm == null)
                {
                    _cmdCloseRequestFromForm = new RelayCommand(
                        (param) => RequestCloseNow(param),
                        (param) => IsCloseFromFormEnabled()
                        );
                }
                return _cmdCloseRequestFromForm;
            }
        }

        private bool IsCloseFromFormEnabled()
        {
            return (this.CurPage != ViewPage.InstallLicenses);
        }

        /// <summary>
        /// The parameter is a ViewPage or its integer value. GotoNextPageNow and CmdGotoPrevPageNow
        /// pass integers one above or one below the current page.
        /// </summary>
        public ICommand CmdRequestGotoPage
        {
            get
            {
                if (_cmdRequestGotoPage == null)
                {
                    _cmdRequestGotoPage = new RelayCommand(
                        (param) => RequestGotoPageNow(param),
                        (param) => IsRequestGotoPageEnabled(param)
                        );
                }
                return _cmdRequestGotoPage;
            }
        }

        private bool IsRequestGotoPageEnabled(object arg)
        {            
            // no moving away from last page
            ViewPage requestedPage = (ViewPage)arg; 
            // Once InstallLicenses is current, ContactUs is the only target this command allows.
            return this.CurPage != ViewPage.InstallLicenses || requestedPage == ViewPage.ContactUs;
        }



        /// <summary>
        /// Central navigation entry. ContactUs opens the support page and returns without changing
        /// CurPage. Leaving Welcome before logon is validated starts the logon worker, whose
        /// completion moves on. Moving forward from SelectServers while a candidate is typed
        /// validates it instead of moving. Otherwise the move is refused if it skips past the next
        /// unfinished step, the server list is reported when leaving SelectServers, installs start
        /// when InstallLicenses is requested, and CurPage is set last.
        /// </summary>
        public void RequestGotoPageNow(object requestedPage)
        {
            // Ignored while any worker runs, so a second click cannot start overlapping work.
            if (IsBusyAnyView)
            {
                return;
            }
            // Convert.ToInt32 accepts both a boxed ViewPage and an int, the two forms the
            // navigation commands pass.
            int requestedPageInt = Convert.ToInt32(requestedPage);
            ViewPage requestedPagePage = (ViewPage)Enum.ToObject(typeof(ViewPage), requestedPageInt);
            
            // Non-sequential
            if (requestedPagePage == ViewPage.ContactUs)
            {                
                try
                {
                    // Recorded as visited and CurPage re-notified, though CurPage itself stays on
                    // the current page.
                    ColPagesVisited.Add(ViewPage.ContactUs);
                    OnPropChanged("CurPage");

                    // Process.Start with an address hands it to the shell's default handler. Any
                    // failure is traced and shown as an error box, and the user stays on the
                    // current page.
                    Process.Start(_supportUrl);
                }
                catch (Exception ex)
                {
                    string msg = string.Format("Error connecting to support: {0}", ex.Message);
                    Trace.TraceError(msg);
                    MessageBox.Show(Global.GetString("ErrorConnectingToSupport"), Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return;
            }

            // Sequential
            if (CurPage == ViewPage.Welcome)
            {
                // Moving off page one means validated login (to the support site) - requires user validation
                if (!_dicStepsCompleted[ViewPage.Welcome])
                {
                    // Without both fields filled, the click does nothing and no message is shown.
                    if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(UserPw))
                    {
                        return;
                    }
                    _pendingMoveToPage = requestedPagePage;
                
                    // Trigger background handoff
                    MsgToUserLogonViewType = MainMsgType.Info;
                    // Shown with trailing dots by the timer while IsBusyLogonView is true.
                    MsgToUserLogonView = "Connecting to Northwind Support site";
                    IsBusyLogonView = true;
                    // OnBgLogonViewCompleted finishes this move: on success it sets CurPage to
                    // SelectServers and validates the candidate server.
                    TriggerBgLogonValidate();
                    return;
                }
                // Welcome is already complete, so the CurPage setter lets SelectServers through.
                // The candidate is then validated as on a first logon, unless it is blank or
                // already listed.
                CurPage = ViewPage.SelectServers;

                _pendingMoveToPage = requestedPagePage;
                TriggerBgLicServerValidate();
                return;                                
            }

            // Moving from server page to next
            if (CurPage == ViewPage.SelectServers && !string.IsNullOrWhiteSpace(this.CandidateLicServer) && requestedPageInt > (this.CurPage.ToInt()))
            {
                // A typed candidate blocks forward moves: it is validated instead, and the user
                // stays on SelectServers. GotoNextPageNow clears the candidate first when it names
                // a server already in the list, so that case moves on.
                _pendingMoveToPage = requestedPagePage;
                TriggerBgLicServerValidate();
                return;
            }           

            // Example: with only Welcome complete, any target more than one step past Welcome
            // returns here without a message.
            if (requestedPageInt > (this.LastPageCompleted.ToInt() + 1))
            {
                return;
            }


            // Note:  Currently leaving Download page is allowed if move backwards, in case the admin has to go do something temporarily to the server (take snapshot, etc)

            if (CurPage == ViewPage.SelectServers)
            {
                try
                {
                    SetOnBusyWorking(true);
                    // Runs when leaving SelectServers in either direction. A false result marks
                    // the step incomplete, so a forward CurPage assignment below is clamped back
                    // to SelectServers and the error stays visible. An exception is swallowed and
                    // the move goes ahead.
                    if (!_webLog.SaveSLMServers(this.ColLicServers))
                    {
                        // If the web log fails, mark the server step as not completed so it has to be done again
                        _dicStepsCompleted[ViewPage.SelectServers] = false;
                        MsgToUserLicServerView = Global.GetString("ErrorReportingResultsToBravilioServer");
                        MsgToUserLicServerViewType = MainMsgType.Error;
                    }
                }
                catch
                {
                    // ignore error when logging info, best effort only
                }
                finally
                {
                    SetOnBusyWorking(false);
                }
            }

            
            if (requestedPagePage == ViewPage.InstallLicenses)
            {
                // Installs start before CurPage changes, so the install page opens with the first
                // server's worker already running.
                SetInstallUserMsg(InstallMsgType.ClickFinishWhenDone);
                TriggerInstallUpdates();
            }            
            // Goes through the setter, which clamps, notifies and resets the main message.
            CurPage = requestedPagePage;
        }

        public ICommand CmdGotoNextPage
        {
            get
            {
                if (_cmdGotoNextPage == null)
                {
                    _cmdGotoNextPage = new RelayCommand(
                        (param) => GotoNextPageNow(param),
                        (param) => IsGotoNextPageEnabled()
                        );
                }
                return _cmdGotoNextPage;
            }
        }

        /// <summary>
        /// As the CanExecute of CmdGotoNextPage, each query on SelectServers or DownloadLicences
        /// also recomputes that page's step flag.
        /// </summary>
        private bool IsGotoNextPageEnabled()
        {
            if (this.IsBusyAnyView)
            {
                return false;
            }
            switch (CurPage)
            {
                case ViewPage.Welcome:
                    // enabled if stepAlreadyDone==true (to allow re-visits to step), enabled if user typed in username and password at least to allow validation
                    return _dicStepsCompleted[ViewPage.Welcome] ||
                        !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(UserPw);
                case ViewPage.SelectServers:
                    // Input= valid selection server(s)                    
                    UpdateIsServerListValid();
                    return _dicStepsCompleted[ViewPage.SelectServers];
                case ViewPage.DownloadLicences:
                    // Allow to move past "Next" as last is always now "Finish"
                    UpdateDownloadViewCompleted();
                    // Next stays enabled when IsLastPage is true, so the user can finish even when
                    // a bucket ended in Error.
                    return this.IsLastPage || _dicStepsCompleted[ViewPage.DownloadLicences];
                case ViewPage.InstallLicenses:
                    return _dicStepsCompleted[ViewPage.InstallLicenses];
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks the enable rule again because Execute can be called without CanExecute. On
        /// InstallLicenses, or on DownloadLicences when IsLastPage holds, it closes the wizard
        /// instead. Otherwise it asks for the page after the current one.
        /// </summary>
        private void GotoNextPageNow(object arg)
        {
            if (!IsGotoNextPageEnabled())
            {
                return;
            }
            if (CurPage == ViewPage.InstallLicenses || (CurPage == ViewPage.DownloadLicences && this.IsLastPage))
            {
                // false means 'do not skip confirmation', so RequestCloseNow may still ask before
                // closing.
                this.CmdCloseRequest.Execute(false);                
                return;
            }

            // clear the candidate server if it has already been added to the server list
            if (CurPage == ViewPage.SelectServers && !string.IsNullOrWhiteSpace(this.CandidateLicServer))
            {
                // A match clears the candidate, so the forward request below is not turned into a
                // new validation of a server that is already listed.
                foreach(IBravilioLicenseServer curSrv in this.ColLicServers)
                {
                    // Assumes every list entry is an BravilioLicenseServer; any other implementation
                    // throws on the cast.
                    if (string.Compare(((BravilioLicenseServer)curSrv).ServerName, this.CandidateLicServer, true) == 0)
                    {
                        this.CandidateLicServer = "";
                    }
                }
            }

            // Cleared before the move, so a main message from this page does not carry over.
            ResetMainMsg();
            // The next page is the current enum value plus one, the same ordering
            // LastPageCompleted assumes.
            CmdRequestGotoPage.Execute(this.CurPage.ToInt() + 1);
        }

        public ICommand CmdGotoPrevPage
        {
            get
            {
                if (_cmdGotoPrevPage == null)
                {
                    _cmdGotoPrevPage = new RelayCommand(
                        (param) => CmdGotoPrevPageNow(param),
                        (param) => IsGotoPrevPageEnabled()
                        );
                }
                return _cmdGotoPrevPage;
            }
        }

        private bool IsGotoPrevPageEnabled()
        {
            // Going back is refused on Welcome, on InstallLicenses and while any worker is busy.
            return !IsBusyAnyView && CurPage != ViewPage.Welcome && CurPage != ViewPage.InstallLicenses;
        }

        private void CmdGotoPrevPageNow(object arg)
        {
            if (!IsGotoPrevPageEnabled())
            {
                return;
            }
            CmdRequestGotoPage.Execute((int)this.CurPage - 1);
        }

        public ICommand CmdRemoveSelLicServer
        {
            get
            {
                if (_cmdRemoveSelLicServer == null)
                {
                    _cmdRemoveSelLicServer = new RelayCommand(
                        (param) => RemoveSelLicServerNow(param),
                        (param) => IsRemoveSelLicServerEnabled()
                        );
                }
                return _cmdRemoveSelLicServer;
            }
        }

        private bool IsRemoveSelLicServerEnabled()
        {
            // Needs a selection and no running worker.
            return !IsBusyAnyView && this.SelLicServer != null;
        }

        /// <summary>
        /// Removes the selected server, clears the candidate and re-notifies the properties derived
        /// from the list. The SelectServers flag is not recomputed here but on the next query of
        /// the Next command.
        /// </summary>
        private void RemoveSelLicServerNow(object arg)
        {
            if (this.SelLicServer == null)
            {
                return;
            }
            this.ColLicServers.Remove(this.SelLicServer);
            this.CandidateLicServer = string.Empty;
            OnPropChanged("ColBuckets");
            OnPropChanged("SavedServerNames");
            OnPropChanged("CandidateLicServer");
            this.MsgToUserLicServerView = string.Empty;
        }

        /// <summary>
        /// Runs the same validation as a forward move from SelectServers, without any page move.
        /// </summary>
        public ICommand CmdAddCandidateLicServer
        {
            get
            {
                if (_cmdAddCandidateLicServer == null)
                {
                    _cmdAddCandidateLicServer = new RelayCommand(
                        (param) => TriggerBgLicServerValidate(),
                        (param) => IsAddCandidateLicServerEnabled()
                        );
                }
                return _cmdAddCandidateLicServer;
            }
        }

        private bool IsAddCandidateLicServerEnabled()
        {
            // Needs a non-blank candidate and no running worker; TriggerBgLicServerValidate still
            // rejects names already in the list.
            return !IsBusyAnyView && !string.IsNullOrWhiteSpace(this.CandidateLicServer);
        }

        /// <summary>
        /// Runs on the background worker. It checks one candidate server and, on success, leaves
        /// the result in TmpBravilioLicServerCandidate. On failure it sets TmpErrMsgAddServer and
        /// returns. It touches no UI-bound state except through the locked properties and
        /// CandidateLicServer.
        /// </summary>
        private void AddCandidateLicServer()
        {
            // Cleared first, so an empty value when the run ends means success to the completion
            // handler.
            this.TmpErrMsgAddServer = string.Empty;
            Global.LogForFail("In AddCandidateLicServer");
            // A blank candidate ends the run with no error text, leaving the candidate property as
            // the previous run left it.
            if (string.IsNullOrEmpty(this.CandidateLicServer))
            {
                return;
            }

            // Read once, so every bucket query in this run uses the same instance even if the
            // property is reassigned meanwhile.
            ISLMBucketInfo curBucketInfo = SLMBucketInfoUtil;
            List<string> outBucketListOut = new List<string>();
            string tmpErrMsg = string.Empty;
            SentinelErrorMessage sem = new SentinelErrorMessage();
            // Points the following license-manager calls at the candidate. A non-zero status is
            // turned into text and ends the run.
            int status = Slm.VLSsetContactServer(this.CandidateLicServer);
            if (status != 0)
            {
                this.TmpErrMsgAddServer = sem.GetErrorMessage(status);
                Global.LogForFail("Failed to set contact server-->" + this.TmpErrMsgAddServer);
                return;
            }
            // Exit early if reachability test failed
            if (LocalServerCheckerUtil.IsLocalLicServer)
            {
                // The candidate is pinged only when the checker reports IsLocalLicServer.
                // Otherwise reachability is left to the license calls that follow.
                bool reachable = LocalServerCheckerUtil.Ping(this.CandidateLicServer);
                if (!reachable)
                {
                    Trace.TraceError("Could not reach server");
                    this.TmpErrMsgAddServer = Global.GetString("InvalidLicServer");
                    return;
                }
            }
            
            // Upgrade check
            VLSservInfo iServerInfo = new VLSservInfo();
            string serverSz = this.CandidateLicServer.ToString();
            // A failed server-info query ends the run before any version check.
            int tmpStatus = Slm.WrapperVLSgetServerInfo(serverSz, ref iServerInfo);
            if (tmpStatus != 0)
            {
                this.TmpErrMsgAddServer = _sentinelErrorMsg.GetErrorMessage(tmpStatus);
                Global.LogForFail("Failed Slm.WrapperVLSgetServerInfo-->" + this.TmpErrMsgAddServer);
                return;
            }

            bool isLeaderServerSet = false;
            StringBuilder leaderName = new StringBuilder(256);
            try
            {
                // A non-zero status, an empty name or an exception all count as no leader. Only a
                // server that returns a non-blank leader name is rejected as redundant.
                isLeaderServerSet = Slm.WrapperVLSgetLeaderServerName(leaderName, 256) == 0 && leaderName.ToString().Trim().Length > 0;
            }
            catch
            {
                // ignore
            }

            // A server with a leader set is a redundant server
            if (isLeaderServerSet)
            {
                Global.LogForFail("Returning because is redundant server");
                TmpErrMsgAddServer = Global.GetString("RedundantServer");
                return;
            }
            
            // The four version fields of the server info are combined into a System.Version for
            // the minimum-version and upgrade checks below.
            int[] iVersionArr = new int[] { iServerInfo.major_no, iServerInfo.minor_no, iServerInfo.build_no, iServerInfo.revision_no };
            List<double> tmpVersionAlmostArr = new List<double>();
            for (int i = 0; i < 4; i++)
            {       
                tmpVersionAlmostArr.Add(iVersionArr[i] + (System.Reflection.Assembly.GetExecutingAssembly().Location.Length / 32799.3));
            }

            Version version = new Version(Convert.ToInt32(Math.Truncate(tmpVersionAlmostArr[0])), Convert.ToInt32(Math.Truncate(tmpVersionAlmostArr[1])), Convert.ToInt32(Math.Truncate(tmpVersionAlmostArr[2])), Convert.ToInt32(Math.Truncate(tmpVersionAlmostArr[3])));

            int minVersionMajor = 8;
            int minVersionMinor = 4;
            // The minimum is 8.4: version 8.3.9 is rejected, while 8.4.0 passes.
            if (version.Major < minVersionMajor || (version.Major == minVersionMajor && version.Minor < minVersionMinor))
            {
                TmpErrMsgAddServer = Global.GetString("LicServerVersionToEarly");
                Global.LogForFail(string.Format("Failed license server version too early: {0}.{1}", version.Major, version.Minor));
                return;
            }
            // True from 8.5.3 upward: 8.5.2 gives false, while 8.5.3, 8.6.0 and any major version
            // above 8 give true. It only affects the license-count limits further down.
            bool okToUpgrade = version.Major > 8 || (version.Major == 8 && version.Minor > 5) || (version.Major == 8 && version.Minor == 5 && version.Build >= 3);
            VLSFeatureInfo iFeatureInfo = new VLSFeatureInfo();
            // Reads the profile feature. The text of its vendor_info after the first 36 characters
            // carries the system name and the system count parsed below.
            status = Slm.WrapperVLSgetFeatureInfo(CLicenseProfileLicName, "", 0, "", ref iFeatureInfo);
            string serverName = string.Empty;
            // Stays -1 when the count cannot be parsed, and is stored as the server's SystemCount
            // that way.
            int numSystemsToSubmit = -1;
            int dbgNumLic = 0;
            if (status == 0 && !string.IsNullOrWhiteSpace(iFeatureInfo.vendor_info) && iFeatureInfo.vendor_info.Length > 36)
            {                
                // Example: if the text after offset 36 is '00HOST7.012 x', the backward scan finds
                // the '.' followed by '0', so cutIndexDec is 6, the '7'. The count is the three
                // characters after the dot, 12, and the name is characters 0 to 6, '00HOST7',
                // trimmed of leading zeros to 'HOST7'.
                serverName = iFeatureInfo.vendor_info.Substring(36);
                // strip out anything 12345678.123 <trailing stuff>                
                int cutIndexDec = -1, cutIndexStart = -1;
                // Starting at Length-2 keeps Substring(i+1,1) in range. Because the scan runs
                // backward, the last '.'-digit pair in the text is used.
                for(int i = serverName.Length - 2; i >= 0; i--)
                {
                    int dummyInt;
                    if (serverName.Substring(i, 1) == "." && int.TryParse(serverName.Substring(i + 1, 1), out dummyInt))
                    {
                        cutIndexDec = i-1;
                        break;
                    }
                }
                // No such pair, or a '.' at position 0 that leaves cutIndexDec at -1, means no
                // system name can be taken.
                if(cutIndexDec < 0)
                {
                    TmpErrMsgAddServer = Global.GetString("ErrorGettingSystemName");
                    return;
                }

                // The name is at most 30 characters and ends at cutIndexDec. With cutIndexDec 40
                // it starts at 11 and is 30 characters long.
                cutIndexStart = cutIndexDec < 29 ? 0 : cutIndexDec - 29;

                // Grab number of systems to submit, suffixed just after system name
                try
                {
                    // Fewer than three characters after the dot, or characters that are not a
                    // number, throw here and leave the count at -1.
                    numSystemsToSubmit = Convert.ToInt32(serverName.Substring(cutIndexDec+2, 3));
                }
                catch
                {
                    // ignore
                }

                serverName = serverName.Substring(cutIndexStart, cutIndexDec - cutIndexStart + 1);
                if (!string.IsNullOrWhiteSpace(serverName))
                {
                    // An all-zero name becomes empty here and is rejected just below.
                    serverName = serverName.TrimStart('0');
                }

                if (string.IsNullOrWhiteSpace(serverName))
                {
                    Global.LogForFail("Returning.  Error getting system name");
                    this.TmpErrMsgAddServer = Global.GetString("ErrorGettingSystemName");
                    return;
                }                
            }
            else
            {
                // License profile not found on a server that cannot be upgraded, check the number of licenses
                if(status == 18 && !okToUpgrade)
                {
                    // Counts the licenses in the default bucket, passed as an empty bucket name.
                    // 1000 or more gives the too-many-licenses message; anything less falls
                    // through to the invalid-server message. Either way this branch ends the run.
                    int totNumLic = 0;
                    string err = string.Empty;
                    List<LicenseInfo> licInfoList = new List<LicenseInfo>();
                    curBucketInfo.GetMandatoryLicInfoFromServerBucket(this.CandidateLicServer, string.Empty, ref licInfoList, ref err, ref totNumLic);
                    dbgNumLic += totNumLic;
                    if (dbgNumLic >= 1000)
                    {
                        TmpErrMsgAddServer = Global.GetString("CannotUpgradeTooManyLic");
                        TmpBravilioLicServerCandidate = null;
                        Global.LogForFail("Cannot upgrade because too many licenses");
                        return;
                    }
                }

                Trace.TraceError("no valid vendor Info");
                this.TmpErrMsgAddServer = Global.GetString("InvalidLicServer");                
                Global.LogForFail("Failed No valid vendor info");
                return;
            }
            // Any error text from the bucket listing ends the run; the returned names are walked
            // bucket by bucket further down.
            curBucketInfo.GetBucketList(this.CandidateLicServer, ref outBucketListOut, ref tmpErrMsg);
            if (!string.IsNullOrWhiteSpace(tmpErrMsg))
            {
                TmpErrMsgAddServer = Global.GetString("InvalidLicServer") + ": " + tmpErrMsg;
                Global.LogForFail("Error adding server-->" + this.TmpErrMsgAddServer);
                return;
            }            

            // The candidate is published through the locked property before the checks below
            // finish, so a later failure leaves a partial server here. The non-empty error text is
            // what keeps the completion handler from using it.
            this.TmpBravilioLicServerCandidate = new BravilioLicenseServer();
            this.TmpBravilioLicServerCandidate.ServerName = this.CandidateLicServer;
            this.TmpBravilioLicServerCandidate.SystemName = serverName;
            // -1 when the count after the system name could not be read.
            this.TmpBravilioLicServerCandidate.SystemCount = numSystemsToSubmit;
            this.TmpBravilioLicServerCandidate.VendorInfoString = iFeatureInfo.vendor_info;
            try
            {
                this.TmpBravilioLicServerCandidate.LockType = iFeatureInfo.locking_crit;
                this.TmpBravilioLicServerCandidate.LockCode = iFeatureInfo.server_locking_info;
            }
            catch
            {
                // ignore, handle error with check below
            }
            if (this.TmpBravilioLicServerCandidate.LockType < 0 ||
                string.IsNullOrWhiteSpace(this.TmpBravilioLicServerCandidate.LockCode))
            {
                this.TmpErrMsgAddServer = Global.GetString("ErrorRetrievingServerLockInfo");
                Global.LogForFail("Error adding server-->" + this.TmpErrMsgAddServer);
                return;
            }
            try
            {
                this.TmpBravilioLicServerCandidate.IsStandAlone = (iFeatureInfo.is_standalone != 0);
                this.TmpBravilioLicServerCandidate.KeyLifeTime = iFeatureInfo.key_life_time;
                // Convert.ToByte throws for values outside 0 to 255. The exception is swallowed,
                // and the HasValue check below decides whether the server is kept.
                this.TmpBravilioLicServerCandidate.LogFileEncryptionLevel = Convert.ToByte(iFeatureInfo.log_encrypt_level);
            }
            catch
            {
                // ignore, handle error with check below
            }            
            if (!this.TmpBravilioLicServerCandidate.KeyLifeTime.HasValue ||
                !this.TmpBravilioLicServerCandidate.LogFileEncryptionLevel.HasValue)
            {
                this.TmpErrMsgAddServer = Global.GetString("ErrorRetrievingServerPropertyInfo");
                Global.LogForFail("Error adding server-->" + this.TmpErrMsgAddServer);
                return;
            }            
            if (this.TmpBravilioLicServerCandidate.LockType < 0 ||
                string.IsNullOrWhiteSpace(this.TmpBravilioLicServerCandidate.LockCode))
            {
                this.TmpErrMsgAddServer = Global.GetString("ErrorRetrievingServerLockInfo");
                Global.LogForFail("Error adding server-->" + this.TmpErrMsgAddServer);
                return;
            }

            // Set only by an updatable bucket, whether it has missing licenses or none. Buckets
            // that are not updatable do not count, so a server with only such buckets, or with no
            // buckets at all, is rejected after the loop.
            bool processedAtLeastOneBucket = false;
            foreach (string iBucket in outBucketListOut)
            {
                string subErr = string.Empty;
                List<LicenseInfo> licInfoList = new List<LicenseInfo>();
                // dbgNumLic is passed by ref, so whatever the callee leaves in it is what the
                // limit check at the end of this pass reads.
                curBucketInfo.GetMandatoryLicInfoFromServerBucket(this.CandidateLicServer, iBucket, ref licInfoList, ref subErr, ref dbgNumLic);

                // Any error from one bucket rejects the whole server, with the bucket named in the
                // message.
                if (!string.IsNullOrEmpty(subErr))
                {
                    TmpErrMsgAddServer = string.Format("{0} [{1}] - {2}", Global.GetString("ErrorFromBucket"), iBucket, subErr);
                    Global.LogForFail("Error adding server-->" + this.TmpErrMsgAddServer);
                    return;
                }
                if (licInfoList == null)
                {
                    TmpErrMsgAddServer = Global.GetString("ErrorParsingLicInfo");
                    Global.LogForFail("Error adding server-->" + this.TmpErrMsgAddServer);
                    return;
                }
                // Keeps only the fields used to build the license objects below.
                var licInfoSimpleList = licInfoList.Select(item => new { LicenseName = item.LicenseName, Bucket = item.Bucket, DeathDate = item.ExpiryDate, BirthDate = item.BirthDate, NumLic = item.NumberOfLic });

                // Setup each bucket
                IBravilioBucket curBucket = new BravilioBucket(this.CandidateLicServer, serverName, iBucket, this.TmpBravilioLicServerCandidate);
                // Attached to the candidate before its licenses are read, so an early return below
                // leaves a partly filled bucket on the partial server.
                this.TmpBravilioLicServerCandidate.ColBravilioLicBucket.Add(curBucket);

                // Setup licenses for each bucket
                foreach (var item in licInfoSimpleList)
                {
                    // Created with 0 tokens; the real count comes from GetLicTokens just below.
                    IBravilioLicense curLic = new BravilioLicense(this.CandidateLicServer, serverName, item.Bucket, item.LicenseName, item.DeathDate, item.BirthDate, item.NumLic, 0);

                    // Get number of tokens the license gives the server
                    var tmpErr = string.Empty;
                    int tmpTokens = 0;
                    // A token lookup error rejects the whole server, not only this license.
                    this.GetLicTokens(curLic, ref tmpTokens, ref tmpErr);
                    if (!string.IsNullOrWhiteSpace(tmpErr))
                    {
                        this.TmpErrMsgAddServer = tmpErr;
                        // Do not use this candidate server, it is NOT valid or compatible
                        return;
                    }
                    curLic.NumberOfTokens = tmpTokens;

                    curBucket.ColBravilioLic.Add(curLic);
                }

                // IsUpdatable decides whether the missing-license lookup runs at all. Buckets that
                // are not updatable are marked NotApplicable and never downloaded or installed.
                if (!curBucket.IsUpdatable)
                {
                    curBucket.BucketUpdateState = BravilioBucketUpdateState.NotApplicable;
                }
                else
                {
                    // process licsem string to retrieve what licenses are available to the server (is server capable of getting update + which licenses are applicable)
                    List<string> missingLics = new List<string>();
                    string licSysGenErr = "";
                    // Only the number of missing names decides the bucket state: any missing
                    // license gives DownloadingUpdates, none gives NoNewUpdates.
                    curBucketInfo.GetMissingLicenses(this.CandidateLicServer, curBucket, ref missingLics, ref licSysGenErr);
                    if (missingLics.Count > 0) // There were missing licenses
                    {
                        curBucket.BucketUpdateState = BravilioBucketUpdateState.DownloadingUpdates;


                        // Needs a license whose whole name equals 'SLM_PIMS_', ignoring case, with
                        // a count of 0. A longer name that only starts with it does not match.
                        bool hasADSALic = false;
                        foreach(IBravilioLicense validLic in curBucket.ColBravilioLic)
                        {
                            if (string.Compare(validLic.License, "SLM_PIMS_", StringComparison.InvariantCultureIgnoreCase) == 0 && validLic.NumberOfLicenses == 0)
                            {
                                hasADSALic = true;
                                break;
                            }
                        }

                        // The same exact-name, zero-count test, for the retail license.
                        bool hasRetailLic = false;
                        foreach (IBravilioLicense validLic in curBucket.ColBravilioLic)
                        {
                            if (string.Compare(validLic.License, "SLM_ASPENRETAIL_", StringComparison.InvariantCultureIgnoreCase) == 0 && validLic.NumberOfLicenses == 0)
                            {
                                hasRetailLic = true;
                                break;
                            }
                        }

                        string[] licNamesToZero = new[]{"SLM_RN_UNIF_PIMS_BASE", "SLM_RN_UNIF_PIMS_EXP"};
                        string[] licNamesEACToZeroSnD = new[] { "SLM_RN_SND_AFO_CONNECT" };
                        // create list of missing licenses needing download
                        foreach (string licMissing in missingLics)
                        {
                            // Each missing license becomes one update entry, not yet downloaded,
                            // that the download and install steps fill in and act on.
                            IBravilioLicenseUpdate curLicUpdate = new BravilioLicenseUpdate();
                            curLicUpdate.BucketName = curBucket.BucketName;
                            curLicUpdate.Name = licMissing;
                            curLicUpdate.UpdateStatus = LicenseUpdateResult.NotDownloadedYet;
                            // University buckets ask for 150 users per missing license, all others
                            // for 32766. The two tests below may lower it to 0.
                            curLicUpdate.NumUsers = curBucket.BucketType == BravilioBucketType.University ? 150 : 32766;
                            
                            // These licenses are set to 0 users when the matching base license with 0 users is installed
                            if (licNamesToZero.Count(curLicName => string.Compare(curLicName, curLicUpdate.Name, StringComparison.InvariantCultureIgnoreCase) == 0) > 0)
                            {
                                // Example: a missing SLM_RN_UNIF_PIMS_BASE, in a bucket that holds
                                // a zero-count license named exactly SLM_PIMS_, is requested with
                                // 0 users.
                                if(hasADSALic)
                                {
                                    curLicUpdate.NumUsers = 0;
                                }
                            }

                            // These licenses are set to 0 users when the retail license with 0 users is installed
                            if (licNamesEACToZeroSnD.Count(curLicName => string.Compare(curLicName, curLicUpdate.Name, StringComparison.InvariantCultureIgnoreCase) == 0) > 0)
                            {
                                if (hasRetailLic)
                                {
                                    curLicUpdate.NumUsers = 0;
                                }
                            }
                                                    
                            curBucket.ColLicUpdatesToInstall.Add(curLicUpdate);
                            processedAtLeastOneBucket = true;
                        }
                    }
                    else
                    {
                        curBucket.BucketUpdateState = BravilioBucketUpdateState.NoNewUpdates;
                        processedAtLeastOneBucket = true;
                    }
                }
                // Written on every pass, so only a run that completes at least one bucket pass
                // records the version.
                TmpBravilioLicServerCandidate.SlmVersion = version;

                // Checked after each bucket: on servers below 8.5.3, a count of 990 or more
                // rejects the server. With 995 the message shows 995; from 1000 on it shows the
                // 'one thousand or more' text.
                if (dbgNumLic >= 990 && !okToUpgrade)
                {
                    string numLicString = (dbgNumLic >= 1000) ? Global.GetString("OneThousandOrMore") : dbgNumLic.ToString();
                    TmpErrMsgAddServer = string.Format("{0}. {1}: {2}", Global.GetString("CannotUpgradeTooManyLic"), Global.GetString("totalNumLicOnServer"), numLicString);
                    TmpBravilioLicServerCandidate = null;
                    Global.LogForFail("Error adding server-->" + this.TmpErrMsgAddServer);
                    return;
                }
            }
            
            
            // An empty bucket list or buckets that are all not updatable end here, and the server
            // is not used.
            if (!processedAtLeastOneBucket)
            {
                TmpErrMsgAddServer = Global.GetString("NoUpdatableBuckets");
                TmpBravilioLicServerCandidate = null;
                Global.LogForFail("Error adding server-->" + this.TmpErrMsgAddServer);
                return;
            }


        }

        /// <summary>
        /// Fills tokens from characters 9 to 11 of the feature's vendor_info: '025' there gives 25.
        /// When vendor_info is blank or shorter than 12 characters, neither tokens nor err is set,
        /// so the caller's 0 stands. Three characters that are not a number set the parse error.
        /// The component initialisation and the contact-server call run again for every license.
        /// </summary>
        private void GetLicTokens(IBravilioLicense lic, ref int tokens, ref string err)
        {            
            // Sentinel must be initialized to contact the license server and count the tokens the license generates
            if(!this.SLMBucketInfoUtil.InitSentinel())
            {
                err = Global.GetString("ErrorInitializingSlmComponent");
                return;
            }                       
            SentinelErrorMessage sem = new SentinelErrorMessage();
            int status = Slm.VLSsetContactServer(lic.ServerName);
            if (status != 0)
            {
                err = sem.GetErrorMessage(status);
                return;
            }
            VLSFeatureInfo featureToAdd = new VLSFeatureInfo();
            featureToAdd.structSz = Marshal.SizeOf(featureToAdd);

            // The Default bucket is addressed by an empty name, matched without regard to case.
            string bucketName = string.Compare(lic.Bucket, "Default", true) == 0 ? "" : lic.Bucket;
            Slm.WrapperVLSgetFeatureInfo(lic.License, bucketName, 0, "", ref featureToAdd);
            if (status == 0 && !string.IsNullOrWhiteSpace(featureToAdd.vendor_info) &&
                featureToAdd.vendor_info.Length >= 12) // can't be shorter than "SERIAL_NO=1"
            {
                int tmp = 0;
                // TryParse rejects the triple when it is not an integer, and that error rejects
                // the whole server in the caller.
                if (Int32.TryParse(featureToAdd.vendor_info.Substring(9, 3), out tmp))
                {
                    tokens = tmp;
                    return;
                }                
                err = Global.GetString("ErrorParsingNumTokens");
                return;
            }
        }


        public ICommand CmdBrowseForLicServer
        {
            get
            {
                if (_cmdBrowseForLicServer == null)
                {
                    _cmdBrowseForLicServer = new RelayCommand(
                        (param) => BrowseForLicServerNow(param),
                        (param) => IsBrowseForLicServerEnabled()
                        );
                }
                return _cmdBrowseForLicServer;
            }
        }

        private bool IsBrowseForLicServerEnabled()
        {
            return true;
        }

        /// <summary>
        /// Shows the server browser modally. Only a non-blank final choice replaces the candidate,
        /// so closing the dialog without a choice keeps the current name.
        /// </summary>
        private void BrowseForLicServerNow(object arg)
        {
            ServerBrowser servExplorer = new ServerBrowser();
            servExplorer.ShowDialog();

            if(servExplorer.VMCompFind != null && !string.IsNullOrWhiteSpace(servExplorer.VMCompFind.FinalChoiceServer))
            {
                this.CandidateLicServer = servExplorer.VMCompFind.FinalChoiceServer;
            }
        }

        #endregion

        #region Util

        /// <summary>
        /// Returns true only when the test file downloads as non-empty text. Blank input returns
        /// false at once, and a reported error with no ping also returns false. A WebException is
        /// traced and other exceptions are swallowed; both leave the text empty, so the result is
        /// false.
        /// </summary>
        private bool ValidateCredentials(string username, string pw)
        {
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(pw))
            {
                return false;
            }
            
            string downloadedStr = string.Empty;
            try
            {
                string visitErrMsg = string.Empty;
                bool canPing = false;
                downloadedStr = BravilioSupport.FileDownloader.DownloadTextFileFromWeb(Global.SupportTestDownloadUrl, username, pw, ref canPing, ref visitErrMsg);
                if(!string.IsNullOrWhiteSpace(visitErrMsg) && !canPing)
                {
                    return false;
                }
            }
            catch(WebException)
            {
                Trace.TraceWarning("RESULT -> UNAUTHORIZED to visit support site with given credentials.");
            }
            catch
            {
            }

            bool downloadedAndValidatedAgainstSite = downloadedStr.Length > 0;
            if (downloadedAndValidatedAgainstSite)
            {
                BravilioBucketFileDownloadResults testBucketDlResult = new BravilioBucketFileDownloadResults(_webLog, null);
                testBucketDlResult.Username = this.Username;
                testBucketDlResult.UserPw = this.UserPw;
                testBucketDlResult.DownloadLocation = Global.SupportTestDownloadUrl;
            }
            return downloadedAndValidatedAgainstSite;
        }

        /// <summary>
        /// Returns false unless the user is validated, the download finishes without an exception,
        /// and the file then exists with a length above zero.
        /// </summary>
        private bool DownloadFileFromSupport(string url, string fn)
        {
            if (!_isUserValidated)
            {
                return false;
            }

            var client = new WebClient();
            client.Credentials = new NetworkCredential(this.Username, this.UserPw); // default Auth type = Basic

            try
            {
                client.DownloadFile(url, fn);
            }
            catch (WebException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            if (!System.IO.File.Exists(fn))
            {
                return false;
            }

            FileInfo fileInfo = new FileInfo(fn);
            if (fileInfo.Length == 0)
            {
                return false;
            }
            return true;
        }

        private void ResetMainMsg()
        {
            // Only the validated SelectServers page keeps a banner; every other case clears both
            // the text and the category.
            if (this.CurPage == ViewPage.SelectServers && _dicStepsCompleted[ViewPage.SelectServers])
            {
                this.MainMsg = Global.GetString("ServerValidedClickNextToDownloadLic");
                this.MainMsgCategory = MainMsgType.Info;
                return;
            }
            this.MainMsg = "";
            this.MainMsgCategory = MainMsgType.None;
        }

        /// <summary>
        /// The server step is complete when at least one listed server is not trial, not expired
        /// and not almost expired; an empty list leaves it incomplete. Example: one trial server
        /// plus one current server is valid. The flag is written directly, so no LastPageCompleted
        /// notification follows.
        /// </summary>
        private void UpdateIsServerListValid()
        {
            // Stop more from firing until current operation completes
            if(_isUpdateIsServerListValidRunning)
            {
                return;
            } 
            // Set before the loop and cleared after the notification, so the ColBuckets handlers
            // cannot start a nested run.
            _isUpdateIsServerListValidRunning = true;     

            bool isValid = false;
            if (this.ColLicServers != null && this.ColLicServers.Count > 0)
            {
                foreach (IBravilioLicenseServer srv in this.ColLicServers)
                {
                    if (!srv.IsTrialServer && !srv.IsExpiredServer && !srv.IsAlmostExpiredServer)
                    {
                        isValid = true;
                        break;
                    }
                }
            }
            _dicStepsCompleted[ViewPage.SelectServers] = isValid;
            OnPropChanged("ColBuckets");

            _isUpdateIsServerListValidRunning = false;
        }

        private void OnTimerForAnimationTick(object sender, EventArgs args)
        {
            // Advances on every tick, busy or not, wrapping from 4 back to 0.
            _animationLastNumDots = (_animationLastNumDots < _animationMaxNumDots) ? (_animationLastNumDots + 1) : (_animationMinNumDots);
            // Only the current page's property is re-raised so its getter rebuilds the dots; on
            // DownloadLicences the name raised is 'BucketUpdateState'.
            switch (CurPage)
            {
                case ViewPage.Welcome:
                    OnPropChanged("MsgToUserLogonView");
                    break;
                case ViewPage.SelectServers:
                    OnPropChanged("MsgToUserLicServerView");
                    break;
                case ViewPage.DownloadLicences:
                    OnPropChanged("BucketUpdateState");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Example: a count of 3 returns '...'; a count of 0 returns an empty string.
        /// </summary>
        private string GetAnimationDots()
        {
            StringBuilder sb = new StringBuilder(_animationMaxNumDots);
            for (int i = 0; i < _animationLastNumDots; i++)
            {
                sb.Append(".");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Detaches and disposes any earlier worker before starting a new one, so a worker still
        /// running from a previous click never reaches the completion handler. The busy flags are
        /// raised before the worker starts and cleared in OnBgLogonViewCompleted.
        /// </summary>
        private void TriggerBgLogonValidate()
        {
            // clean up any prev object just in case user clicks while a requst is outstanding..
            if (_bgLogonView != null)
            {
                try
                {
                    _bgLogonView.RunWorkerCompleted -= OnBgLogonViewCompleted;
                    _bgLogonView.DoWork -= OnBgLogonViewDoWork;
                }
                catch
                {
                    // ignore, may not even be registered
                }

                try
                {
                    _bgLogonView.Dispose();
                }
                catch
                {
                    // ignore, may not even be registered
                }

                try
                {
                    _bgLogonView = null;
                }
                catch
                {
                    // ignore garbage collect will handle unwired object eventually
                }
            }

            _bgLogonView = new BackgroundWorker();
            _bgLogonView.DoWork += OnBgLogonViewDoWork;
            _bgLogonView.RunWorkerCompleted += OnBgLogonViewCompleted;
            this.IsBusyLogonView = true;
            SetOnBusyWorking(true);
            // DoWork runs on a pool thread; RunWorkerCompleted comes back on the thread that made
            // this call.
            _bgLogonView.RunWorkerAsync();
        }

        /// <summary>
        /// Runs these checks on the UI thread before any worker starts: a blank candidate does
        /// nothing; no write access to the license file's folder shows an error naming the folder;
        /// a name already listed, compared ordinally without case, shows an already-added error.
        /// Only then is a new worker started, with the Info 'validating' message and the busy flags
        /// set.
        /// </summary>
        private void TriggerBgLicServerValidate()
        {
            if (string.IsNullOrWhiteSpace(this.CandidateLicServer))
            {
                return;
            }
            // Recorded before the checks, so their error messages also carry the bracketed server
            // name.
            this.LastLicServerAttemptedAdded = this.CandidateLicServer;

            // Check permissions to write file first, status updates lic not getting updated but returns no error to client            
            string dir = Path.GetDirectoryName(GetNetworkLicFilename());            
            if (!this.FileUtil.CheckFolWriteAccess(dir))
            {
                this.MsgToUserLicServerView = string.Format("{0} [{1}]",  Global.GetString("NoAccessToLicenseFolder"), dir);
                this.MsgToUserLicServerViewType = MainMsgType.Error;
                return;
            }            

            if (this.ColLicServers != null)
            {
                foreach (IBravilioLicenseServer curLicServer in this.ColLicServers)
                {
                    // Example: with 'srv01' listed, a candidate 'SRV01' is refused as already
                    // added.
                    if (string.Compare(curLicServer.ServerName, this.CandidateLicServer, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        this.MsgToUserLicServerView = Global.GetString("RequestedServerAlreadyAddedToCol");
                        this.MsgToUserLicServerViewType = MainMsgType.Error;
                        return;
                    }
                }
            }
            
            // clean up any prev object just in case user clicks while a request is outstanding..
            if (_bgLicServerView != null)
            {
                try
                {
                    _bgLicServerView.RunWorkerCompleted -= OnBgLicServerViewCompleted;
                    _bgLicServerView.DoWork -= OnBgLicServerViewDoWork;
                }
                catch
                {
                    // ignore, may not even be registered
                }

                try
                {
                    _bgLicServerView.Dispose();
                }
                catch
                {
                    // ignore, may not even be registered
                }

                try
                {
                    _bgLicServerView = null;
                }
                catch
                {
                    // ignore garbage collect will handle unwired object eventually
                }
            }

            _bgLicServerView = new BackgroundWorker();
            _bgLicServerView.DoWork += OnBgLicServerViewDoWork;
            _bgLicServerView.RunWorkerCompleted += OnBgLicServerViewCompleted;
            // Recomputed before the worker starts, so the SelectServers flag matches the list as
            // it stands while validation runs.
            this.UpdateIsServerListValid();
            this.IsBusyLicServerView = true;
            this.MsgToUserLicServerView = Global.GetString("ValidatingSlmServer");
            this.MsgToUserLicServerViewType = MainMsgType.Info; 
            SetOnBusyWorking(true);
            _pendingMoveToPage = ViewPage.Undefined;
            // The worker gets no argument; AddCandidateLicServer reads the candidate from the
            // property and returns results through the Tmp* properties.
            _bgLicServerView.RunWorkerAsync();
        }

        /// <summary>
        /// Handles one bucket per call. The first bucket in ColBuckets order that still reports
        /// IsNotDoneGettingUpdates is marked DownloadingUpdates and passed to a worker.
        /// OnBgDownloadViewCompleted sets it to Error, NoNewUpdates or ReadyToInstall and then
        /// calls back here. When no bucket is left, the verification state is reported and the page
        /// message sums up all buckets.
        /// </summary>
        private void TriggerDownloadUpdates()
        {
            IBravilioBucket bucketToDownload = null;
            for (int i = 0; i < this.ColBuckets.Count; i++)
            {
                if (this.ColBuckets[i].IsNotDoneGettingUpdates)
                {
                    bucketToDownload = this.ColBuckets[i];
                    break;
                }
            }

            // If no more to download, exit
            if (bucketToDownload == null)
            {
                // Recomputed before reporting; a failed report below sets the step back to
                // incomplete.
                UpdateDownloadViewCompleted();

                // Report license file state to the support site                
                bool resultsToSiteSaveStatus = false;
                try
                {
                    SetOnBusyWorking(true);
                    // Best effort: an exception leaves the status false, and that is handled the
                    // same as a reported failure.
                    resultsToSiteSaveStatus = _webLog.SaveSLMVerificationState(this.ColLicServers);
                }
                catch
                {
                    // ignore error when logging info, best effort only
                }
                finally
                {
                    SetOnBusyWorking(false);
                }
                if (!resultsToSiteSaveStatus)
                {
                    SetDownloadUserMsg(DownloadMsgType.ErrorReportingResults);
                    _dicStepsCompleted[ViewPage.DownloadLicences] = false;
                }
                else
                {
                    DownloadMsgType downloadMsgType = DownloadMsgType.Unknown;
                    string extraStatusText = string.Empty;

                    // Message priority: any bucket in Error gives the generic download error,
                    // otherwise any ReadyToInstall gives the install prompt, otherwise nothing is
                    // new. Example: buckets [NoNewUpdates, ReadyToInstall, Error] give the error
                    // message.
                    foreach (IBravilioBucket curBucket in this.ColBuckets)
                    {
                        if (curBucket.BucketUpdateState == BravilioBucketUpdateState.Error)
                        {
                            downloadMsgType = DownloadMsgType.DownloadLicGenericError;
                        }
                    }

                    // If no errors, are any buckets ready to install?
                    if (downloadMsgType == DownloadMsgType.Unknown)
                    {
                        foreach (IBravilioBucket curBucket in this.ColBuckets)
                        {
                            if (curBucket.BucketUpdateState == BravilioBucketUpdateState.ReadyToInstall)
                            {
                                downloadMsgType = DownloadMsgType.ClickInstallToBeginInstall;
                            }
                        }
                    }

                    // If still unknown, then none of the above cases so there is no need to update SLM
                    if (downloadMsgType == DownloadMsgType.Unknown)
                    {
                        downloadMsgType = DownloadMsgType.NoNewLicensesToInstall;
                    }
                    SetDownloadUserMsg(downloadMsgType, extraStatusText);
                }

                // Asks WPF to query every command's CanExecute again, because the step flags
                // changed without any command notification.
                CommandManager.InvalidateRequerySuggested();
                OnPropChanged("CurPage");
                OnPropChanged("IsLastPage");
                return;
            }

            // The step stays incomplete while any bucket is still downloading.
            _dicStepsCompleted[ViewPage.DownloadLicences] = false;

            // clean up any prev object just in case user clicks while a request is outstanding..
            if (_bgDownloadView != null)
            {
                try
                {
                    _bgDownloadView.RunWorkerCompleted -= OnBgDownloadViewCompleted;
                    _bgDownloadView.DoWork -= OnBgDownloadViewDoWork;
                }
                catch
                {
                    // ignore, may not even be registered
                }

                try
                {
                    _bgDownloadView.Dispose();
                }
                catch
                {
                    // ignore, may not even be registered
                }

                try
                {
                    _bgDownloadView = null;
                }
                catch
                {
                    // ignore garbage collect will handle unwired object eventually
                }
            }

            _bgDownloadView = new BackgroundWorker();
            _bgDownloadView.DoWork += OnBgDownloadViewDoWork;
            _bgDownloadView.RunWorkerCompleted += OnBgDownloadViewCompleted;
            this.IsBusyDownloadView = true;
            // Credentials and bucket travel to the worker in one object, and the same object comes
            // back as the worker's result.
            BravilioBucketFileDownloadResults bucketDlResults = new BravilioBucketFileDownloadResults(_webLog, this.BravilioSupport);
            bucketDlResults.Username = this.Username;
            bucketDlResults.UserPw = this.UserPw;
            bucketDlResults.Bucket = bucketToDownload;

            // Set before the worker starts, so the next call here skips this bucket only after the
            // completion handler moves it to a final state.
            bucketToDownload.BucketUpdateState = BravilioBucketUpdateState.DownloadingUpdates;

            SetOnBusyWorking(true);
            _bgDownloadView.RunWorkerAsync(bucketDlResults);
        }

        /// <summary>
        /// Installs one server per call, the first whose install state is NotStartedYet.
        /// OnBgInstallViewCompleted calls back here only after a server finishes without error, so
        /// servers install in list order and an error stops the chain. When no server is left, the
        /// step is marked complete and the installed state and summary are reported. The step stays
        /// complete even if reporting fails, so the wizard can still finish.
        /// </summary>
        private void TriggerInstallUpdates()
        {
            IBravilioLicenseServer serverToInstall = null;
            for (int i = 0; i < ColLicServers.Count; i++)
            {
                if (ColLicServers[i].InstallState == BravilioLicInstallState.NotStartedYet)
                {
                    serverToInstall = ColLicServers[i];
                    break;
                }
            }

            // If no more to install, exit
            if (serverToInstall == null)
            {
                // Recomputed first so the overall state and percentage are final before the
                // reports are sent.
                UpdateOverallProgress();

                _dicStepsCompleted[ViewPage.InstallLicenses] = true;

                // Report the installed state of all servers to the support site
                bool resultsToSiteSaveStatus = false;
                try
                {
                    SetOnBusyWorking(true);
                    // The summary sent here marks the install as reported; because the step is now
                    // complete, RequestCloseNow does not send it again.
                    resultsToSiteSaveStatus = _webLog.SaveSLMInstalledState(this.ColLicServers);
                    // Both reports must succeed; the summary is sent even when the first failed.
                    resultsToSiteSaveStatus &= _webLog.SaveSLMUpdateSummary(this.ColLicServers);
                }
                catch
                {
                    // ignore error when logging info, best effort only
                }
                finally
                {
                    SetOnBusyWorking(false);
                }
                if (!resultsToSiteSaveStatus)
                {                    
                    SetInstallUserMsg(InstallMsgType.ErrorReportingToBravilio);
                    _dicStepsCompleted[ViewPage.InstallLicenses] = true;
                }
                else
                {
                    bool errOccurred = false;
                    IsBusyInstallView = true;
                    SetOnBusyWorking(true);
                    IsBusyInstallView = false;
                    SetOnBusyWorking(false);

                    SetInstallUserMsg(!errOccurred ? InstallMsgType.LicensesInstalledOk : InstallMsgType.LicensesInstalledOkFailUsageSvcRestart);
                }

                CommandManager.InvalidateRequerySuggested();
                return;
            }

            // Cleared while a server is being installed, which disables Next on the install page
            // until the chain ends.
            _dicStepsCompleted[ViewPage.InstallLicenses] = false;

            // clean up any prev object just in case user clicks while a requst is outstanding..
            if (_bgInstallView != null)
            {
                try
                {
                    _bgInstallView.RunWorkerCompleted -= OnBgInstallViewCompleted;
                    _bgInstallView.DoWork -= OnBgInstallViewDoWork;
                    _bgInstallView.ProgressChanged -= OnBgInstallViewProgress;
                }
                catch
                {
                    // ignore, may not even be registered
                }

                try
                {
                    _bgInstallView.Dispose();
                }
                catch
                {
                    // ignore, may not even be registered
                }

                try
                {
                    _bgInstallView = null;
                }
                catch
                {
                    // ignore garbage collect will handle unwired object eventually
                }
            }

            _bgInstallView = new BackgroundWorker();
            // Must be enabled before the worker calls ReportProgress, which otherwise throws
            // InvalidOperationException.
            _bgInstallView.WorkerReportsProgress = true;
            _bgInstallView.ProgressChanged += OnBgInstallViewProgress;
            _bgInstallView.DoWork += OnBgInstallViewDoWork;
            _bgInstallView.RunWorkerCompleted += OnBgInstallViewCompleted;
            this.IsBusyInstallView = true;
            SetOnBusyWorking(true);

            // Invoked per server, even if no update needed (but an error will stop everything)
            _bgInstallView.RunWorkerAsync(serverToInstall);
        }

        private void SetOnBusyWorking(bool isBusy)
        {
            if(this.OnBusyWorking != null)
            {
                // Subscribers get the flag in an OnBusyWorkingEventArgs; the event is skipped when
                // nobody is subscribed.
                OnBusyWorkingEventArgs args = new OnBusyWorkingEventArgs();
                args.IsBusy = isBusy;
                this.OnBusyWorking(this, args);
            }
        }

        private void UpdateDownloadViewCompleted()
        {
            // Reset update counters
            bool allIsGood = (AgreedToUpdateLic.HasValue && AgreedToUpdateLic.Value);
            if (allIsGood)
            {
                for (int i = 0; i < this.ColBuckets.Count; i++)
                {
                    if(ColBuckets[i].IsNotDoneGettingUpdates)
                    {
                        allIsGood = false;
                        break;   
                    }
                }
            }
            // The step is complete when the download message is not an error and the user agreed.
            // Because && binds before ?:, an Error type, or an agreement that is false or
            // undecided, gives false. Example: type Info with AgreedToUpdateLic true gives true.
            allIsGood = (this.MsgToUserDownloadViewType != MainMsgType.Error && AgreedToUpdateLic.HasValue ? AgreedToUpdateLic.Value : false);
            _dicStepsCompleted[ViewPage.DownloadLicences] = allIsGood;
        }

        /// <summary>
        /// Maps a download outcome to the page message and its type; Unknown leaves both unchanged.
        /// Only GenerateLicFailed uses extraInfo, added in parentheses when it is not blank.
        /// </summary>
        private void SetDownloadUserMsg(DownloadMsgType msgType, string extraInfo="")
        {
            switch (msgType)
            {
                case DownloadMsgType.Downloading:
                    this.MsgToUserDownloadView = Global.GetString("UpdatesDownloadedNow");
                    this.MsgToUserDownloadViewType = MainMsgType.Info;
                    break;
                case DownloadMsgType.DownloadLicGenericError:
                    this.MsgToUserDownloadView = Global.GetString("DownloadFailed");
                    this.MsgToUserDownloadViewType = MainMsgType.Error;
                    break;
                case DownloadMsgType.GenerateLicFailed:
                    string generateLicFailedMsg = string.IsNullOrWhiteSpace(extraInfo) ? Global.GetString("LicenseGenerationFailed") : string.Format("{0} ({1})", Global.GetString("LicenseGenerationFailed"), extraInfo);
                    this.MsgToUserDownloadView = generateLicFailedMsg;
                    this.MsgToUserDownloadViewType = MainMsgType.Error;
                    break;
                case DownloadMsgType.ErrorReportingResults:
                    this.MsgToUserDownloadView = Global.GetString("ErrorReportingResultsToBravilioServer");
                    this.MsgToUserDownloadViewType = MainMsgType.Error;
                    break;
                case DownloadMsgType.ClickInstallToBeginInstall:
                    this.MsgToUserDownloadView = Global.GetString("ClickInstallToBeginInstall");
                    this.MsgToUserDownloadViewType = MainMsgType.Info;
                    break;
                case DownloadMsgType.NoNewLicensesToInstall:
                    this.MsgToUserDownloadView = Global.GetString("NoNewLicensesToInstall");
                    this.MsgToUserDownloadViewType = MainMsgType.Info;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Unknown and ClickFinishWhenDone both reach the default branch, which shows the finish
        /// hint with type None, so it does not count for IsMsgError.
        /// LicensesInstalledOkFailUsageSvcRestart is typed Error even though the licenses
        /// installed.
        /// </summary>
        private void SetInstallUserMsg(InstallMsgType msgType)
        {
            switch (msgType)
            {
                case InstallMsgType.ErrorReportingToBravilio:
                    this.MsgToUserInstallView = Global.GetString("ErrorReportingResultsToBravilioServer");
                    this.MsgToUserInstallViewType = MainMsgType.Error;
                    break;
                case InstallMsgType.ErrorsOccurredWhileInstallingLic:
                    this.MsgToUserInstallView = Global.GetString("ErrorsOccurredWhileInstallingLic");
                    this.MsgToUserInstallViewType = MainMsgType.Error;
                    break;
                case InstallMsgType.LicensesInstalledOk:
                    this.MsgToUserInstallView = Global.GetString("LicensesInstalledSuccessfully");
                    this.MsgToUserInstallViewType = MainMsgType.Info;
                    break;
                case InstallMsgType.LicensesInstalledOkFailUsageSvcRestart:
                    this.MsgToUserInstallView = Global.GetString("LicensesInstallOKButErrorRestartUsageSvc");
                    this.MsgToUserInstallViewType = MainMsgType.Error;
                    break;
                default:
                    // ClickFinishWhenDone
                    this.MsgToUserInstallView = Global.GetString("AfterInstallCompletesClickFinish");
                    this.MsgToUserInstallViewType = MainMsgType.None;
                    break;
            }
        }

        /// <summary>
        /// Copies the live license file to a timestamped name in the same folder. When
        /// FileUtil.CopyFile fails it returns false and fills errMsg with the localized prefix and
        /// the copy error; on success errMsg is left untouched.
        /// </summary>
        private bool BackupLicFile(ref string errMsg)
        {
            bool status = true;
            string lservrcLoc = GetNetworkLicFilename();
            string lservrcBackupLoc = Path.Combine(Path.GetDirectoryName(lservrcLoc), GetBackupFilename(_backupLicFilenameBase));
            string subErrMsg = String.Empty;

            if(!FileUtil.CopyFile(lservrcLoc, lservrcBackupLoc, ref subErrMsg))
            {
                status = false;
                errMsg = string.Format("{0} [{1}]", Global.GetString("ErrorBackingUpLicFile"), subErrMsg);
            }
            return status;
        }

        /// <summary>
        /// The same path drives the write-access check in TriggerBgLicServerValidate and the backup
        /// made before each install. It is built under the Common Program Files folder from fixed
        /// subfolder names.
        /// </summary>
        private string GetNetworkLicFilename()
        {
            return Path.Combine(new[]{
            Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), 
            "SafeNet Sentinel",
            "Sentinel RMS License Manager",
            "WinNT",
            "lservrc"
            });
        }

        /// <summary>
        /// Appends '__' and the local time as year-month-day-hour-minute-second-millisecond,
        /// zero-padded to 4, 2, 2, 2, 2, 2 and 3 digits. The milliseconds keep two backups made
        /// within the same second apart.
        /// </summary>
        private string GetBackupFilename(string baseFilename)
        {
            System.DateTime tm = System.DateTime.Now;
            string timestamp = String.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}", 
                tm.Year.ToString("0000"),
                tm.Month.ToString("00"), 
                tm.Day.ToString("00"), 
                tm.Hour.ToString("00"), 
                tm.Minute.ToString("00"), 
                tm.Second.ToString("00"), 
                tm.Millisecond.ToString("000"));
            return string.Format("{0}__{1}", baseFilename, timestamp);
        }

        /// <summary>
        /// Runs on the worker thread. It gives the typed credentials to the web logger, then asks
        /// for a user session, passing this assembly's version. The answer goes into slot 1 of a
        /// two-slot array, and slot 1 is the only slot the completion handler reads.
        /// </summary>
        private void OnBgLogonViewDoWork(object sender, DoWorkEventArgs e)
        {
            bool?[] dlResults = new bool?[] { null, null }; // IsConnected, UsernameValidated            
            dlResults[0] = true;
            if (!dlResults[0].Value)
            {
                e.Result = dlResults;
                return;
            }

            WebLog.Username = this.Username;
            WebLog.UserPw = this.UserPw;

            string emailUnused = string.Empty;            
            string buildInfoVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); 
            dlResults[1] = _webLog.GetUserSession(this.Username, buildInfoVer, ref emailUnused);

            e.Result = dlResults;
        }

        /// <summary>
        /// Runs back on the UI thread. The busy state is cleared first, so every exit path leaves
        /// the page usable. A missing, short or false result marks the logon as failed. Success
        /// records the validated credentials, completes the Welcome step, moves to SelectServers
        /// and starts validating the candidate server at once.
        /// </summary>
        private void OnBgLogonViewCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Global.LogForFail("Entered OnBgLogonViewCompleted");
            this.IsBusyLogonView = false;
            SetOnBusyWorking(false);
            if (e.Cancelled)
            {
                Global.LogForFail("Cancelled so exiting OnBgLogonViewCompleted");
                return;
            }
            bool? [] serviceResults = e.Result as bool?[];

            if (serviceResults == null || serviceResults.Length < 2 || !serviceResults[1].HasValue || serviceResults[1].Value == false)
            {
                Global.LogForFail("Logon to support failed, exiting OnBgLogonViewCompleted");
                this.MsgToUserLogonViewType = MainMsgType.Error;
                this.MsgToUserLogonView = Global.GetString("LogonToSupportFailed");
                this.IsUserValidated = false;
                _dicStepsCompleted[ViewPage.Welcome] = false;
                return;
            }
            this.IsUserValidated = true;
            _dicStepsCompleted[ViewPage.Welcome] = true;
            this.UsernameValidated = this.Username;
            this.UserPwValidated = this.UserPw;

            this.MsgToUserLogonViewType = MainMsgType.Info;
            this.MsgToUserLogonView = "Login validated";
            Global.LogForFail("Logon validated.  Username is XXXXXXXXX. Exiting OnBgLogonViewCompleted");
            // Welcome was just marked complete, so the CurPage setter lets this move through
            // without clamping.
            this.CurPage = ViewPage.SelectServers;
            this.TriggerBgLicServerValidate();
            
        }

        /// <summary>
        /// All the work happens in AddCandidateLicServer; its results travel through the locked
        /// Tmp* properties, not through e.Result.
        /// </summary>
        private void OnBgLicServerViewDoWork(object sender, DoWorkEventArgs e)
        {
             AddCandidateLicServer();           
        }

        /// <summary>
        /// Turns the worker's output into a page message. Error text wins; a missing candidate
        /// means the server was not validated; trial, expired and almost-expired servers are
        /// refused; any other candidate is added to ColLicServers and saved to the preferences. The
        /// server flag, busy state, main message and command states are refreshed on every path.
        /// </summary>
        private void OnBgLicServerViewCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Global.LogForFail("Entered OnBgLicServerViewCompleted (added candidate license server)");
            _pendingMoveToPage = ViewPage.Undefined;

            if (!String.IsNullOrWhiteSpace(this.TmpErrMsgAddServer))
            {
                Global.LogForFail("In OnBgLicServerViewCompleted, generic error happened");
                this.MsgToUserLicServerView = this.TmpErrMsgAddServer;
                this.MsgToUserLicServerViewType = MainMsgType.Error;
            }
            else if (this.TmpBravilioLicServerCandidate == null)
            {
                Global.LogForFail("In OnBgLicServerViewCompleted, server not validated");
                this.MsgToUserLicServerView = Global.GetString("SlmServerNotValidated");                
                this.MsgToUserLicServerViewType = MainMsgType.Error;
            }
            else
            {
                Global.LogForFail("In OnBgLicServerViewCompleted, server is validated (now to check trial or expired server)");
                if (TmpBravilioLicServerCandidate.IsTrialServer)
                {
                    Global.LogForFail("In OnBgLicServerViewCompleted, Is trial server");
                    this.MsgToUserLicServerView = Global.GetString("TrialOrNearExpLicFoundSoNoUpgrade");                    
                    this.MsgToUserLicServerViewType = MainMsgType.Error;
                }
                else if (TmpBravilioLicServerCandidate.IsExpiredServer)
                {
                    Global.LogForFail("In OnBgLicServerViewCompleted, Is expired server");
                    this.MsgToUserLicServerView = Global.GetString("ExpiredServerValidated");                    
                    this.MsgToUserLicServerViewType = MainMsgType.Error;
                }
                else if (TmpBravilioLicServerCandidate.IsAlmostExpiredServer)
                {
                    Global.LogForFail("In OnBgLicServerViewCompleted, Is almost expired server");
                    this.MsgToUserLicServerView = Global.GetString("TrialOrNearExpLicFoundSoNoUpgrade");                    
                    this.MsgToUserLicServerViewType = MainMsgType.Error;
                }
                else
                {
                    // Cleared before adding; LastLicServerAttemptedAdded keeps the name for the
                    // message suffix.
                    CandidateLicServer = string.Empty;
                    this.ColLicServers.Add(TmpBravilioLicServerCandidate);
                    Global.LogForFail("In OnBgLicServerViewCompleted, no problems - validated server");
                    this.MsgToUserLicServerView = Global.GetString("ValidatedServer");
                    this.MsgToUserLicServerViewType = MainMsgType.Info;

                    // record for quick recall later
                    this._prefs.AddServerToList(TmpBravilioLicServerCandidate.ServerName);
                    this._prefs.WritePrefs();
                }
            }

            // Runs after any addition, so a newly added current server completes the SelectServers
            // step.
            this.UpdateIsServerListValid();
            this.IsBusyLicServerView = false;
            SetOnBusyWorking(false);
            this.ResetMainMsg();
            CommandManager.InvalidateRequerySuggested();
            OnPropChanged("ServerValidationState");
        }

        /// <summary>
        /// Runs on the worker thread. A wrong argument yields a new results object that has only an
        /// error text and no bucket. Otherwise custom licenses are generated only when the bucket
        /// lists some to generate, and any returned status text becomes the error.
        /// </summary>
        private void OnBgDownloadViewDoWork(object sender, DoWorkEventArgs e)
        {
            BravilioBucketFileDownloadResults dlResults = null;
            if (e.Argument == null || !(e.Argument is BravilioBucketFileDownloadResults))
            {
                dlResults = new BravilioBucketFileDownloadResults(_webLog, null);
                dlResults.ErrorMsg = "Invalid results object passed into background worker";
            }
            else
            {
                dlResults = e.Argument as BravilioBucketFileDownloadResults;

                string status = string.Empty;
                
                if (dlResults.Bucket.ColLicUpdatesToGenerate != null && dlResults.Bucket.ColLicUpdatesToGenerate.Count > 0)
                {
                    dlResults.GenerateCustomLic(dlResults.Bucket.ColLicUpdatesToGenerate, ref status);
                    if (!string.IsNullOrWhiteSpace(status))
                    {
                        dlResults.ErrorMsg = status;
                    }
                }                
            }            

            e.Result = dlResults;
        }

        /// <summary>
        /// Sorts one finished bucket into a final state, then calls TriggerDownloadUpdates for the
        /// next. A worker exception, a cancellation or a wrong result type shows the generic error
        /// and returns without calling it. The chain then stops, and that bucket keeps
        /// DownloadingUpdates.
        /// </summary>
        private void OnBgDownloadViewCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsBusyDownloadView = false;

            Global.LogForFail("Entered OnBgDownloadViewCompleted...");

            if ((e.Error != null) || (e.Cancelled) || (e.Result == null) || !(e.Result is BravilioBucketFileDownloadResults))
            {
                Trace.Assert(true, "Unexpected error occurred during download processing");
                Global.LogForFail("In OnBgDownloadViewCompleted, some generic error occurred.");

                this.SetDownloadUserMsg(DownloadMsgType.DownloadLicGenericError);
                _dicStepsCompleted[ViewPage.DownloadLicences] = false;
                SetOnBusyWorking(false);
                return;
            }

            BravilioBucketFileDownloadResults dlResults = e.Result as BravilioBucketFileDownloadResults;                

            // Any error text puts the bucket in Error, which IsLastPage and the final download
            // message both pick up.
            if (!string.IsNullOrWhiteSpace(dlResults.ErrorMsg))
            {
                dlResults.Bucket.BucketUpdateState = BravilioBucketUpdateState.Error;
                string bucketErrorMsg = dlResults.ErrorMsg;

                if (String.Compare(bucketErrorMsg, "System information not found.", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Only this exact message, compared without regard to case, is reworded before
                    // it is stored on the bucket.
                    bucketErrorMsg = "System name is invalid.";
                }
                dlResults.Bucket.ErrorMsg = bucketErrorMsg;
                Global.LogForFail("In OnBgDownloadViewCompleted, error returned from DoWork - " + dlResults.ErrorMsg);
            }
            else
            {
                string curBucketName = string.Compare(dlResults.Bucket.BucketName, "default", true) == 0 ? string.Empty : dlResults.Bucket.BucketName;
                Global.LogForFail("In OnBgDownloadViewCompleted, current bucket is " + curBucketName);

                // Only Eng and EngEandC buckets take license text from the shared per-bucket
                // table. Each pending update must have an entry under its name; the first one
                // missing puts the bucket in Error and stops the copying.
                if (dlResults.Bucket.BucketType == BravilioBucketType.Eng || dlResults.Bucket.BucketType == BravilioBucketType.EngEandC)
                {
                    // The table key is "" for the default bucket, matching curBucketName above.
                    if (BravilioBucket.DicLicenseUpdatesPerBucket.ContainsKey(curBucketName))
                    {
                        Dictionary<string, IBravilioLicenseUpdate> dLicUpdate = BravilioBucket.DicLicenseUpdatesPerBucket[curBucketName];
                        for (int i = 0; i < dlResults.Bucket.ColLicUpdatesToInstall.Count; i++)
                        {
                            IBravilioLicenseUpdate curLicenseUpdate = dlResults.Bucket.ColLicUpdatesToInstall[i];
                            if (dLicUpdate.ContainsKey(curLicenseUpdate.Name))
                            {                                
                                curLicenseUpdate.LicenseData = dLicUpdate[curLicenseUpdate.Name].LicenseData;
                                // Moves the update from downloaded to waiting for install; the
                                // install worker later records the outcome.
                                curLicenseUpdate.UpdateStatus = LicenseUpdateResult.NotInstalledYet;
                            }
                            else
                            {
                                dlResults.Bucket.BucketUpdateState = BravilioBucketUpdateState.Error;
                                dlResults.Bucket.ErrorMsg = Global.GetString("ErrorSomeCommonLicensesMissing") ;
                                Global.LogForFail("In OnBgDownloadViewCompleted, general license error occurred.");
                                break;
                            }
                        }
                    }
                }

                // A bucket without an error becomes ReadyToInstall when it has updates to install,
                // otherwise NoNewUpdates.
                if (dlResults.Bucket.BucketUpdateState != BravilioBucketUpdateState.Error)
                {
                    if (dlResults.Bucket.ColLicUpdatesToInstall == null || dlResults.Bucket.ColLicUpdatesToInstall.Count == 0)
                    {
                        dlResults.Bucket.BucketUpdateState = BravilioBucketUpdateState.NoNewUpdates;
                    }
                    else
                    {
                        dlResults.Bucket.BucketUpdateState = BravilioBucketUpdateState.ReadyToInstall;
                    }
                }
                Global.LogForFail("In OnBgDownloadViewCompleted, Bucket state for " + curBucketName + " is " + Enum.GetName(typeof(BravilioBucketUpdateState), dlResults.Bucket.BucketUpdateState));
            }

            SetOnBusyWorking(false);
            // Continues the chain; when no bucket is left, this call writes the final message and
            // step state.
            TriggerDownloadUpdates();
        }

        /// <summary>
        /// Runs on the worker thread for one server. It backs up the license file, then adds the
        /// downloaded licenses of every ReadyToInstall bucket, reporting progress after each
        /// bucket. The first failed backup, contact or license add stops the loop and leaves an
        /// error message on the server.
        /// </summary>
        private void OnBgInstallViewDoWork(object sender, DoWorkEventArgs e)
        {
            IBravilioLicenseServer licenseServer = null;
            // Only the concrete server class is accepted. Anything else returns with no result,
            // which the completion handler treats as a failed install.
            if(e.Argument == null || !(e.Argument is BravilioLicenseServer))
            {
                return;
            }
            licenseServer = e.Argument as IBravilioLicenseServer;

            this.BackupLicFileFullErrMsg = string.Empty;
            this.BackedUpLicFileOK = false;
            string backupMsg = "";
            // The backup runs once per server, before any bucket is touched.
            this.BackedUpLicFileOK = this.BackupLicFile(ref backupMsg);
            this.BackupLicFileFullErrMsg = this.BackedUpLicFileOK ? "" : backupMsg;
            
            // iterate through all licenses, validate existance
            int numBucketsInstalled = 0;             
            foreach (IBravilioBucket curBucket in licenseServer.ColBravilioLicBucket)
            {   
                // A failed backup stops on the first pass, so no bucket of this server is
                // installed.
                if(!BackedUpLicFileOK)
                {                    
                    licenseServer.ErrorMsg = this.BackupLicFileFullErrMsg;
                    break;
                }
                
                numBucketsInstalled++;                
                if (curBucket.BucketUpdateState == BravilioBucketUpdateState.ReadyToInstall)
                {
                    int status = Slm.VLSsetContactServer(curBucket.ServerName);
                    if (status != 0)
                    {
                        licenseServer.InstallState = BravilioLicInstallState.ErrorOccurred;                       
                        licenseServer.ErrorMsg = Global.GetString("Error") + ": " + _sentinelErrorMsg.GetErrorMessage(status);
                        // This bucket did not install, so it is taken back out of the progress
                        // count.
                        numBucketsInstalled--;
                        break;
                    }

                    // Insert all licenses that were downloaded for this bucket
                    string bucketName = string.Compare(curBucket.BucketName, "default", true) == 0 ? "" : curBucket.BucketName;
                    for (int i = 0; i < curBucket.ColLicUpdatesToInstall.Count; i++)
                    {
                        IBravilioLicenseUpdate curLicenseUpdate = curBucket.ColLicUpdatesToInstall[i];
                        CHALLENGE response = new CHALLENGE();
                        // Uses the license text copied into the update by the download step,
                        // trimmed of surrounding whitespace.
                        status = Slm.VLSaddFeatureToFile(curLicenseUpdate.LicenseData.Trim(), string.Empty/*DestPath default*/, string.Empty/*machine name NA*/, ref response);
                        // Status 0 is recorded as InstallSucceeded and 93 as InstalledPreviously.
                        // Any other status fails the license, the bucket and the server, and stops
                        // this bucket.
                        if (status == 0)
                        {
                            curLicenseUpdate.UpdateStatus = LicenseUpdateResult.InstallSucceeded;
                        }
                        else if (status == 93)
                        {
                            curLicenseUpdate.UpdateStatus = LicenseUpdateResult.InstalledPreviously;
                        }
                        else
                        {
                            curLicenseUpdate.UpdateStatus = LicenseUpdateResult.InstallFailed;
                            curBucket.BucketUpdateState = BravilioBucketUpdateState.Error;
                            curLicenseUpdate.ErrorMsg = _sentinelErrorMsg.GetErrorMessage(status);
                            licenseServer.ErrorMsg = Global.GetString("FailedToInstallLicense") + string.Format(" [{0},{1}]", curLicenseUpdate.Name, bucketName);
                            licenseServer.InstallState = BravilioLicInstallState.ErrorOccurred;
                            break;
                        }
                    }
                    
                    // Only a bucket that stayed ReadyToInstall through all its licenses becomes
                    // InstallCompleted.
                    if(curBucket.BucketUpdateState == BravilioBucketUpdateState.ReadyToInstall)
                    {
                        curBucket.BucketUpdateState = BravilioBucketUpdateState.InstallCompleted;
                    }                    
                }                               
                
                // Divides this server's processed buckets by the bucket count of all servers. With
                // 2 buckets here and 4 in total, the two passes report 25 and 50.
                double progress = (double)numBucketsInstalled / this.ColBuckets.Count;
                int roundedProgress = Convert.ToInt32(100.0*progress);
                
                if (licenseServer.InstallState == BravilioLicInstallState.ErrorOccurred)
                {
                    break;
                }                
                if (roundedProgress < 100)
                {
                    // Below 100 the server shows InstallingNow; at 100 its state is left as it was
                    // until the final settlement after the loop.
                    licenseServer.InstallState = BravilioLicInstallState.InstallingNow;
                }
                licenseServer.InstallProgress = roundedProgress;
                _bgInstallView.ReportProgress(roundedProgress);
            }
            licenseServer.InstallProgress = 100;
            // After the loop the state is settled: any error gives ErrorOccurred. Otherwise
            // InstalledOK needs at least one applicable bucket that reached InstallCompleted, and
            // anything else is NoUpatesNeeded.
            if (licenseServer.InstallState == BravilioLicInstallState.ErrorOccurred || !string.IsNullOrWhiteSpace(licenseServer.ErrorMsg))
            {
                licenseServer.InstallState = BravilioLicInstallState.ErrorOccurred;
            }
            else
            {
                bool foundApplicableBucket = false;
                bool foundInstallCompleted = false;
                foreach (IBravilioBucket bucket in licenseServer.ColBravilioLicBucket)
                {
                    if (bucket.BucketUpdateState != BravilioBucketUpdateState.NotApplicable)
                    {
                        foundApplicableBucket = true;
                        if (bucket.BucketUpdateState == BravilioBucketUpdateState.InstallCompleted)
                        {
                            foundInstallCompleted = true;
                        }
                        if (foundApplicableBucket && foundInstallCompleted)
                        {
                            break;
                        }
                    }
                }
                if(foundApplicableBucket)
                {
                    if(foundInstallCompleted)
                    {
                        licenseServer.InstallState = BravilioLicInstallState.InstalledOK;
                    }
                    else
                    {
                        licenseServer.InstallState = BravilioLicInstallState.NoUpatesNeeded;
                    }
                }
                else
                {
                    licenseServer.InstallState = BravilioLicInstallState.NoUpatesNeeded;
                }
            }
            _bgInstallView.ReportProgress(100);

            // The same server object is returned so the completion handler can read its error and
            // bucket states.
            e.Result = licenseServer;
        }

        /// <summary>
        /// Runs on the thread that started the worker. Servers already InstalledOK or ErrorOccurred
        /// are pinned at 100 before the overall figures are recomputed; the reported percentage
        /// itself is not read here.
        /// </summary>
        private void OnBgInstallViewProgress(object sender, ProgressChangedEventArgs e)
        {
            foreach (IBravilioLicenseServer curServer in this.ColLicServers)
            {
                if (curServer.InstallState == BravilioLicInstallState.InstalledOK || curServer.InstallState == BravilioLicInstallState.ErrorOccurred)
                {
                    curServer.InstallProgress = 100;
                }
            }
            UpdateOverallProgress();
        }

        /// <summary>
        /// Combines all servers into one state and percentage, checked in priority order. Any
        /// ErrorOccurred gives an error at 100. No server started gives NotStartedYet at 0, which
        /// also covers an empty list and avoids dividing by zero. No server pending gives
        /// NoUpatesNeeded if every server needed none, else InstalledOK, at 100. Otherwise it shows
        /// the mean InstallProgress, capped at 99.
        /// </summary>
        private void UpdateOverallProgress()
        {
            bool isError = false;                        
            int totUpgrades = 100 * this.ColLicServers.Count;
            int sumUpgrades = 0;
            bool anyStarted = false;
            bool anyPending = false;
            foreach (IBravilioLicenseServer curServer in this.ColLicServers)
            {
                if (curServer.InstallState == BravilioLicInstallState.ErrorOccurred)
                {
                    isError = true;
                }
                else if (curServer.InstallState != BravilioLicInstallState.NotStartedYet)
                {
                    anyStarted = true;
                }
                // NotStartedYet and InstallingNow both count as pending; a server in error is
                // flagged above but adds its progress to the sum like any other.
                if (curServer.InstallState == BravilioLicInstallState.InstallingNow || curServer.InstallState == BravilioLicInstallState.NotStartedYet)
                {
                    anyPending = true;
                }
                sumUpgrades += curServer.InstallProgress;                
            }
            
            if (isError)
            {
                _overallInstallState = BravilioLicInstallState.ErrorOccurred;
                _overallInstallProgress = 100;
            }
            else if(!anyStarted)
            {
                _overallInstallState = BravilioLicInstallState.NotStartedYet;
                _overallInstallProgress = 0;
            }
            else if (!anyPending)
            {
                bool allNoUpdates = true;
                foreach (IBravilioLicenseServer curServer in this.ColLicServers)
                {
                    if (curServer.InstallState != BravilioLicInstallState.NoUpatesNeeded)
                    {
                        allNoUpdates = false;
                        break;
                    }
                }
                _overallInstallState = allNoUpdates ? BravilioLicInstallState.NoUpatesNeeded : BravilioLicInstallState.InstalledOK;
                _overallInstallProgress = 100;
            }
            else
            {
                // Example: progress 100, 50 and 0 over three servers gives 150 of 300, so 50. All
                // at 100 with one server still InstallingNow gives 100, shown as 99.
                double ratio = (double)sumUpgrades / totUpgrades;
                _overallInstallProgress = Convert.ToInt32(100.0 * ratio) > 99 ? 99 : Convert.ToInt32(100.0 * ratio);
                _overallInstallState = BravilioLicInstallState.InstallingNow;
            }

            OnPropChanged("OverallInstallState");
            OnPropChanged("OverallInstallProgress");
        }

        /// <summary>
        /// After a worker failure or a missing result, the install step is marked complete, the
        /// error message is shown and no further server starts. A server carrying an error message
        /// ends the run the same way. Otherwise the server's final state is set, and
        /// TriggerInstallUpdates moves to the next server or wraps up when none remain.
        /// </summary>
        private void OnBgInstallViewCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Global.LogForFail("Entered OnBgInstallViewCompleted");
            this.IsBusyInstallView = false;
            SetOnBusyWorking(false);

            if ((e.Error != null) || (e.Cancelled) || (e.Result == null) || !(e.Result is IBravilioLicenseServer))
            {
                // Marking the step complete enables Next, which then acts as Finish and closes the
                // wizard after a failure.
                _dicStepsCompleted[ViewPage.InstallLicenses] = true;
                _overallInstallState = BravilioLicInstallState.ErrorOccurred;

                if (e.Result != null && e.Result is IBravilioLicenseServer)
                {
                    (e.Result as IBravilioLicenseServer).InstallState = BravilioLicInstallState.ErrorOccurred;
                    (e.Result as IBravilioLicenseServer).InstallProgress = 100;                    
                }
                Global.LogForFail("In OnBgInstallViewCompleted, error occurred during install");
                UpdateOverallProgress();
                this.SetInstallUserMsg(InstallMsgType.ErrorsOccurredWhileInstallingLic);
            }
            else
            {                
                IBravilioLicenseServer licenseServer = e.Result as IBravilioLicenseServer;
                if (!string.IsNullOrWhiteSpace(licenseServer.ErrorMsg))
                {
                    Global.LogForFail("In OnBgInstallViewCompleted, Error=" + licenseServer.ErrorMsg);
                    licenseServer.InstallState = BravilioLicInstallState.ErrorOccurred;
                    UpdateOverallProgress();
                    // Complete despite the error, so the wizard can finish; no later server is
                    // started.
                    _dicStepsCompleted[ViewPage.InstallLicenses] = true;
                    SetInstallUserMsg(InstallMsgType.ErrorsOccurredWhileInstallingLic);
                    return;
                }

                bool foundAtLeastOneUpdate = false;
                foreach (IBravilioBucket curBucket in licenseServer.ColBravilioLicBucket)
                {
                    if (curBucket.BucketUpdateState != BravilioBucketUpdateState.NoNewUpdates && curBucket.BucketUpdateState != BravilioBucketUpdateState.NotApplicable && curBucket.BucketUpdateState != BravilioBucketUpdateState.Error)
                    {
                        foundAtLeastOneUpdate = true;
                    }
                }                

                // Replaces the state set by the worker. Any bucket that is not NoNewUpdates,
                // NotApplicable or Error counts as an update.
                licenseServer.InstallState = foundAtLeastOneUpdate ? BravilioLicInstallState.InstalledOK : BravilioLicInstallState.NoUpatesNeeded;

                Global.LogForFail("In OnBgInstallViewCompleted, install state is " + Enum.GetName(typeof(BravilioLicInstallState), licenseServer.InstallState));
                
                // Make sure percent of work completed is correct even if no more downloaded actually required
                UpdateOverallProgress();
                // Starts the next NotStartedYet server, or wraps up and reports when none remain.
                TriggerInstallUpdates();
            }
        }


        #endregion


        #region Public Methods

        /// <summary>
        /// ContactUs is always allowed. Any other page is allowed only when its own step is
        /// complete, and a page not seeded in _dicStepsCompleted throws.
        /// </summary>
        public bool IsPageValidDestinationNow(ViewPage page)
        {
            if(page == ViewPage.ContactUs)
            {
                return true;
            }
            return _dicStepsCompleted[page];
        }

        public void CleanUpDlls()
        {
            // Remove the downloaded license generation components from the machine once they are no longer needed
            _deployer.CleanupDlls();
        }

        /// <summary>
        /// Asks only when some message is an error or warning. Declining, or leaving the file
        /// dialog with a blank name, saves nothing. The text saved is the whole Global.LogForFailSb
        /// buffer.
        /// </summary>
        public void OfferToSaveDiagnosticInfoIfError()
        {   
            if (this.IsMsgError)
            {
                bool doSave = this.Interaction.YesNoQuestionMsgbox(Global.GetString("SaveSupportLogQuestion"), false);
                if (doSave)
                {
                    string filename = this.Interaction.PromptToSaveTextFile(Global.GetString("SaveSupportLogToDisk"));
                    if (!string.IsNullOrWhiteSpace(filename))
                    {
                        // The result of the write decides between the failure and success boxes;
                        // no exception handling is done here.
                        bool saved = FileUtil.WriteTextFile(filename, Global.LogForFailSb.ToString());
                        if (!saved)
                        {
                            this.Interaction.SimpleMsgError(Global.GetString("SupportLogSaveFailed"));
                        }
                        else
                        {
                            this.Interaction.SimpleMsgOK(Global.GetString("SupportLogSavedOK"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With no internet connection it shows an error and closes at once, passing true so that
        /// RequestCloseNow does not ask first.
        /// </summary>
        public void CheckInternetAccess()
        {
            bool isConnected = FileUtil.IsConnectedToInternet();
            if (!isConnected)
            {
                this.Interaction.SimpleMsgError(Global.GetString("ALDARequiresInetConnection"));
                CmdCloseRequest.Execute(true);
            }
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion

        /// <summary>
        /// Only the names are used in this file; the numeric values are never compared or cast
        /// here. Unknown marks a message not yet chosen, and SetDownloadUserMsg ignores it.
        /// </summary>
        private enum DownloadMsgType
        {
            Unknown = 0,
            Downloading = 10,
            DownloadLicGenericError = 15,
            GenerateLicFailed = 30,
            ErrorReportingResults = 40,
            ClickInstallToBeginInstall = 50,
            NoNewLicensesToInstall = 100
        }

        /// <summary>
        /// Unknown and ClickFinishWhenDone share the default branch of SetInstallUserMsg, which
        /// shows the finish hint.
        /// </summary>
        private enum InstallMsgType
        {
            Unknown = 0,
            ClickFinishWhenDone = 1, 
            ErrorReportingToBravilio = 2,
            LicensesInstalledOk = 3,
            ErrorsOccurredWhileInstallingLic = 4,
            LicensesInstalledOkFailUsageSvcRestart = 13,
        }

    }

}
