using System.Windows.Forms;

namespace MiroLix.IO
{
    /// <summary>
    /// File dialogs. Code in MiroLix.IO, or importing it beside System.IO, writes System.IO.File in
    /// full for the framework's class.
    /// </summary>
    public static class File
    {
        /// <summary>
        /// Asks for a file to open; gives its path, or "" when cancelled.
        /// </summary>
        public static string SetOpen(string defaultName, string filter)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.FileName = defaultName;
                dialog.Filter = filter;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : string.Empty;
            }
        }

        /// <summary>
        /// Asks for a file to save to; gives its path, or "" when cancelled.
        /// </summary>
        public static string SetSave()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : string.Empty;
            }
        }
    }
}
