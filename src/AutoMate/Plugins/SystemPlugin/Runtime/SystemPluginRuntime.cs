/*
 * Declares a COM-visible runtime class with a fixed GUID and a dual class interface, adding no
 * members to AmRuntime.
 */
using System;
using System.Runtime.InteropServices;
using AutoMate.Plugins.Runtime;

namespace AutoMate.Plugins.SystemPlugin.Runtime
{
    [Guid("1A930CAA-5E77-4F43-A662-79FB11641005")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Plugin(DefinedBy = typeof(SystemPlugin))]
    public class SystemPluginRuntime : AmRuntime
    {
    }
}
