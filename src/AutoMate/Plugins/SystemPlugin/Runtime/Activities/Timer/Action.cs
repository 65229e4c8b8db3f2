using System;
using System.Collections.Generic;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Timer
{
    /// <summary>
    /// The running timer sessions of the Timer steps, by session name.
    /// </summary>
    public static class Action
    {
        public static readonly Dictionary<string, IDisposable> Sessions = new Dictionary<string, IDisposable>();
    }
}
