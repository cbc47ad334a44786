using System.Collections.Generic;
using System.Linq;
using System.Text;
using ApplicationInterfaceLib.Core.DataSets;

namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// Makes a command grammar complete: a rule reference &lt;Name&gt; to one of the user's lists
    /// (data sets) gets a rule listing that list's values.
    /// </summary>
    public static class GrammarBuilder
    {
        public static StringBuilder AddParametersToGrammar(string grammar, List<DataSet> dataSets)
        {
            var result = new StringBuilder(grammar);
            foreach (var dataSet in dataSets ?? new List<DataSet>())
            {
                var values = dataSet.Values.Select(v => v.Value).Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
                if (string.IsNullOrEmpty(dataSet.Name) || !values.Any() || !grammar.Contains("<" + dataSet.Name + ">"))
                {
                    continue;
                }

                result.Append("\n<").Append(dataSet.Name).Append("> = (")
                      .Append(string.Join(" | ", values)).Append(");");
            }
            return result;
        }
    }
}
