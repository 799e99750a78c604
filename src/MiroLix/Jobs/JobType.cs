namespace MiroLix.Jobs
{
    /// <summary>
    /// Job.Type の番号（ProductAdv の書き出し）。負の番号は呼び出し元で失敗の印に使う。
    /// </summary>
    public enum JobType
    {
        EXPORT = 1,
    }
}
