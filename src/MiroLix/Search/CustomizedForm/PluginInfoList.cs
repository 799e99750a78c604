using System;
using System.Collections.Generic;
using System.Reflection;
using MiroLix.AppExt.Base;
using MiroLix.IO;

namespace MiroLix.Search.CustomizedForm
{
	/// <summary>
	/// プラグインの情報リストを扱います
	/// </summary>
	public class PluginInfoList : List<RegKey>
	{
		/// <summary>
		/// プラグインの検証と初期化を行います
		/// </summary>
		/// <param name="module">モジュールへのパス（DLL）</param>
		/// <param name="imodule">モジュール</param>
		/// <returns>成功</returns>
		public static bool CheckModule( string module, out IModule imodule ) {
			bool ret = false;
			imodule = null;

			try {
				Assembly mdl = Assembly.LoadFrom( module );
				foreach( Type type in mdl.GetTypes() ) {
					// Only IModule classes are instantiated: the compiler's own types (e.g.
					// RefSafetyRulesAttribute) have no parameterless constructor and would throw.
					if( type.IsInterface || !typeof( IModule ).IsAssignableFrom( type ) ) continue;
					imodule = Activator.CreateInstance( type ) as IModule;

					// IModuleが実装されていれば
					if( imodule != null && imodule.Token.Equals( "MainClass" ) ) {
						ret = imodule.validate();

						break;
					}
				}
			} catch( Exception ) {
			}

			return ret;
		}

		private IList<object> modules = new List<object>();

		/// <summary>
		/// リストを初期化します
		/// </summary>
		/// <param name="regkey_root">プラグインの参照元 </param>
		public PluginInfoList( RegKey regkey_root )  {
			foreach( string sub in regkey_root.SubKeyNames ) {
				RegKey module = new RegKey( RegType.CurrentUser, true, regkey_root.AbsultPath + @"\" + sub );

				IModule imod = GetModule( module );
				// A key whose module fails to load or validate, or whose GUID differs from the
				// subkey name (registry names ignore case; Mono lowercases them), is deleted from the registry.
				if( imod == null || !imod.GUID.Equals( sub, StringComparison.OrdinalIgnoreCase ) ) {
					RegKey.Remove( module );
				} else {
					Add( module );
				}
			}
		}

		/// <summary>
		/// プラグインをリストに加えます
		/// </summary>
		/// <param name="module">プラグイン</param>
		/// <param name="path">プラグインへのパス（DLL）</param>
		public void AddModule( AppExt.Base.IModule module, string path, bool enabled = true ) {
			RegKey key = new RegKey( RegType.CurrentUser, true, @"setting\ext\" + module.GUID );
			key[ "Name", Microsoft.Win32.RegistryValueKind.String ] = module.Name;
			key[ "Version", Microsoft.Win32.RegistryValueKind.String ] = module.Version;
			key[ "Description", Microsoft.Win32.RegistryValueKind.String ] = module.Description;
			key[ "Path", Microsoft.Win32.RegistryValueKind.String ] = path;
			// Add runs only when enabled is true, because && short-circuits; a module added
			// disabled is written with 0 but never joins the list.
			key[ "Enabled", Microsoft.Win32.RegistryValueKind.QWord ] = ( enabled && Add( key ) ) ? 1 : 0;

			modules.Add( module );
		}

		/// <summary>
		/// A key is always added, even when disabled; only the first entry with a given Name stays
		/// enabled, so later duplicates get Enabled = 0 and this returns false.
		/// </summary>
		public new bool Add( RegKey key ) {
			// 追加時に有効にする
			bool enabled = true;
			Exists( child => {
				string name = child["Name", Microsoft.Win32.RegistryValueKind.String] as string;
				if( name.Equals( key["Name", Microsoft.Win32.RegistryValueKind.String] ) ) {
					enabled = false;
					return true;
				}

				return false;
			} );

			key["Enabled", Microsoft.Win32.RegistryValueKind.QWord] = (long)(enabled ? 1 : 0);
			base.Add( key );

			return enabled;
		}

		/// <summary>
		/// プラグインの情報を返します
		/// </summary>
		/// <param name="key">プラグインの登録キー</param>
		/// <returns>プラグイン</returns>
		private IModule GetModule( RegKey key ) {
			IModule modules;
			if( !CheckModule( key[ "Path", Microsoft.Win32.RegistryValueKind.String ] as string, out modules ) ) return null;
			return modules;
		}
	}
}
