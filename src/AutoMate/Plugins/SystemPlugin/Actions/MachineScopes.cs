namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum MachineScopes
    {
        LocalMachine,
        RemoteMachine,
        Remote
    }
}
