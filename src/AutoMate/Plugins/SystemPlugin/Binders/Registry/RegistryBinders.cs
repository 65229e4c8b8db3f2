using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;

namespace AutoMate.Plugins.SystemPlugin.Binders.Registry
{
    public class CreateKeyBinder : GenericBinder
    {
        public string Key { get; set; }
        public string RKey => RFilter(Key, "Key");
    }

    public class CreateValueBinder : GenericBinder
    {
        public string Key { get; set; }
        public string RKey => RFilter(Key, "Key");
        public string ValueName { get; set; }
        public string RValueName => Resolve(ValueName);
        public RegistryValueKindMethod RegistryValueKindMethod { get; set; }
        public string ValueData { get; set; }
        // May be empty: a String value can hold empty text.
        public string RValueData => Resolve(ValueData);
    }

    public class DeleteKeyBinder : GenericBinder
    {
        public string Key { get; set; }
        public string RKey => RFilter(Key, "Key");
    }

    public class DeleteValueBinder : GenericBinder
    {
        public string Key { get; set; }
        public string RKey => RFilter(Key, "Key");
        public string ValueName { get; set; }
        public string RValueName => RFilter(ValueName, "ValueName");
    }

    public class GetValueBinder : GenericBinder
    {
        public string Key { get; set; }
        public string RKey => RFilter(Key, "Key");
        public string ResultVar { get; set; }
    }

    public class LoopValuesBinder : GenericBinder
    {
        public string Key { get; set; }
        public string RKey => RFilter(Key, "Key");
        public string ResultVar { get; set; }
    }

    public class ReadValueBinder : GenericBinder
    {
        public string Key { get; set; }
        public string RKey => RFilter(Key, "Key");
        public string ValueName { get; set; }
        public string RValueName => RFilter(ValueName, "ValueName");
        public string ResultVar { get; set; }
    }

    public class RenameKeyBinder : GenericBinder
    {
        public string Key { get; set; }
        public string RKey => RFilter(Key, "Key");
        public string NewName { get; set; }
        public string RNewName => RFilter(NewName, "NewName");
    }

    public class RenameValueBinder : GenericBinder
    {
        public string Key { get; set; }
        public string RKey => RFilter(Key, "Key");
        public string ValueName { get; set; }
        public string RValueName => RFilter(ValueName, "ValueName");
        public string NewName { get; set; }
        public string RNewName => RFilter(NewName, "NewName");
    }
}
