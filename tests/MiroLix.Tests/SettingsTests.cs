/*
 * Tests registry-backed settings. One test takes a CSV output template from creation through
 * selection, renaming and removal on SettingCsvFormat panels. The other has PluginInfoList
 * register this assembly's module and drop an entry whose path is missing.
 */
using System.Linq;
using System.Windows.Forms;
using ext.calvovio;
using MiroLix.AppExt.Base;
using MiroLix.IO;
using MiroLix.Search.CustomizedForm;
using Xunit;

namespace MiroLix.Tests
{
    /// <summary>
    /// Settings kept in the user's registry (under Mono a folder under $HOME); each test clears its keys.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Searches the whole control tree and takes the first match, so an unknown name throws
        /// instead of returning null.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void CsvTemplateCreatedSelectedRenamedRemoved()
        {
            RegKey.Remove(new RegKey(RegType.CurrentUser, true, @"setting\templates"));
            var csv = new SettingCsvFormat();
            // CreateControl builds the panel and its child controls, so the test can drive them
            // without showing a window.
            csv.CreateControl();
            var list = Find<ListView>(csv, "templateListView");
            var all = Find<ListBox>(csv, "lstAll");

            // Created: "URL" moved to the output list and saved.
            all.SelectedItem = "URL";
            Find<Button>(csv, "btnAdd").PerformClick();
            Find<Button>(csv, "btnSave").PerformClick();
            // Saving with no template selected adds exactly one template, but OutputColumns still
            // gives the ASIN fallback until that template is made current.
            var key = Assert.Single(csv.Templates);
            Assert.Equal(new[] { "ASIN" }, csv.OutputColumns);

            // Selected: it becomes the current template, the first one included.
            list.Items[0].Selected = true;
            Assert.Equal(key, csv.CurrentTemplateKey);
            Assert.True(csv.haveCorrectedsetting);
            Assert.Equal(new[] { "URL" }, csv.OutputColumns);
            all.SelectedItem = "ASIN";
            Find<Button>(csv, "btnAdd").PerformClick();
            Find<Button>(csv, "btnSave").PerformClick();
            Assert.Equal(new[] { "URL", "ASIN" }, csv.OutputColumns);

            // Renamed: the label edit stores the new name; a new panel reads it all back.
            list.FocusedItem = list.Items[0];
            // FocusedItem is set first, as a real edit leaves it. Then the private AfterLabelEdit
            // handler is invoked by reflection with the new name.
            typeof(SettingCsvFormat).GetMethod("templateListView_AfterLabelEdit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(csv, new object[] { list, new LabelEditEventArgs(0, "Mine") });
            var again = new SettingCsvFormat();
            again.CreateControl();
            Assert.Equal("Mine", again.TemplateName(key));
            Assert.Equal(new[] { "URL", "ASIN" }, again.OutputColumns);
            // Saving on the fresh panel, with the loaded template current, must not add a second
            // template.
            Find<Button>(again, "btnSave").PerformClick();
            Assert.Single(again.Templates);

            // Removed: back to no template and the ["ASIN"] fallback.
            list.Items[0].Selected = true;
            // Removal goes through the list's context menu item, the same path a user's
            // right-click takes.
            list.ContextMenuStrip.Items["removeToolStripMenuItem"].PerformClick();
            Assert.Empty(csv.Templates);
            Assert.False(csv.haveCorrectedsetting);
            Assert.Equal(new[] { "ASIN" }, csv.OutputColumns);
            Assert.Empty(Find<ListBox>(csv, "lstOutput").Items);
        }

        [Fact]
        public void PluginRegisteredIsFoundAndAStaleOneDropped()
        {
            var root = new RegKey(RegType.CurrentUser, true, @"setting\ext");
            RegKey.Remove(root);
            string path = typeof(SettingCsvFormat).Assembly.Location;
            IModule module;
            Assert.True(PluginInfoList.CheckModule(path, out module));
            new PluginInfoList(root).AddModule(module, path);
            var stale = new RegKey(RegType.CurrentUser, true, @"setting\ext\{00000000-0000-0000-0000-000000000000}");
            // This entry is written by hand with a Path to a file that does not exist. Building
            // the list below is expected to delete it.
            stale["Path", Microsoft.Win32.RegistryValueKind.String] = "missing.dll";

            var found = new PluginInfoList(root);

            // Only the real module's subkey remains; the comparison ignores case because the GUID
            // text and key name may differ in case.
            Assert.Equal(module.GUID, Assert.Single(root.SubKeyNames), ignoreCase: true);
            Assert.Equal(module.Name, Assert.Single(found)["Name", Microsoft.Win32.RegistryValueKind.String]);
            // AddModule leaves the module enabled, stored as a 64-bit value of 1.
            Assert.Equal(1L, found[0]["Enabled", Microsoft.Win32.RegistryValueKind.QWord]);
        }
    }
}
