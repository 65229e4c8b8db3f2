// Stand-in for the host SDK's dataset type (namespace AutoMate.Plugins.Types).
using System.Collections.Generic;
using System.Linq;

namespace AutoMate.Plugins.Types
{
    /// <summary>A table of named columns and rows of values, stored by a step under a name.</summary>
    public class DataSet
    {
        public IList<string> Columns { get; }
        public List<DataSetRow> Rows { get; } = new List<DataSetRow>();

        public DataSet(params string[] columns)
        {
            Columns = columns;
        }

        public DataSet(IEnumerable<string> columns) : this(columns.ToArray())
        {
        }

        public DataSetRow CreateRow(params object[] values)
        {
            return new DataSetRow(values);
        }

        public void AddRow(params object[] values)
        {
            Rows.Add(CreateRow(values));
        }
    }

    public class DataSetRow
    {
        public object[] Values { get; }

        public DataSetRow(object[] values)
        {
            Values = values;
        }
    }
}
