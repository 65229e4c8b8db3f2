namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum TimePickerType
    {
        Time,
        TimePicker
    }
}
