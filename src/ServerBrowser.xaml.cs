/*
 * Window bound to a VMComputersFound view model as its DataContext, which closes itself when that
 * view model raises OnCloseRequest.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace TalbeRia
{
    /// <summary>
    /// Interaction logic for ServerBrowser.xaml
    /// </summary>
    public partial class ServerBrowser : Window
    {
        #region Fields
        VMComputersFound _vmCompFind;
        #endregion

        #region Constructor
        public ServerBrowser()
        {
            InitializeComponent();
             
            // The wait cursor covers creation and binding of the view model and is reset to the
            // arrow before the constructor returns.
            this.Cursor = Cursors.Wait;
            VMCompFind = new VMComputersFound();
            this.DataContext = VMCompFind;
            // The handler is never removed in this class, so the view model keeps a reference to
            // this window while it lives.
            VMCompFind.OnCloseRequest += new EventHandler(VMCompFind_OnCloseRequest);
            this.Cursor = Cursors.Arrow;
        }

        void VMCompFind_OnCloseRequest(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region Public Methods

        public VMComputersFound VMCompFind
        {
            get
            {
                return _vmCompFind;
            }

            set
            {
                _vmCompFind = value;
            }
        }

        #endregion
    }
}
