namespace MiroLix.WinForm
{
    /// <summary>
    /// A settings panel the host confirms, cancels and saves.
    /// </summary>
    public interface ISettingForm
    {
        bool Confirm();
        bool Cancel();
        void SaveSetting();
    }
}
