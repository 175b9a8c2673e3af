using System.Windows;
using Microsoft.Win32;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    /// <summary>
    /// Message boxes and file dialogs shown to the user, all titled with the application title.
    /// </summary>
    public class Interaction : IInteraction
    {
        public bool ConfirmClose()
        {
            return YesNoQuestionMsgbox(Global.GetString("ConfirmCloseApp"), false);
        }

        public bool YesNoQuestionMsgbox(string question, bool defaultYes)
        {
            var result = MessageBox.Show(question, Global.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question,
                defaultYes ? MessageBoxResult.Yes : MessageBoxResult.No);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Returns the chosen file name, or "" when the user cancels.
        /// </summary>
        public string PromptToSaveTextFile(string title)
        {
            var dlg = new SaveFileDialog();
            dlg.Title = title;
            dlg.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            return dlg.ShowDialog() == true ? dlg.FileName : "";
        }

        public void SimpleMsgError(string msg)
        {
            MessageBox.Show(msg, Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void SimpleMsgOK(string msg)
        {
            MessageBox.Show(msg, Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
