using AutoMate.Plugins.SystemPlugin.Binders.Registry;

namespace AutoMate.Plugins.SystemPlugin.Activities.Registry
{
    public class CreateKeyActivity : CreateKeyBinder
    {
    }

    public class CreateValueActivity : CreateValueBinder
    {
    }

    public class DeleteKeyActivity : DeleteKeyBinder
    {
    }

    public class DeleteValueActivity : DeleteValueBinder
    {
    }

    public class GetValueActivity : GetValueBinder
    {
    }

    public class LoopValuesActivity : LoopValuesBinder
    {
    }

    public class ReadValueActivity : ReadValueBinder
    {
    }

    public class RenameKeyActivity : RenameKeyBinder
    {
    }

    public class RenameValueActivity : RenameValueBinder
    {
    }
}
