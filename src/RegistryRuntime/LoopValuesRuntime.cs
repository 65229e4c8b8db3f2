/*
 * Reads every value of one registry key up front in Reset and then yields them one per loop pass.
 * Reset resolves the hive from the path, opens the sub-key read-only, snapshots each value's name,
 * kind and data into a list, and stores that list with an index and a progress step as the loop
 * parameter. MoveNext advances the index and ExecuteIteration publishes the current value as a
 * one-row dataset under the result variable.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Registry;
using AutoMate.Plugins.Types;
using AutoMate.Plugins.SystemPlugin.Binders.Registry;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.RegistryRuntime
{
    [ActivityRuntime(Executes = typeof(LoopValuesActivity))]
    public class LoopValuesRuntime : LoopingActivityRuntime
    {
        protected override void Reset(LoopArgs args)
        {
            // Starts as ClassesRoot but every path below either replaces it with the hive named in
            // the path or throws.
            var rk = Microsoft.Win32.Registry.ClassesRoot;
            RegistryKey key;
            var items = new List<ValueInfo>();
            var binder = (LoopValuesBinder)args.Binder;
            var registryKey = binder.RKey;
            var resultVariable = binder.ResultVar;
            Progress = 30;

            var prk = registryKey;
            try
            {
                if (prk.Contains("HKEY_CURRENT_USER"))
                {
                    rk = Microsoft.Win32.Registry.CurrentUser;
                }
                else if (prk.Contains("HKEY_CLASSES_ROOT"))
                {
                    rk = Microsoft.Win32.Registry.ClassesRoot;
                }
                else if (prk.Contains("HKEY_CURRENT_CONFIG"))
                {
                    rk = Microsoft.Win32.Registry.CurrentConfig;
                }
                else if (prk.Contains("HKEY_LOCAL_MACHINE"))
                {
                    rk = Microsoft.Win32.Registry.LocalMachine;
                }
                else if (prk.Contains("HKEY_USERS"))
                {
                    rk = Microsoft.Win32.Registry.Users;
                }
                else
                {
                    throw new ActivityException(RegistryError.NoRootKey, R.NoRootKey);
                }
                // Same path split as a single read: the first segment is taken as the hive and the
                // rest, e.g. "SOFTWARE\Foo" from "HKEY_CURRENT_USER\SOFTWARE\Foo", is opened
                // beneath it.
                var keys = prk.Split('\\');
                var startKey = string.Empty;
                for (var i = 1; i < keys.Length; i++)
                {
                    startKey += keys[i] + '\\';
                }
                var intermediateKey = startKey.TrimEnd('\\');
                key = rk.OpenSubKey(intermediateKey, RegistryKeyPermissionCheck.ReadSubTree);
                if (key == null)
                {
                    throw new ActivityException(RegistryError.FailedToFindKey,
                                                 string.Format(R.RegistrykeynotExist_f, prk));
                }
            }
            catch (Exception ex) when (!(ex is ActivityException))
            {
                throw new ActivityException(RegistryError.FailedToFindKey, ex.Message);
            }

            // Values are copied into ValueInfo objects here, so the loop keeps working from this
            // snapshot after the key is disposed at the end of Reset.
            var valueName = key.GetValueNames();
            var count = valueName.Length;

            foreach (var vn in valueName)
            {
                var vd = RegistryClient.RegistryClient.Text(key.GetValue(vn));
                var vk = key.GetValueKind(vn).ToString();
                var item = new ValueInfo
                {
                    Name = vn,
                    Type = vk,
                    Data = vd
                };
                items.Add(item);
            }

            Progress = 60;
            var increment = 1;
            // The remaining 40 progress points are split with integer division: 3 values give a
            // step of 13, ending at 99, and more than 40 values give a step of 0. An empty key
            // keeps the step at 1 and never iterates.
            if(items.Count !=0)
                 increment = (100 - Progress) / items.Count;

            // Index starts at -1 because MoveNext increments before comparing, so the first pass
            // reads item 0.
            args.LoopParameter = new LoopParam
            {
                Index = -1,
                Items = items,
                Increment = increment
            };

            rk.Dispose();
            key.Dispose();

        }

        protected override bool MoveNext(LoopState state)
        {
            var parameter  = (LoopParam) state.LoopParameter;
            // With 2 items, Index becomes 0 and 1 returning true, then 2 returning false, which
            // ends the loop.
            return ++parameter.Index < parameter.Items.Count;
        }

        protected override void ExecuteIteration(LoopState state)
        {
            var parameter = (LoopParam) state.LoopParameter;
            //Binder should always be retrieved from the LoopState
            var binder = (LoopValuesBinder) state.Binder;

            Progress += parameter.Increment;

            var currentItem = parameter.Items[parameter.Index];
            var d = new DataSet("Name", "Type", "Data");
            d.Rows.Add(d.CreateRow(currentItem.Name, currentItem.Type, currentItem.Data));
            CreateDataset(binder.ResultVar, d);
        }

        /// <summary>
        /// Snapshot of one registry value, with its kind and data already converted to text.
        /// </summary>
        private class ValueInfo
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public string Data { get; set; }
        }

        /// <summary>
        /// Loop state kept between passes: the snapshot list, the current position and the per-pass
        /// progress step.
        /// </summary>
        private class LoopParam
        {
            public List<ValueInfo> Items { get; set; }
            public int Increment { get; set; }
            public int Index { get; set; }
        }
    }
}
