/*
 * Builds, for each interval, a map with one table name per ident. Each name joins the base name,
 * the interval's suffix, and "DT" followed by the ident.
 */
using System.Collections.Generic;
using CalleLia.Enums;

namespace CalleLia.TableNames.Aggregations
{
    public class AggregationTableNamesBuilder : TableNamesBuilder<Dictionary<int, string>, AggregationTableNames>
    {
        private int[] intEvalIdentList;

        public AggregationTableNamesBuilder(string baseName, AggregationIntervalEnum[] intervals, int[] intEvalIdentList) : base(baseName, intervals)
        {
            this.intEvalIdentList = intEvalIdentList;
        }

        /// <summary>
        /// Example: base "B", suffix "S" and idents { 3, 7 } give { 3: "BSDT3", 7: "BSDT7" }; a
        /// repeated ident makes Add throw.
        /// </summary>
        protected override Dictionary<int, string> CreateItem(string intervalSuffix)
        {
            Dictionary<int, string> dictionary = new Dictionary<int, string>();
            for (int i = 0; i < intEvalIdentList.Length; i++)
            {
                int ident = intEvalIdentList[i];
                dictionary.Add(ident, $"{baseName}{intervalSuffix}DT{ident}");
            }
            return dictionary;
        }
    }
}
