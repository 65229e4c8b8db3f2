using AutoMate.Plugins.SystemPlugin.Binders.Services;

namespace AutoMate.Plugins.SystemPlugin.Activities.Services
{
    public class InstallActivity : InstallBinder
    {
    }

    public class ListActivity : ListBinder
    {
    }

    public class PauseActivity : PauseBinder
    {
    }

    public class ResumeActivity : ResumeBinder
    {
    }

    public class StartActivity : StartBinder
    {
    }

    public class StateActivity : StateBinder
    {
    }

    public class StopActivity : StopBinder
    {
    }

    public class UninstallActivity : UninstallBinder
    {
    }
}
