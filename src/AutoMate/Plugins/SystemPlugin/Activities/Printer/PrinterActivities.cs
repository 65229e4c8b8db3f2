using AutoMate.Plugins.SystemPlugin.Binders.Printer;

namespace AutoMate.Plugins.SystemPlugin.Activities.Printer
{
    public class DeleteActivity : DeleteBinder
    {
    }

    public class GetActivity : GetBinder
    {
    }

    public class PrintActivity : PrintBinder
    {
    }

    public class SetActivity : SetBinder
    {
    }
}
