using AutoMate.Plugins.SystemPlugin.Binders.EnvironmentVariables;

namespace AutoMate.Plugins.SystemPlugin.Activities.EnvironmentVariables
{
    public class AppendActivity : AppendBinder
    {
    }

    public class DeleteActivity : DeleteBinder
    {
    }

    public class GetActivity : GetBinder
    {
    }

    public class ListActivity : ListBinder
    {
    }

    public class SetActivity : SetBinder
    {
    }
}
