using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace AutoMate.Plugins.SystemPlugin.ServiceManagers
{
    /// <summary>One process as a manager lists it, with its properties by name (Name, Id and FileName first).</summary>
    public class ProcessInfo
    {
        public ProcessInfo(string name, int id, string fileName)
        {
            Name = name;
            Id = id;
            FileName = fileName ?? "";
            Properties["Name"] = name;
            Properties["Id"] = id.ToString(CultureInfo.InvariantCulture);
            Properties["FileName"] = FileName;
        }

        public string Name { get; }
        public int Id { get; }

        /// <summary>The full path of the program; empty when it cannot be read.</summary>
        public string FileName { get; }

        public string PathlessFileName => Path.GetFileName(FileName);
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
