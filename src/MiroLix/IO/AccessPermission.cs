/*
 * Works out the current user's access to a file by trying it. An existing file is opened once for
 * read and once for write. For a missing file, a uniquely named temp file is created and deleted
 * in the same folder.
 */
using System;
using System.IO;
using System.Security.AccessControl;

namespace MiroLix.IO
{
    /// <summary>
    /// ファイルへの今のユーザーの権限
    /// </summary>
    public static class AccessPermission
    {
        /// <summary>
        /// 今のユーザーが path を読めるか（ReadData）、書けるか（WriteData）を試して、その権限の規則を返す。
        /// ファイルが無いときは、そのフォルダーに作れるかで書き込みを判断する。
        /// ACL の無い Mono でも同じに動く（null は返さない）。
        /// </summary>
        public static FileSystemAccessRule GetCurrentAccessRule(string path)
        {
            // Rights start empty; for example, a read-only existing file ends with ReadData only,
            // and a missing file never gets ReadData.
            FileSystemRights rights = 0;
            string full = Path.GetFullPath(path);
            if (System.IO.File.Exists(full))
            {
                // FileShare.ReadWrite lets the probe open a file that another process holds open.
                if (Try(() => new FileStream(full, FileMode.Open, FileAccess.Read, FileShare.ReadWrite).Dispose()))
                    rights |= FileSystemRights.ReadData;
                if (Try(() => new FileStream(full, FileMode.Open, FileAccess.Write, FileShare.ReadWrite).Dispose()))
                    rights |= FileSystemRights.WriteData;
            }
            else
            {
                // The GUID name avoids clashing with an existing file, and CreateNew fails rather
                // than overwrite one.
                string probe = Path.Combine(Path.GetDirectoryName(full), Guid.NewGuid().ToString("N") + ".tmp");
                if (Try(() => { new FileStream(probe, FileMode.CreateNew, FileAccess.Write).Dispose(); System.IO.File.Delete(probe); }))
                    rights |= FileSystemRights.WriteData;
            }
            // 規則は 0 の権限を受け付けないので、何もできないときは Synchronize だけの規則にする。
            return new FileSystemAccessRule(Environment.UserName, rights == 0 ? FileSystemRights.Synchronize : rights, AccessControlType.Allow);
        }

        /// <summary>
        /// Any exception from the probe counts as no permission.
        /// </summary>
        private static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
