/*
 * Holds one zone's fields, as element name to text, and compares two zones field by field with
 * numeric tolerances. Compare returns a ZoneResult whose values are empty where the sides match
 * and left/right where they differ, and along the way it updates three static members shared by
 * every instance in the process. Program.GenerateSummary reads these through the static getters
 * after all comparisons, and nothing clears them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace PricingCompare
{
    class ZoneResult
    {
        /// <summary>
        /// Number of differing comparisons per field name; a field gets an entry of 0 the first
        /// time it is seen on the left, even if it never differs.
        /// </summary>
        private static Dictionary<string, int> fieldDiff = new Dictionary<string, int>();
        /// <summary>
        /// riskgroup values of zones with at least one difference; it can hold null when such a
        /// zone has no riskgroup.
        /// </summary>
        private static HashSet<string> diffRiskGroups = new HashSet<string>();
        /// <summary>
        /// Set once any field differs and never reset.
        /// </summary>
        private static bool anyFieldDiffs = false;
        Dictionary<string, string> results;


        public ZoneResult()
        {
            results = new Dictionary<string, string>();
        }

        public ZoneResult(XmlReader reader)
        {
            results = new Dictionary<string, string>();
            // Advances to the zone's start tag; the loop below stops on the zone's own end tag,
            // which is where ContractResult expects the reader.
            while (reader.Name != "zonepricingresult" && reader.Name != "zoneimpactresult")
            {
                reader.Read();
            }
            // Each child element becomes one entry; a repeated child name makes Add throw.
            while (reader.Read() && reader.Name != "zonepricingresult" && reader.Name != "zoneimpactresult")
            {
                    results.Add(reader.Name, reader.ReadString());
            }
        }

        /// <summary>
        /// Walks this side's fields first, then adds each field found only in zr2 as /value; a
        /// field missing from zr2 gives value/. Every difference raises that field's count and
        /// records the zone's riskgroup.
        /// </summary>
        public ZoneResult Compare(ZoneResult zr2)
        {
            ZoneResult result = new ZoneResult();
            foreach (KeyValuePair<string, string> pair in results)
            {
                //add to the field diffs
                if (!fieldDiff.ContainsKey(pair.Key))
                {
                    fieldDiff.Add(pair.Key, 0);
                }
                if (!zr2.ContainsResult(pair.Key))
                {
                    result.AddResult(pair.Key, pair.Value + "/");
                    fieldDiff[pair.Key]++;
                    diffRiskGroups.Add(GetResult("riskgroup"));
                    anyFieldDiffs = true;
                }
                else
                {
                    string right = zr2.GetResult(pair.Key);

                    try
                    {
                        // Equal when the text matches, the relative gap is at most 0.01%, both
                        // values are under 0.1 in size, two integers over 100 differ by 1, or
                        // two values with two decimal places differ by 0.01. For "1000.05" and
                        // "1000.06" the relative gap is about 0.00001, so they match. A
                        // non-numeric value, or a decimal that reaches the integer rule, throws and
                        // falls to the catch below.
                        if (
                            pair.Value == right
                            || Math.Abs((Convert.ToDouble(pair.Value) - Convert.ToDouble(right)) / Convert.ToDouble(right)) <= .0001
                            || Math.Abs(Convert.ToDouble(pair.Value)) < 0.1 && Math.Abs(Convert.ToDouble(right)) < 0.1
                            || (Convert.ToInt32(pair.Value) > 100 && Convert.ToInt32(right) > 100 && Math.Abs(Convert.ToInt32(pair.Value) - Convert.ToInt32(right)) == 1)
                            || ( ((BitConverter.GetBytes(decimal.GetBits(Convert.ToDecimal(pair.Value))[3]))[2] == 2) && ((BitConverter.GetBytes(decimal.GetBits(Convert.ToDecimal(right))[3]))[2] == 2) && Math.Abs(Convert.ToDecimal(pair.Value) - Convert.ToDecimal(right)) == 0.01m)
                            )
                        {
                            // A matching riskgroup keeps its value so the zone stays identifiable
                            // in the diff table; every other match becomes empty.
                            if (pair.Key == "riskgroup")
                            {
                                result.AddResult(pair.Key, pair.Value);
                            }
                            else
                            {
                                result.AddResult(pair.Key, "");
                            }
                        }
                        else
                        {
                            result.AddResult(pair.Key, pair.Value + "/" + right);
                            fieldDiff[pair.Key]++;
                            // Without a riskgroup field on this side the risk group added is null.
                            diffRiskGroups.Add(GetResult("riskgroup"));
                            anyFieldDiffs = true;
                        }
                    }
                    catch(Exception)
                    {
                        // For 12.34 against 12.35, the ratio 0.01/12.35 (about 0.0008) is too
                        // large, both values are above 0.1, and Convert.ToInt32 throws on 12.34,
                        // so only this second pass reaches the two-decimal rule and reports a
                        // match.
                        try
                        {
                            // An empty value against a zero counts as equal on either side; any other
                            // value that does not convert ends in the inner catch as a difference.
                            if(
                                pair.Value == "" && Convert.ToDouble(right) == 0 || right == "" && Convert.ToDouble(pair.Value) == 0
                                || ( ((BitConverter.GetBytes(decimal.GetBits(Convert.ToDecimal(pair.Value))[3]))[2] == 2) && ((BitConverter.GetBytes(decimal.GetBits(Convert.ToDecimal(right))[3]))[2] == 2) && Math.Abs(Convert.ToDecimal(pair.Value) - Convert.ToDecimal(right)) == 0.01m)
                                ){
                                // A match found on this path is stored as empty, even for
                                // riskgroup.
                                result.AddResult(pair.Key, "");
                            }
                            else
                            {
                                result.AddResult(pair.Key, pair.Value + "/" + right);
                                fieldDiff[pair.Key]++;
                                diffRiskGroups.Add(GetResult("riskgroup"));
                                anyFieldDiffs = true;
                            }
                        }
                        catch
                        {
                            // Values that are neither empty against zero nor numeric on both
                            // sides, such as differing text, are recorded here as a difference.
                            result.AddResult(pair.Key, pair.Value + "/" + right);
                            fieldDiff[pair.Key]++;
                            diffRiskGroups.Add(GetResult("riskgroup"));
                            anyFieldDiffs = true;
                        }
                    }
                }
            }
            foreach (KeyValuePair<string, string> pair in zr2.GetResults())
            {
                if (!results.ContainsKey(pair.Key))
                {
                    result.AddResult(pair.Key, "/" + pair.Value);
                    if (!fieldDiff.ContainsKey(pair.Key))
                    {
                        fieldDiff.Add(pair.Key, 0);
                    }
                    fieldDiff[pair.Key]++;
                    // A field present only on the right records the right zone's riskgroup.
                    diffRiskGroups.Add(zr2.GetResult("riskgroup"));
                    anyFieldDiffs = true;
                }
            }
            return result;
        }

        public static Dictionary<string, int> GetFieldDiff()
        {
            return fieldDiff;
        }

        public static bool AnyFieldDiffs()
        {
            return anyFieldDiffs;
        }

        public static HashSet<string> GetDiffRiskGroup()
        {
            return diffRiskGroups;
        }

        public Dictionary<string, string> GetResults()
        {
            return results;
        }

        /// <summary>
        /// Returns null for an absent key; the difference branches pass that null into
        /// diffRiskGroups.
        /// </summary>
        public string GetResult(string key)
        {
            string result = null;
            if (ContainsResult(key))
            {
                result = results[key];
            }
            return result;
        }

        public void AddResult(string key, string value)
        {
            if (results.ContainsKey(key))
            {
                results[key] = value;
            }
            else
            {
                results.Add(key, value);
            }
        }

        public bool ContainsResult(string key)
        {
            return results.ContainsKey(key);
        }
    }
}
