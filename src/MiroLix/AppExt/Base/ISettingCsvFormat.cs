/*
 * Declares the CSV template settings: the current template key, the known templates and their
 * names, a validity flag, and all and output column names.
 */
namespace MiroLix.AppExt.Base
{
    /// <summary>
    /// CSV の出力列テンプレートの設定
    /// </summary>
    public interface ISettingCsvFormat
    {
        string CurrentTemplateKey { get; set; }
        string[] Templates { get; }
        string TemplateName(string key);
        bool haveCorrectedsetting { get; }
        string[] AllColumns { get; }
        string[] OutputColumns { get; }
    }
}
