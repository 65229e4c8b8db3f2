/*
 * Opens a registry key read-only and, when a result variable is given, copies every value under it
 * into a dataset with Name, Type and Data columns. The full path is split into a hive, chosen by
 * name, and a sub-key path opened beneath that hive. Exceptions other than ActivityException are
 * wrapped as FailedToFindKey carrying the original message, while ActivityExceptions raised inside
 * pass through unchanged.
 */
using System;
using Microsoft.Win32;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Registry;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Binders.Registry;
using AutoMate.Plugins.SystemPlugin.RegistryClient;
using AutoMate.Plugins.Types;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.RegistryRuntime
{
    [ActivityRuntime(Executes = typeof(GetValueActivity))]
    public class GetValueRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            RegistryKey rootKey = null;
            RegistryKey key = null;
            var b = (GetValueBinder)args.Binder;
            var registryKey = b.RKey;
            var resultVariable   = b.ResultVar;
            DataSet output;

            // With no result variable the dataset stays null, so the key is still opened and its
            // absence still reported, but no values are read.
            if (!string.IsNullOrEmpty(resultVariable))
            {
                output = new DataSet("Name", "Type", "Data");
            }
            else
            {
                output = null;
            }

            Log(R.ActivityRunninggettingvalue,
                            registryKey,
                            resultVariable);
            Progress = 30;

            var rk = registryKey;
            try
            {

                // The hive is picked by searching the whole path, not just its start, for each
                // hive name in this order, and the first match wins; a path naming none of them is
                // rejected with NoRootKey.
                if (rk.Contains("HKEY_CURRENT_USER"))
                {
                    rootKey = Microsoft.Win32.Registry.CurrentUser;
                }
                else if (rk.Contains("HKEY_CLASSES_ROOT"))
                {
                    rootKey = Microsoft.Win32.Registry.ClassesRoot;
                }
                else if (rk.Contains("HKEY_CURRENT_CONFIG"))
                {
                    rootKey = Microsoft.Win32.Registry.CurrentConfig;
                }
                else if (rk.Contains("HKEY_LOCAL_MACHINE"))
                {
                    rootKey = Microsoft.Win32.Registry.LocalMachine;
                }
                else if (rk.Contains("HKEY_USERS"))
                {
                    rootKey = Microsoft.Win32.Registry.Users;
                }
                else
                {
                    throw new ActivityException(RegistryError.NoRootKey, R.NoRootKey);
                }
                // The first segment is always dropped as the hive and the rest rejoined:
                // "HKEY_LOCAL_MACHINE\SOFTWARE\Foo" gives "SOFTWARE\Foo\" and, after trimming,
                // "SOFTWARE\Foo".
                var keys = rk.Split('\\');
                var startKey = string.Empty;
                for (var i = 1; i < keys.Length; i++)
                {
                    startKey += (keys[i]) + '\\';
                }
                var intermediateKey = startKey.TrimEnd('\\');
                key = rootKey.OpenSubKey(intermediateKey, RegistryKeyPermissionCheck.ReadSubTree);

                // OpenSubKey returns null for an absent key, which is reported as FailedToFindKey
                // with the full original path in the message.
                if (key == null)
                {
                    throw new ActivityException(RegistryError.FailedToFindKey,
                                                 string.Format(R.RegistrykeynotExist_f, rk));
                }

                var valueName = key.GetValueNames();
                var count = valueName.Length;
                if (count > 0 && output != null)
                {
                    foreach (var vn in valueName)
                    {
                        // Each row holds the value name, its RegistryValueKind as text such as
                        // "String" or "DWord", and the data converted to text by
                        // RegistryClient.Text.
                        var vd = RegistryClient.RegistryClient.Text(key.GetValue(vn));
                        var vk = key.GetValueKind(vn).ToString();
                        output.Rows.Add(output.CreateRow(vn, vk, vd));
                    }
                }
            }
            catch (Exception ex) when (!(ex is ActivityException))
            {
                key?.Dispose();
                throw new ActivityException(RegistryError.FailedToFindKey, ex.Message);
            }
            if (!string.IsNullOrEmpty(resultVariable))
            {
                CreateDataset(resultVariable, output);
            }
            rootKey.Dispose();
            key.Dispose();
            Progress = 90;

        }
    }
}
