// Stand-in for the host maker's file filter utility (namespace AutoMate.Utilities.v10.Filter): the
// files that a path with wildcards in its file name matches.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AutoMate.Utilities.v10.Filter
{
    /// <summary>What to filter: a path whose file name may hold * and ? wildcards.</summary>
    public class FilterConstruct
    {
        public string Source { get; set; }
    }

    public class FileFilter
    {
        /// <summary>When set, a path that matches no file fails instead of giving an empty list.</summary>
        public bool StopExecution { get; set; }

        /// <summary>The matching files, sorted by path.</summary>
        public List<string> GetFileList(FilterConstruct filter)
        {
            var folder = Path.GetDirectoryName(filter.Source);
            folder = string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder;
            var files = Directory.Exists(folder)
                ? Directory.GetFiles(folder, Path.GetFileName(filter.Source)).OrderBy(f => f).ToList()
                : new List<string>();
            if (StopExecution && files.Count == 0)
                throw new FileNotFoundException("No file matches " + filter.Source, filter.Source);
            return files;
        }
    }
}
