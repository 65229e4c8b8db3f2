namespace AutoMate.Resources.Plugins.SystemPlugin
{
    public static partial class R
    {
        public static string ActivityRunningCreatingKey = "Creating registry key \"{0}\".";
        public static string ActivityRunningcrateingvalue = "Creating value \"{1}\" = \"{0}\" in registry key \"{2}\" as {3}.";
        public static string ActivityRunningcrateingvalueDefault = "Creating the default value \"{1}\" = \"{0}\" in registry key \"{2}\" as {3}.";
        public static string ActivityRunningDeletingKey = "Deleting registry key \"{0}\".";
        public static string ActivityRunningdeletingvalue = "Deleting value \"{0}\" of registry key \"{1}\".";
        public static string ActivityRunninggettingvalue = "Getting the values of registry key \"{0}\" into dataset \"{1}\".";
        public static string ActivityRunningreadingvalue = "Reading value \"{0}\" of registry key \"{1}\" into variable \"{2}\".";
        public static string ActivityRunningrenamingKey = "Renaming registry key \"{0}\".";
        public static string ActivityRunningrenamingvalue = "Renaming value \"{0}\" of registry key \"{1}\" to \"{2}\".";
        public static string NoRootKey = "The registry path does not start with a root key (HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE, HKEY_CLASSES_ROOT, HKEY_USERS or HKEY_CURRENT_CONFIG).";
        public static string RegistrykeynotExist_f = "The registry key \"{0}\" does not exist.";
        public static string RegistryvaluenotExist_f = "The value \"{0}\" does not exist in registry key \"{1}\".";
        public static string RegistryNameExists_f = "The name \"{0}\" is already taken in \"{1}\".";
        public static string RegistryInvalidDWord_f = "\"{0}\" is not a DWord number.";
    }
}
