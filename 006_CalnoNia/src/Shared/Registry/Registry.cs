using System;
using System.Linq;
using System.Security.Principal;
using CalnoNia.Utilities;
using Microsoft.Win32;

namespace CalnoNia.Shared.Registry
{
    /// <summary>
    /// One registry root (HKLM, the active user's hive, or the current user's hive) with the reads
    /// and writes the plug-in makes. Paths are relative to the root.
    /// </summary>
    public sealed class Registry
    {
        /// <summary>
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        public static readonly Registry HKLM = new Registry(view => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view));

        /// <summary>
        /// The hive of the user signed in at the console (HKEY_USERS\&lt;SID&gt;); where no console
        /// session can be asked for, HKEY_USERS\&lt;name of the user running the process&gt;.
        /// </summary>
        public static readonly Registry USERS = new Registry(OpenActiveUserHive);

        /// <summary>
        /// HKEY_CURRENT_USER, the hive of the user running the process.
        /// </summary>
        public static readonly Registry HCUR = new Registry(view => RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view));

        private readonly Func<RegistryView, RegistryKey> _openRoot;

        private Registry(Func<RegistryView, RegistryKey> openRoot)
        {
            _openRoot = openRoot;
        }

        private static RegistryKey OpenActiveUserHive(RegistryView view)
        {
            string user;
            try
            {
                string account = ActiveUserHelper.GetActiveUserDomainSlashName();
                user = new NTAccount(account).Translate(typeof(SecurityIdentifier)).Value;
            }
            catch (Exception)
            {
                user = Environment.UserName;
            }
            using (var users = RegistryKey.OpenBaseKey(RegistryHive.Users, view))
            {
                return users.CreateSubKey(user);
            }
        }

        /// <summary>
        /// Opens a key, or creates it with create; null when it is missing.
        /// </summary>
        private RegistryKey Open(string path, bool writable, RegistryView view = RegistryView.Default, bool create = false)
        {
            using (var root = _openRoot(view))
            {
                return create ? root.CreateSubKey(path) : root.OpenSubKey(path, writable);
            }
        }

        private object Read(string path, string name, RegistryView view)
        {
            using (var key = Open(path, false, view))
            {
                return key?.GetValue(name);
            }
        }

        private bool Write(string path, string[] names, object[] values, RegistryValueKind kind, RegistryView view)
        {
            try
            {
                using (var key = Open(path, true, view, true))
                {
                    for (int i = 0; i < names.Length; i++)
                    {
                        key.SetValue(names[i], values[i], kind);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Registry write of " + path + " failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True when the key exists.
        /// </summary>
        public bool IsExist(string path)
        {
            using (var key = Open(path, false))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Deletes a subkey with everything under it.
        /// </summary>
        public void DeleteSubKeyTree(string parentPath, string subKey)
        {
            using (var key = Open(parentPath, true))
            {
                key?.DeleteSubKeyTree(subKey, false);
            }
        }

        /// <summary>
        /// The value from the 64-bit view, or else from the 32-bit view.
        /// </summary>
        public object GetBothRegistryView(string path, string name)
        {
            return Read(path, name, RegistryView.Registry64) ?? Read(path, name, RegistryView.Registry32);
        }

        /// <summary>
        /// The value as text, or null when it is missing.
        /// </summary>
        public string GetStr(string path, string name)
        {
            return Read(path, name, RegistryView.Default)?.ToString();
        }

        /// <summary>
        /// The values as text, in the order of the names.
        /// </summary>
        public string[] GetStr(string path, string[] names)
        {
            return names.Select(name => GetStr(path, name)).ToArray();
        }

        /// <summary>
        /// The names of the key's subkeys, or null when the key is missing.
        /// </summary>
        public string[] GetStr(string path, bool subKeyNames)
        {
            using (var key = Open(path, false))
            {
                return key?.GetSubKeyNames();
            }
        }

        /// <summary>
        /// The value, or null when it is missing.
        /// </summary>
        public object Get(string path, string name)
        {
            return Read(path, name, RegistryView.Default);
        }

        /// <summary>
        /// Writes a value, creating the key; false when the write fails.
        /// </summary>
        public bool Set(string path, string name, string value, RegistryValueKind kind)
        {
            return Write(path, new[] { name }, new[] { value }, kind, RegistryView.Default);
        }

        /// <summary>
        /// Writes several values of one kind, creating the key; false when a write fails.
        /// </summary>
        public bool Set(string path, string[] names, string[] values, RegistryValueKind kind)
        {
            return Write(path, names, values, kind, RegistryView.Default);
        }

        /// <summary>
        /// Writes a value in the 32-bit view.
        /// </summary>
        public bool SetX86(string path, string name, string value, RegistryValueKind kind)
        {
            return Write(path, new[] { name }, new[] { value }, kind, RegistryView.Registry32);
        }

        /// <summary>
        /// Reads a value from the 32-bit view.
        /// </summary>
        public object GetX86(string path, string name)
        {
            return Read(path, name, RegistryView.Registry32);
        }

        /// <summary>
        /// Deletes a value; false when the key is missing or the delete fails.
        /// </summary>
        public bool Delete(string path, string name)
        {
            try
            {
                using (var key = Open(path, true))
                {
                    key?.DeleteValue(name, false);
                    return key != null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Registry delete of " + path + " failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies the named values of a key to a key under another root. Null names copy every
        /// value and every subkey. False when the source is missing or a write fails.
        /// </summary>
        public bool Copy(string sourcePath, string targetPath, Registry targetRoot, string[] names)
        {
            using (var source = Open(sourcePath, false))
            {
                if (source == null)
                {
                    return false;
                }
                bool copyAll = names == null;
                bool result = true;
                foreach (string name in names ?? source.GetValueNames())
                {
                    object value = source.GetValue(name);
                    if (value != null)
                    {
                        result &= targetRoot.Write(targetPath, new[] { name }, new[] { value }, source.GetValueKind(name), RegistryView.Default);
                    }
                }
                if (copyAll)
                {
                    foreach (string subKey in source.GetSubKeyNames())
                    {
                        result &= Copy(sourcePath + "\\" + subKey, targetPath + "\\" + subKey, targetRoot, null);
                    }
                }
                return result;
            }
        }
    }
}
