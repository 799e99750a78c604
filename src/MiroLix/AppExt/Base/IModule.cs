/*
 * Describes a plugin module: its name, token, identifier, version and description strings, a
 * validate check, whether it has a settings form, and the child modules it holds.
 */
using System.Collections.Generic;

namespace MiroLix.AppExt.Base
{
    /// <summary>
    /// プラグイン（拡張モジュール）
    /// </summary>
    public interface IModule
    {
        string Name { get; }
        /// <summary>
        /// "MainClass" のモジュールがプラグインとして読み込まれます
        /// </summary>
        string Token { get; }
        string GUID { get; }
        string Version { get; }
        string Description { get; }
        bool validate();
        bool HasSettingForm { get; }
        List<IModule> Modules { get; }
    }
}
