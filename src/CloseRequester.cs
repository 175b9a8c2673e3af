using System;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    /// <summary>
    /// Lets the view model ask the main window to close without holding a reference to it.
    /// </summary>
    public class CloseRequester : ICloseRequester
    {
        public event EventHandler OnCloseRequest;

        public void RequestCloseNow()
        {
            if (OnCloseRequest != null)
            {
                OnCloseRequest(this, new EventArgs());
            }
        }
    }
}
