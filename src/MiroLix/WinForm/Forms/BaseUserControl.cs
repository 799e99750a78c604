using System.Windows.Forms;
using MiroLix.Search.WinForm.Forms;

namespace MiroLix.WinForm.Forms
{
    /// <summary>
    /// Base of the settings panels: messages go through MessageBoxEx (the console when no form is open).
    /// </summary>
    public class BaseUserControl : UserControl
    {
        public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBoxEx.Show(text, caption, buttons);
        }
    }
}
