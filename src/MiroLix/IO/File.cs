using System.Windows.Forms;

namespace MiroLix.IO
{
    /// <summary>
    /// File dialogs.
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
    }
}
