/*
 * Changes a display's width, height, depth and frequency after checking that the requested device
 * is one of the names DisplayBase.DeviceName reports. An unknown device throws
 * DisplayInvalidDevice before any change is attempted. The settings are applied by constructing
 * RuntimeResolution with the device and values. Any exception from it is reported with the same
 * DisplayInvalidDevice error and message, so a rejected mode and a missing device look alike to
 * the caller.
 */
using System;
using System.Collections.Generic;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Activities.Computer;
using AutoMate.Plugins.SystemPlugin.Binders.Computer;
using AutoMate.Plugins.SystemPlugin.Display;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Computer
{
    /// <summary>PLUGIN_DESCRIPTION_BEGIN - Set Display Resolution</summary>
    [ActivityRuntime(Executes = typeof(DisplayActivity))]
    public class DisplayRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AmlParam parameters = args.Parameters;
            var binder = (DisplayBinder)args.Binder;

            var depth = binder.RDepth;
            var device = binder.RDevice;
            var frequency = binder.RFrequency;
            var width = binder.RWidth;
            var height = binder.RHeight;
            bool isDeviceExist = false;

            List<string> devicename = DisplayBase.DeviceName();
            Progress = 30;
            // The scan visits every reported name and sets the flag on an Equals match.
            for (int i = 0; i < devicename.Count; i++)
            {
                if (device.Equals(devicename[i]))
                {
                    isDeviceExist = true;
                }
            }

            if (!isDeviceExist)
            {
                throw new ActivityException(DisplayError.DisplayInvalidDevice, R.ActivityInvalidDisplay);
            }

            if (isDeviceExist)
            {
                Progress = 50;

                Log(R.Activitysettingdisplaysetting, width, height, depth, frequency, device);

                try
                {
                    var val = new RuntimeResolution(device, width, height, depth, frequency);
                }
                catch (Exception)
                {
                    throw new ActivityException(DisplayError.DisplayInvalidDevice, R.ActivityInvalidDisplay);
                }

            }
            Progress = 90;
        }
    }
}
