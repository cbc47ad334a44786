/*
 * Turns a JSON array of objects into data sets, each holding a name and a list of value entries.
 * DeSerialize parses the array into dictionaries, and DeserializeDataSet reads Name and Values
 * from each one. DeserializeItems then converts every value entry. A malformed set or entry is
 * returned with its raw dictionary in FailingJson, and the rest of the array is still processed.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ApplicationControl.Core.DataSets
{
  public class DataSetDeSerialization
  {
    public const string ExtraValue = "ExtraValue";
    public const string Value = "Value";
    public const string Name = "Name";
    public const string Values = "Values";

    public static List<ApplicationInterfaceLib.Core.DataSets.DataSet> DeSerialize(string json)
    {
      var dataSets = new List<ApplicationInterfaceLib.Core.DataSets.DataSet>();

      var jArray = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(json);

      foreach (var item in jArray)
      {
        dataSets.Add(DeserializeDataSet(item));
      }

      return dataSets;
    }

    public static ApplicationInterfaceLib.Core.DataSets.DataSet DeserializeDataSet(Dictionary<string, object> data)
    {
      var ds = new ApplicationInterfaceLib.Core.DataSets.DataSet();

      try
      {
        ds.Name = data[Name] as string;
        // A missing key throws KeyNotFoundException, and a Values that is not enumerable becomes
        // null and throws when iterated. Both are caught below, so the set keeps any Name read so
        // far, gets FailingJson, and has no values.
        ds.Values.AddRange(DeserializeItems(data[Values] as IEnumerable));
      }
      catch
      {
        // well there was a problem with this dataset so we sent back a failure.
        ds.FailingJson = data;
      }

      return ds;
    }

    public static List<ApplicationInterfaceLib.Core.DataSets.DataSetValue> DeserializeItems(IEnumerable items)
    {
      var dts = new List<ApplicationInterfaceLib.Core.DataSets.DataSetValue>();

      foreach (var item in items)
      {
        var dataValue = new ApplicationInterfaceLib.Core.DataSets.DataSetValue();

        // Each entry is converted to a JObject and then to a dictionary, so its fields can be read
        // by name.
        var jobject = JObject.FromObject(item);

        var dictionary = jobject.ToDictionary();

        try
        {
          dataValue.Value = dictionary[Value] as string;
          // An entry missing Value or ExtraValue throws on lookup but is still added, with
          // FailingJson set; non-string values become null without an error.
          dataValue.ExtraData = dictionary[ExtraValue] as string;
        }
        catch
        {
          dataValue.FailingJson = dictionary;
        }

        dts.Add(dataValue);
      }

      return dts;
    }
  }
}
