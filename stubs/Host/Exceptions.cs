// Stand-in for the host SDK's exception types (namespace AutoMate.Plugins).
using System;

namespace AutoMate.Plugins
{
    public class AutoMateException : Exception
    {
        public AutoMateException(string message) : base(message)
        {
        }
    }

    /// <summary>A step failure: an error code (an enum value) and a formatted message.</summary>
    public class ActivityException : AutoMateException
    {
        public IConvertible Code { get; }

        public ActivityException(IConvertible code, string message, params object[] args)
            : base(args == null || args.Length == 0 ? message : string.Format(message, args))
        {
            Code = code;
        }
    }

    /// <summary>The task was aborted while a step ran.</summary>
    public class AmAbortException : AutoMateException
    {
        public AmAbortException() : base("The task was aborted.")
        {
        }
    }
}
