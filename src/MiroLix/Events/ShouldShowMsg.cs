using MiroLix.IO;

namespace MiroLix.Events
{
    /// <summary>
    /// Decides from a notice whether it should be shown, and gives the message to show.
    /// </summary>
    public delegate bool ShouldShowMsg(SecureXml xml, out string message);
}
