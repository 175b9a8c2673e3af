using TalbeRia.Interfaces;
using System;
using System.ComponentModel;

namespace TalbeRia
{
    /// <summary>
    /// Class to encapsulate SLM work for Bravilio.
    /// </summary>
    public class SLMBravilioUtil : IDisposable, INotifyPropertyChanged
    {
        #region Private data members

        private ISLM _slm;
        private string _errorMsg = "";

        #endregion

        /// <summary>
        /// slm must not be null, because VLSinitialize is called on it during construction. A
        /// nonzero return code does not stop construction.
        /// </summary>
        public SLMBravilioUtil(ISLM slm)
        {
            this.Slm = slm;
            SentinelErrorMessage slmErr = new SentinelErrorMessage();
            int rc = this.Slm.VLSinitialize();
            if (rc != 0)
            {
                String codeMessage = slmErr.GetErrorMessage(rc);
            }
        }

        /// <summary>
        /// Error message that may be set by some of the calls.
        /// Not all calls set this value.
        /// </summary>
        public string ErrorMsg
        {
            get{
                return _errorMsg;
            }
            set{
                // CompareOrdinal accepts null on either side. PropertyChanged is raised only when
                // the text actually differs.
                if (string.CompareOrdinal(_errorMsg, value) != 0)
                {
                    _errorMsg = value;
                    OnPropChanged("ErrorMsg");
                }
            }
        }

        /// <summary>
        /// Reference to SLM implementation.
        /// </summary>
        public ISLM Slm
        {
            get { return _slm; }
            set { _slm = value; }
        }

        #region IDisposable Support
        public void Dispose()
        {
        }
        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropChanged(string propName)
        {
            // The check avoids invoking the event when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion
    }

}
