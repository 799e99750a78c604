using System.Data;

namespace MiroLix.Search.Base
{
    /// <summary>
    /// Paging state shared by the whole process. Nothing here keeps the fields consistent with each
    /// other or guards them across threads.
    /// </summary>
    public class ListRecordDbGlobVar
    {
        public static string ConStr = null;

        // The number of the total records
        public static int TotalRec = 0;

        // The number of records on one page
        public static int NRPP = 0;

        // The current page number
        public static int Page = 0;

        // The total page number
        public static int TotalPages = 0;

        // Record start point
        public static int RecStart = 0;

        // Record end point
        public static int RecEnd = 0;
        public static DataTable sqlDataTable = new DataTable();
    }
}
