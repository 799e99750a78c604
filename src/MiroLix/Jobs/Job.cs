namespace MiroLix.Jobs
{
    /// <summary>
    /// BackgroundWorker に渡す仕事。Type は呼び出し元が決める番号（SearchBar では検索モードの番号）。
    /// </summary>
    public class Job
    {
        public int Type { get; set; }

        public object Argument { get; set; }
    }
}
