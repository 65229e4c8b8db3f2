using System.Globalization;
using Microsoft.Win32;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.RegistryClient
{
    /// <summary>Keys and values of the registry, each key given by its full path (root key first).</summary>
    public static class RegistryClient
    {
        public static void CreateKey(string key)
        {
            Root(key, out var path).CreateSubKey(path).Close();
        }

        /// <summary>Sets the value; kind is "String" or "DWord" (data a whole number).</summary>
        public static void CreateValue(string key, string name, string data, string kind)
        {
            using (var k = Open(key, true))
            {
                if (kind != "DWord")
                {
                    k.SetValue(name, data ?? string.Empty, RegistryValueKind.String);
                    return;
                }
                if (!int.TryParse(data, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                    throw new ActivityException(RegistryError.InvalidData, R.RegistryInvalidDWord_f, data);
                k.SetValue(name, number, RegistryValueKind.DWord);
            }
        }

        /// <summary>Deletes the key with its values and subkeys.</summary>
        public static void DeleteKey(string key)
        {
            Open(key, false).Close();
            Root(key, out var path).DeleteSubKeyTree(path);
        }

        public static void DeleteValue(string key, string name)
        {
            using (var k = Open(key, true))
            {
                Value(k, key, name, RegistryValueOptions.None);
                k.DeleteValue(name);
            }
        }

        public static string ReadValue(string key, string name)
        {
            using (var k = Open(key, false))
                return Text(Value(k, key, name, RegistryValueOptions.None));
        }

        /// <summary>The data as text: binary as hex bytes (01 02 FF), multi-string one string a line.</summary>
        public static string Text(object data)
        {
            if (data is byte[] bytes)
                return System.BitConverter.ToString(bytes).Replace('-', ' ');
            if (data is string[] lines)
                return string.Join(System.Environment.NewLine, lines);
            return System.Convert.ToString(data, CultureInfo.InvariantCulture);
        }

        /// <summary>Gives the key the new name under the same parent: copies it (values and subkeys), then deletes it.</summary>
        public static void RenameKey(string key, string newName)
        {
            var root = Root(key, out var path);
            var cut = path.LastIndexOf('\\');
            var newPath = cut < 0 ? newName : path.Substring(0, cut + 1) + newName;
            using (var from = Open(key, false))
            {
                using (var existing = root.OpenSubKey(newPath))
                    if (existing != null)
                        throw new ActivityException(RegistryError.AlreadyExists, R.RegistryNameExists_f, newName,
                            key.Substring(0, key.TrimEnd('\\').LastIndexOf('\\')));
                using (var to = root.CreateSubKey(newPath))
                    Copy(from, to);
            }
            root.DeleteSubKeyTree(path);
        }

        /// <summary>Copies the value under the new name, with its kind, then deletes the old one.</summary>
        public static void RenameValue(string key, string name, string newName)
        {
            using (var k = Open(key, true))
            {
                var data = Value(k, key, name, RegistryValueOptions.DoNotExpandEnvironmentNames);
                if (k.GetValue(newName) != null)
                    throw new ActivityException(RegistryError.AlreadyExists, R.RegistryNameExists_f, newName, key);
                k.SetValue(newName, data, k.GetValueKind(name));
                k.DeleteValue(name);
            }
        }

        private static void Copy(RegistryKey from, RegistryKey to)
        {
            foreach (var name in from.GetValueNames())
                to.SetValue(name, from.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), from.GetValueKind(name));
            foreach (var name in from.GetSubKeyNames())
                using (var subFrom = from.OpenSubKey(name))
                using (var subTo = to.CreateSubKey(name))
                    Copy(subFrom, subTo);
        }

        private static object Value(RegistryKey k, string key, string name, RegistryValueOptions options)
        {
            return k.GetValue(name, null, options)
                ?? throw new ActivityException(RegistryError.FailedToFindValue, R.RegistryvaluenotExist_f, name, key);
        }

        private static RegistryKey Open(string key, bool writable)
        {
            return Root(key, out var path).OpenSubKey(path, writable)
                ?? throw new ActivityException(RegistryError.FailedToFindKey, R.RegistrykeynotExist_f, key);
        }

        /// <summary>The root key that the path's first part names; the rest of the path goes to path.</summary>
        private static RegistryKey Root(string key, out string path)
        {
            var parts = key.Split(new[] { '\\' }, 2);
            path = parts.Length > 1 ? parts[1].TrimEnd('\\') : string.Empty;
            RegistryKey root;
            switch (parts[0])
            {
                case "HKEY_CURRENT_USER": root = Registry.CurrentUser; break;
                case "HKEY_CLASSES_ROOT": root = Registry.ClassesRoot; break;
                case "HKEY_CURRENT_CONFIG": root = Registry.CurrentConfig; break;
                case "HKEY_LOCAL_MACHINE": root = Registry.LocalMachine; break;
                case "HKEY_USERS": root = Registry.Users; break;
                default: throw new ActivityException(RegistryError.NoRootKey, R.NoRootKey);
            }
            if (path.Length == 0)
                throw new ActivityException(RegistryError.FailedToFindKey, R.RegistrykeynotExist_f, key);
            return root;
        }
    }
}
