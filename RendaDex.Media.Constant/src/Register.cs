/*
 * Reads, writes and deletes values of one registry key, chosen by a hive and a subkey path. Each
 * call opens the key afresh and disposes it, so no handle is held between calls. RegeditKey, which
 * the constructor leaves unset, is the value name the overloads without a name pass on. Reads
 * answer null, and writes and deletes answer false, on any exception instead of throwing.
 */
using Microsoft.Win32;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Registry hive of a Register.
    /// </summary>
    public enum RegDomain
    {
        LocalMachine,
        CurrentUser
    }

    /// <summary>
    /// Kind of a registry value.
    /// </summary>
    public enum RegValueKind
    {
        /// <summary>
        /// Holds the same number as RegistryValueKind.String, so the cast in WriteRegeditKey maps
        /// it exactly.
        /// </summary>
        String = RegistryValueKind.String
    }

    /// <summary>
    /// One registry key (SubKey under a hive); RegeditKey names the value that the calls without
    /// a name read and delete.
    /// </summary>
    public class Register
    {
        public string SubKey { get; set; }
        public RegDomain Domain { get; set; }
        public string RegeditKey { get; set; }

        public Register(string subKey, RegDomain domain)
        {
            SubKey = subKey;
            Domain = domain;
        }

        private RegistryKey Root
        {
            get { return Domain == RegDomain.LocalMachine ? Registry.LocalMachine : Registry.CurrentUser; }
        }

        public object ReadRegeditKey()
        {
            return ReadRegeditKey(RegeditKey);
        }

        public object ReadRegeditKey(string name)
        {
            try
            {
                using (RegistryKey key = Root.OpenSubKey(SubKey))
                {
                    // Null both when the subkey is missing and when it has no value of that name.
                    return key == null ? null : key.GetValue(name);
                }
            }
            catch
            {
                return null;
            }
        }

        public bool WriteRegeditKey(string name, string value, RegValueKind kind)
        {
            try
            {
                // CreateSubKey opens the subkey or creates it, so a first write also works when
                // the key does not exist yet.
                using (RegistryKey key = Root.CreateSubKey(SubKey))
                {
                    key.SetValue(name, value, (RegistryValueKind)kind);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteRegeditKey()
        {
            return DeleteRegeditKey(RegeditKey);
        }

        public bool DeleteRegeditKey(string name)
        {
            try
            {
                // Opened writable, because DeleteValue needs write access.
                using (RegistryKey key = Root.OpenSubKey(SubKey, true))
                {
                    // False when there is nothing to delete, so true means a value was actually
                    // removed.
                    if (key == null || key.GetValue(name) == null) return false;
                    key.DeleteValue(name);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
