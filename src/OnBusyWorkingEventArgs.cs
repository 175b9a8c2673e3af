using System;

namespace TalbeRia
{
    /// <summary>
    /// This class contains the information of the OnBusyWorking event for the license utility application.  This (along with its associated event) can be used for Timer handling.
    /// </summary>
    public class OnBusyWorkingEventArgs : EventArgs
    {
        /// <summary>
        /// An indicator whether the Busy function is turning on or off.
        /// </summary>
        public bool IsBusy { get; set; }
    }
}
