/*
 * Declares the database settings: a validity flag, default table creation, writing a row, and
 * reading rows into a DataTable a page at a time.
 */
using System.Data;

namespace MiroLix.AppExt.Base
{
    /// <summary>
    /// 結果を保存するデータベースの設定
    /// </summary>
    public interface ISettingDatabase
    {
        bool haveCorrectedsetting { get; }
        bool CreateDefaultTable();
        void updateTableRecord(string[] row, string table = null);
        bool fetchTableRecord(out DataTable output, string table = null, int row_offset = 0, int row_count = 100);
    }
}
