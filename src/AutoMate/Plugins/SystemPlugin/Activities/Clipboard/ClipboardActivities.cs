using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Binders.Clipboard;

namespace AutoMate.Plugins.SystemPlugin.Activities.Clipboard
{
    public class ClearActivity : GenericBinder
    {
    }

    public class CopyActivity : GenericBinder
    {
    }

    public class CutActivity : GenericBinder
    {
    }

    public class PasteActivity : GenericBinder
    {
    }

    public class GetActivity : GetBinder
    {
    }

    public class SetActivity : SetBinder
    {
    }
}
