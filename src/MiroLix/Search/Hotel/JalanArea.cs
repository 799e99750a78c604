namespace MiroLix.Search.Hotel
{
    /// <summary>
    /// Region of a Jalan search; it picks the record's column set.
    /// </summary>
    public enum JalanArea
    {
        Japan,
        Korea,
        HongKong,
        BeiJing,
        ShangHai,
        DaLian,
        Guam,
        Saipan,
        Hawaii,
        Other
    }
}
