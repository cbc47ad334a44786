using System.Collections.Generic;

namespace ApplicationInterfaceLib.Core.DataSets
{
    /// <summary>
    /// A named list of values a macro can pick from; FailingJson holds the source when it could not
    /// be read.
    /// </summary>
    public class DataSet
    {
        public string Name { get; set; }
        public List<DataSetValue> Values { get; set; } = new List<DataSetValue>();
        public Dictionary<string, object> FailingJson { get; set; }
    }

    public class DataSetValue
    {
        public string Value { get; set; }
        public string ExtraData { get; set; }
        public Dictionary<string, object> FailingJson { get; set; }
    }
}
