/*
 * Holds the outcome of a settings comparison: AreIdentical starts true and is cleared by the
 * comparator whenever it adds a Diff recording a JSON path with its expected and actual values.
 */
using System.Collections.Generic;

namespace DeployLib
{
    public class CompareResult
    {
        public bool AreIdentical { get; set; } = true;
        public List<Diff> Diffs = new List<Diff>();

        public class Diff
        {
            public Diff(string jsonPath, object expected, object actual)
            {
                JsonPath = jsonPath;
                Expected = expected;
                Actual = actual;
            }
            public string JsonPath { get; set; }
            public object Expected { get; set; }
            public object Actual { get; set; }
        }
    }
}
