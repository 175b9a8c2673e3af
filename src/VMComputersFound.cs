/*
 * View model for a dialog that lists computers found on the network and lets the user pick one.
 * The constructor starts a BackgroundWorker that calls NetworkBrowser off the UI thread and hands
 * back a GetAllNetworkServersResult, while a DispatcherTimer animates WaitingMsgDots as long as
 * IsBusyGettingServerList is true. The completed handler fills either ColServers or ErrorMsg.
 * CmdCloseRequest records the chosen server in FinalChoiceServer, stops the timer and raises
 * OnCloseRequest.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace TalbeRia{
  public class VMComputersFound : INotifyPropertyChanged
  {
    private ObservableCollection<string> _colServers = new ObservableCollection<string>();
    private string _selServer = String.Empty;
    private bool _isBusyGettingServerList;
    private string _finalChoiceServer = String.Empty;
    private int _curNumDots;
    private int _minNumDots;
    /// <summary>
    /// Runs only while IsBusyGettingServerList is true, because that setter switches it on and off.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer _timer;
    private BackgroundWorker _bg;
    private RelayCommand _cmdCloseRequest;
    private string _waitMsg = "";
    private string _waitingMsgDots = "";
    /// <summary>
    /// The dot count climbs to this value and then drops back to _minNumDots, which is never
    /// assigned and so stays 0.
    /// </summary>
    private int _maxNumDots = 16;
    private string _errMsg = "";

    public event EventHandler OnCloseRequest;
    public event PropertyChangedEventHandler PropertyChanged;
    
    /// <summary>
    /// WaitingMsg is set before the fetch starts, so the text is in place when the timer begins
    /// ticking.
    /// </summary>
    public VMComputersFound()
    {
      _timer = new System.Windows.Threading.DispatcherTimer();
      _timer.Interval = new TimeSpan(0,0,0,0, 125); //timer tick every 125msec
      _timer.Tick += OnTimerTick;
      WaitingMsg = Global.GetString("RetrievingListOfServers");
      TriggerGetServers();
    }

    public string ErrorMsg
    {
      get {return _errMsg;}
      set
      {
        if (String.CompareOrdinal(_errMsg, value)!=0)
        {
          _errMsg = value;
          OnPropChanged("ErrorMsg");
        }
      }
    }

    public ObservableCollection<string> ColServers
    {
      get
      {
        return _colServers;
      }
      set
      {
        if (_colServers != value)
        {
          _colServers = value;
          OnPropChanged("ColServers");
        }
      }
    }

    public string SelServer
    {
      get
      {
        return _selServer;
      }
      set
      {
        if (String.CompareOrdinal(_selServer,value) != 0)
        {
          _selServer = value;
          OnPropChanged("SelServer");	
        }
      }
    }

    public bool IsBusyGettingServerList
    {
      get
      {
        return _isBusyGettingServerList;
      }
      set
      {
        if (_isBusyGettingServerList != value)
        {
          _isBusyGettingServerList = value;
          OnPropChanged("IsBusyGettingServerList");

          // The null check matters after RequestCloseNow discards the timer, since the worker's
          // completed handler can still set this property to false later.
          if (_timer != null)
          {
            _timer.IsEnabled = value;
          }
        }
      }
    }

    public string FinalChoiceServer
    {
      get
      {
        return _finalChoiceServer;
      }
      // Set only by RequestCloseNow and raises no change notification.
      set
      {
        if (String.CompareOrdinal(_finalChoiceServer, value) != 0)
        {
          _finalChoiceServer = value;
        }
      }
    }

    public string WaitingMsg
    {
      get
      {
        return _waitMsg;
      }
      set
      {
        if (String.CompareOrdinal(_waitMsg, value) != 0)
        {
          _waitMsg = value;
          OnPropChanged("WaitingMsg");
        }

      }
    }

    public string WaitingMsgDots
    {
      get
      {
        return _waitingMsgDots;
      }
      set
      {
        if (String.CompareOrdinal(_waitingMsgDots, value)!=0)
        {
          _waitingMsgDots = value;
          OnPropChanged("WaitingMsgDots");
        }
      }
    }

    public ICommand CmdCloseRequest
    {
      get
      {
        if (_cmdCloseRequest == null)
        {
          // Created once on first use; the command parameter picks between taking the selected
          // server (true) and closing without a choice.
          _cmdCloseRequest = new RelayCommand(param => this.RequestCloseNow(param), param => this.IsCloseFromFormEnabled(param));
        }
        return _cmdCloseRequest;
      }
    }

    /// <summary>
    /// With a true parameter the command is enabled only when a server is selected and no error is
    /// shown; with null or false it is always enabled.
    /// </summary>
    private bool IsCloseFromFormEnabled(object param)
    {
      bool curSRV = false;
      if (param != null)
      {
        curSRV = Convert.ToBoolean(param);
      }

      bool retVal = true;

      if (curSRV)
      {
        if (String.IsNullOrWhiteSpace(SelServer) || !String.IsNullOrWhiteSpace(ErrorMsg))
        {
          retVal = false;
        }
      }

      return retVal;
    }

    private void RequestCloseNow(object isSelectCurServer)
    {
      bool curSRV = false;
      if (isSelectCurServer != null)
      {
        try
        {
          curSRV = Convert.ToBoolean(isSelectCurServer);
        }
        catch{}
      }

      // FinalChoiceServer keeps its old value unless the parameter is true and a server is
      // selected.
      if ((curSRV == true) && (!String.IsNullOrWhiteSpace(SelServer)))
      {
        FinalChoiceServer = SelServer;
      }

      // Only the reference is dropped; the running worker goes on, and its completed handler still
      // fires on this object.
      if (_bg!= null && _bg.IsBusy)
      {
        try
        {
          _bg = null;
        }
        catch(Exception){}
      }

      // The timer is stopped and discarded, and no method creates a new one, so the dot animation
      // cannot restart.
      if (_timer!= null && _timer.IsEnabled)
      {
        _timer.IsEnabled = false;
        _timer = null;
      }

      if (this.OnCloseRequest != null)
      {
        OnCloseRequest(this, new EventArgs());
      }
    }

    private void TriggerGetServers()
    {
      if (_bg != null)
      {
        try
        {
          _bg.DoWork += _bg_DoWork;
        }
        catch (Exception) {}

        try
        {
          _bg.RunWorkerCompleted += _bg_RunWorkerCompleted;
        }
        catch (Exception) { }

        try
        {
          _bg = null;
        }
        catch (Exception) {}
      }

      // A new worker with both handlers attached is made on every call.
      _bg = new BackgroundWorker();
      _bg.WorkerSupportsCancellation = true;

      _bg.DoWork += _bg_DoWork;
      _bg.RunWorkerCompleted += _bg_RunWorkerCompleted;

      // Set before RunWorkerAsync so the busy state and timer are on before any result can arrive.
      IsBusyGettingServerList = true;
      _bg.RunWorkerAsync();
    }

    private void OnTimerTick(object sender, EventArgs e)
    {
      // One dot is added per 125 ms tick; at 16 the next tick goes to 0, which gives an empty
      // string.
      _curNumDots = (_curNumDots < _maxNumDots) ? (_curNumDots + 1): _minNumDots;
     
      System.Text.StringBuilder strDots = new System.Text.StringBuilder();
      for (int j = 0; j < _curNumDots; j++)
      {
        strDots.Append(".");
      }
      // The field is set and the change raised directly, skipping the setter's comparison.
      _waitingMsgDots = strDots.ToString().Trim();
      OnPropChanged("WaitingMsgDots");
    }

    void _bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // The busy flag, which also stops the timer, is cleared first whatever the outcome.
      IsBusyGettingServerList = false;

      // Cancellation, an exception thrown in DoWork or an unexpected result type all show one
      // generic message.
      if ((e.Cancelled == true) || (e.Error != null) || !(e.Result is GetAllNetworkServersResult))
      {
        ErrorMsg = Global.GetString("ServerRetrievalNotCompleteOk");
        return;
      }

      GetAllNetworkServersResult answer = e.Result as GetAllNetworkServersResult;
      if(!String.IsNullOrWhiteSpace(answer.Error))
      {
        ErrorMsg = answer.Error;
        return;
      }

      // Clearing the error lets IsCloseFromFormEnabled allow a selection again; a null or empty
      // list becomes a fresh empty collection.
      ErrorMsg = String.Empty;
      if (answer.ColServersFound == null || answer.ColServersFound.Count == 0)
      {
        ColServers = new ObservableCollection<string>();
        return;
      }
      ColServers = answer.ColServersFound;
    }
      
    /// <summary>
    /// Runs on a worker thread and touches no view-model state; everything goes back through
    /// e.Result, and the found list is returned even when an error is set.
    /// </summary>
    void _bg_DoWork(object sender, DoWorkEventArgs e)
    {
      GetAllNetworkServersResult result = new GetAllNetworkServersResult();
      NetworkBrowser browser = new NetworkBrowser();
      ObservableCollection<string> lstFound= new ObservableCollection<string>();
      string error = String.Empty;
      try
      {
        // A false return or a null list counts as failure; the browser's own error text is used
        // when it gives one, otherwise a generic message.
        if (!browser.GetAllNetworkComputers(ref lstFound,ref error) || lstFound == null)
        {
          if(String.IsNullOrWhiteSpace(error))
          {
            result.Error = Global.GetString("ErrorOccurred");
          }
          else
          {
            result.Error = error;
          }
        }
      }
      catch (Exception ex)
      {
        result.Error = Global.GetString("ErrorOccurred") + " -- " +  ex.Message;
      }
      result.ColServersFound = lstFound;
      e.Result = result;      
    }


    #region privates    
    void OnPropChanged(string propName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
      }
    }

    #endregion

  }

  /// <summary>
  /// Carries the found list and any error text from DoWork to the completed handler.
  /// </summary>
  class GetAllNetworkServersResult
  {
    public ObservableCollection<string> ColServersFound { get; set; }
    public string Error { get; set; }
  }
}
