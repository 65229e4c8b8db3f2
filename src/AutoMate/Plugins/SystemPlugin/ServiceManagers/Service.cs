namespace AutoMate.Plugins.SystemPlugin.ServiceManagers
{
    /// <summary>One service (or device driver) as a manager lists it.</summary>
    public class Service
    {
        public Service(string name, string displayName, string state)
        {
            Name = name;
            DisplayName = displayName;
            State = state;
        }

        public string Name { get; }
        public string DisplayName { get; }

        /// <summary>Running, Stopped, Paused, StartPending ...</summary>
        public string State { get; }
    }
}
