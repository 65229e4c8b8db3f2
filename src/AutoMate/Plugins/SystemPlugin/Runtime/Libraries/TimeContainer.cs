/*
 * Holds one DateTime fixed at construction and returns it unchanged. Dispose does nothing, so an
 * instance holds no resources to release.
 */
using System;
using AutoMate.Plugins.Runtime;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Libraries
{
    public class TimeContainer : IDisposable
    {
        private DateTime tInfo;
        public DateTime GetTimeInfo()
        {
            return tInfo;
        }

        public TimeContainer(DateTime t)
        {
            this.tInfo = t;
        }

        public void Dispose()
        {
        }
    }
}
