/*
 * Connects the window to a view model from CompositionRoot and maps its events and the user's
 * input onto the window: busy events toggle the wait cursor, close requests close the window,
 * reaching the Welcome page focuses the user name box, and menu clicks, Enter and Escape run view
 * model commands. The normal cursor is captured on Loaded, and on dispatcher shutdown the view
 * model cleans up its DLLs and the window drops its reference.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace TalbeRia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Set in the constructor and set to null on dispatcher shutdown; several handlers check it
        /// for null before use.
        /// </summary>
        private ALUtilVM _vm;

        private Cursor _defaultCursor = Cursors.Arrow;
        private Cursor _prevCursor = Cursors.Arrow;

        private CompositionRoot _compRoot = new CompositionRoot();

        public MainWindow()
        {
            // Must come first, because it creates the named XAML elements, such as
            // txtSupportUsername, that the handlers use.
            this.InitializeComponent();

            Global.LogForFail("Started app");
            _vm = _compRoot.CreateStdVm();
            DataContext = _vm;
            // The handlers are attached after this assignment, so _vm_OnCurrentViewChanged cannot
            // run for it.
            _vm.CurPage = ViewPage.Welcome;
            _vm.CloseRequest.OnCloseRequest += _vm_OnCloseRequest;
            _vm.OnBusyWorking += _vm_OnBusyWorking;
            _vm.OnCurrentViewChanged += _vm_OnCurrentViewChanged;
            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
            _vm.CheckInternetAccess();
            Dispatcher.ShutdownFinished += Dispatcher_ShutdownFinished;
        }

 
        private void _vm_OnCurrentViewChanged(object sender, EventArgs e)
        {
            if (_vm == null)
                return;

            ViewPage page = _vm.CurPage;

            if (page == ViewPage.Welcome)
                FocusManager.SetFocusedElement(txtSupportUsername, txtSupportUsername);
        }
        private void _vm_OnBusyWorking(object sender, EventArgs e)
        {
            if (!(e is OnBusyWorkingEventArgs))
                return;

            if (((e as OnBusyWorkingEventArgs).IsBusy))
            {
                Cursor = Cursors.Wait;
            }
            else
            {
                Cursor = _defaultCursor == null ? Cursors.Arrow : _defaultCursor;
            }
        }
        private void _vm_OnCloseRequest(object sender, EventArgs e)
        {
            if (_vm != null)
            {
                // Detaching before Close means a repeated request won't reach this window; a
                // failure here is ignored so Close still runs.
                try { _vm.CloseRequest.OnCloseRequest -= _vm_OnCloseRequest; }
                catch { }
            }

            this.Close();
        }
        private void Dispatcher_ShutdownFinished(object sender, EventArgs e)
        {
            _vm.CleanUpDlls();
            if (_vm != null)
            {
                try { _vm.CloseRequest.OnCloseRequest -= _vm_OnCloseRequest; _vm = null; }
                catch { }
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _defaultCursor = Cursor;
        }
        
        // <Handle mouse events on navigation menu>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The page number is the last character of the TextBlock's name, so a name ending in 3
            // gives page 3; every menu name must end in one digit or Convert.ToInt32 throws.
            int menuNum = Convert.ToInt32((sender as TextBlock).Name.Substring((sender as TextBlock).Name.Length - 1, 1));
            if (_vm.CmdRequestGotoPage.CanExecute(menuNum))
                _vm.CmdRequestGotoPage.Execute((ViewPage)menuNum);
        }

        private void lvServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void txtSupportPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A PasswordBox can't be bound, so its text is handed to the view model here.
            if (_vm != null)
                _vm.UserPw = txtSupportPassword.Password;
        }
        private void txtMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            int menuNum = Convert.ToInt32((sender as TextBlock).Name.Substring((sender as TextBlock).Name.Length - 1, 1));
             // allow hover over last used menu, plus contact us 

            if (menuNum == (int)ViewPage.ContactUs || menuNum <= (int)_vm.LastPageCompleted)
            {
                _prevCursor = Cursor;
                Cursor = Cursors.Hand;
            }
        }

        private void txtMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaves the cursor alone unless it is still the hand, so a Wait cursor set meanwhile
            // by a busy event survives.
            if (Cursor == Cursors.Hand)
                Cursor = _prevCursor;
        }
        // <Handle Key Down from Logon screen>
        private void txtLogonView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && _vm != null)
            { // ENTER to login
                if (_vm.CmdGotoNextPage.CanExecute(null))
                    _vm.CmdGotoNextPage.Execute(null);
            }
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && (_vm != null && _vm.CmdCloseRequest != null && _vm.CmdCloseRequest.CanExecute(null)))
            { // ESC to cancel 
                _vm.CmdCloseRequest.Execute(null);
            }
        }
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close path, whether Escape, a close request or the title bar; this
            // handler never cancels the close.
            if (_vm != null)
                _vm.OfferToSaveDiagnosticInfoIfError();
        }
}
}
