/*
 * Holds one contract's fields and zone results, both read from an XML stream, and builds a diff
 * contract from two of them. The XmlReader constructor reads the contract's child elements, then
 * passes the same reader to ZoneResult for each zone element, so the reader's position is shared
 * state and the order of reads matters. Compare pairs zones by key, compares unmatched zones
 * against an empty ZoneResult, and merges contract_id from both sides.
 */
using System.Collections.Generic;
using System.Xml;

namespace PricingCompare
{
    class ContractResult
    {
        /// <summary>
        /// Zone results keyed by riskgroup, or by riskgroup_modelFileId when a riskgroup repeats
        /// within the contract.
        /// </summary>
        Dictionary<string, ZoneResult> zoneList;
        /// <summary>
        /// Contract-level fields, as element name to text; in a diff contract only contract_id is
        /// set.
        /// </summary>
        Dictionary<string, string> results;

        public ContractResult()
        {
            zoneList = new Dictionary<string, ZoneResult>();
            results = new Dictionary<string, string>();
        }

        public ContractResult(XmlReader reader)
        {
            results = new Dictionary<string, string>();
            zoneList = new Dictionary<string, ZoneResult>();
            while (reader.Name != "contractresult")
            {
                reader.Read();
            }
            // Each child element before the first zone element becomes one entry; a repeated child
            // name makes Dictionary.Add throw.
            while (reader.Read() && reader.Name != "zonepricingresult" && reader.Name != "zoneimpactresult")
            {
                if (reader.Name != "zoneimpactresult")
                {
                    results.Add(reader.Name, reader.ReadString());
                }
                else { break; }
            }
            // After each zone, Read steps past that zone's end tag onto the next zone's start tag
            // or onto the closing contractresult tag, which ends the loop with the reader where
            // ProgramResult expects it.
            while ((reader.Name == "zonepricingresult" || reader.Name == "zoneimpactresult") && reader.NodeType != XmlNodeType.EndElement)
            {
                ZoneResult zr = new ZoneResult(reader);
                // A second zone with the same riskgroup makes Add throw, and the catch stores it
                // under riskgroup plus modelFileId instead, so RG1 with modelFileId 17 becomes
                // RG1_17.
                try
                {
                    zoneList.Add(zr.GetResults()["riskgroup"], zr);
                }
                catch
                {
                    zoneList.Add(zr.GetResults()["riskgroup"] + "_" + zr.GetResults()["modelFileId"], zr);
                }
                reader.Read();
            }
        }

        /// <summary>
        /// Zones present on both sides are compared; a zone on one side only is compared with an
        /// empty ZoneResult, so each of its fields shows as value/ or /value. Each
        /// ZoneResult.Compare call also adds to ZoneResult's static counters.
        /// </summary>
        public ContractResult Compare(ContractResult cr2)
        {
            ContractResult result = new ContractResult();
            foreach (KeyValuePair<string, ZoneResult> pair in zoneList)
            {
                if (cr2.ContainsZoneResult(pair.Key))
                {
                    result.AddZoneResult(pair.Key, pair.Value.Compare(cr2.GetZoneResult(pair.Key)));
                }
                else
                {
                    result.AddZoneResult(pair.Key, pair.Value.Compare(new ZoneResult()));
                }
            }

            foreach (KeyValuePair<string, ZoneResult> pair in cr2.GetZones())
            {
                if (!ContainsZoneResult(pair.Key))
                {
                    ZoneResult nullSide = new ZoneResult();
                    result.AddZoneResult(pair.Key, nullSide.Compare(pair.Value));
                }
            }

            // contract_id takes precedence over id. Equal values stay single, differing values
            // join as left/right (C1 and C2 give C1/C2), and a one-sided value keeps the slash, as
            // in C1/. The id pair is read only when neither side has contract_id, and when neither
            // side has either field the result gets no contract_id.
            string left = GetResult("contract_id");
            string right = cr2.GetResult("contract_id");
            if (left != null && right != null)
            {
                if (left == right)
                {
                    result.AddResult("contract_id", left);
                }
                else
                {
                    result.AddResult("contract_id", left + '/' + right);
                }
            }
            else if (left != null)
            {
                result.AddResult("contract_id", GetResult("contract_id") + "/");
            }
            else if (right != null)
            {
                result.AddResult("contract_id", "/" + cr2.GetResult("contract_id"));
            }
            else
            {
                left = GetResult("id");
                right = cr2.GetResult("id");
                if (left != null && right != null)
                {
                    if (left == right)
                    {
                        result.AddResult("contract_id", left);
                    }
                    else
                    {
                        result.AddResult("contract_id", left + "/" + right);
                    }
                }
                else if (left != null)
                {
                    result.AddResult("contract_id", left + "/");
                }
                else if (right != null)
                {
                    result.AddResult("contract_id", "/" + right);
                }
            }
            return result;
        }

        public Dictionary<string, ZoneResult> GetZones()
        {
            return zoneList;
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown key.
        /// </summary>
        public ZoneResult GetZoneResult(string key)
        {
            ZoneResult result = null;
            if (zoneList.ContainsKey(key))
            {
                result = zoneList[key];
            }
            return result;
        }

        /// <summary>
        /// Overwrites an existing key instead of throwing, unlike the Add calls in the reader
        /// constructor.
        /// </summary>
        public void AddZoneResult(string key, ZoneResult value)
        {
            if (zoneList.ContainsKey(key))
            {
                zoneList[key] = value;
            }
            else
            {
                zoneList.Add(key, value);
            }
        }

        public bool ContainsZoneResult(string key)
        {
            return zoneList.ContainsKey(key);
        }

        public Dictionary<string, string> GetResults()
        {
            return results;
        }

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
