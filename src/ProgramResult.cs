/*
 * Loads a whole output XML file into top-level fields and contracts, compares two such loads
 * contract by contract, and flattens either a loaded or a compared result into a table for
 * Program.SaveToFile. The file constructor owns the XmlReader and passes it to ContractResult for
 * each contract, which passes it on to ZoneResult, so each reader call continues from where the
 * previous one stopped. Compare builds a ProgramResult of diff contracts.
 */
using System.Collections.Generic;
using System.Xml;

namespace PricingCompare
{
    class ProgramResult
    {
        /// <summary>
        /// Top-level fields read before the first contract; Compare and ToArray do not use them.
        /// </summary>
        Dictionary<string, string> results;
        /// <summary>
        /// Contracts keyed by contract_id, or by id when contract_id is absent.
        /// </summary>
        Dictionary<string, ContractResult> contractList;
         
        public ProgramResult()
        {
            results = new Dictionary<string, string>();
            contractList = new Dictionary<string, ContractResult>();
        }

        public ProgramResult(string filePath)
        {
            results = new Dictionary<string, string>();
            contractList = new Dictionary<string, ContractResult>();
            XmlReaderSettings settings = new XmlReaderSettings();
            // Whitespace-only text between elements is not returned, so the loops keyed on
            // reader.Name step from tag to tag.
            settings.IgnoreWhitespace = true;
            XmlReader reader = XmlReader.Create(filePath, settings);
            try
            {
                while (reader.Name != "result")
                {
                    reader.Read();
                }
                // Fields directly under result up to the first contractresult; a repeated name
                // makes Add throw.
                while (reader.Read() && reader.Name != "contractresult")
                {
                    results.Add(reader.Name, reader.ReadString());
                }
                while (reader.Name == "contractresult" && reader.NodeType != XmlNodeType.EndElement)
                {
                    ContractResult cr = new ContractResult(reader);
                    // A repeated key, or a contract with neither contract_id nor id (which gives a
                    // null key), makes Add throw and stops the load.
                    if (cr.ContainsResult("contract_id"))
                    {
                        contractList.Add(cr.GetResult("contract_id"), cr);
                    }
                    else
                    {
                        contractList.Add(cr.GetResult("id"), cr);
                    }
                    reader.Read();
                }
            }
            finally
            {
                // Closes the file even when parsing throws.
                reader.Close();
            }
        }

        /// <summary>
        /// Builds one row per field name found in any zone, each holding the name followed by one
        /// cell per zone of every contract. The contract_id row repeats the contract's contract_id,
        /// or its id, for each of its zones, and a missing field gives an empty cell. Rows whose
        /// cells are all null or empty are dropped, so in a diff only the differing fields remain,
        /// along with contract_id and riskgroup, which stay non-empty. A contract with no zones
        /// adds no cells.
        /// </summary>
        public List<List<string>> ToArray()
        {
            List<List<string>> returnResults = new List<List<string>>();

            HashSet<string> headers = new HashSet<string>();
            headers.Add("contract_id");
            foreach(KeyValuePair<string, ContractResult> pair_contracts in contractList)
            {
                foreach(KeyValuePair<string, ZoneResult> pair_zones in pair_contracts.Value.GetZones())
                {
                    headers.UnionWith(pair_zones.Value.GetResults().Keys);
                }
            }
            foreach(string header in headers)
            {
                List<string> line = new List<string>();
                line.Add(header);
                foreach(KeyValuePair<string, ContractResult> pair_contracts in contractList)
                {
                    foreach (KeyValuePair<string, ZoneResult> pair_zones in pair_contracts.Value.GetZones())
                    {
                        if (header == "contract_id")
                        {
                            if (pair_contracts.Value.ContainsResult(header))
                            {
                                line.Add(pair_contracts.Value.GetResult(header));
                            }
                            else
                            {
                                line.Add(pair_contracts.Value.GetResult("id"));
                            }
                        }
                        else if (pair_zones.Value.ContainsResult(header))
                        {
                            line.Add(pair_zones.Value.GetResult(header));
                        }
                        else
                        {
                            line.Add("");
                        }
                    }
                }
                // Starts at 1 to skip the header cell; a single non-empty cell is enough to keep
                // the row.
                for (int i = 1; i < line.Count; i++)
                {
                    if (!string.IsNullOrEmpty(line[i]))
                    {
                        returnResults.Add(line);
                        break;
                    }
                }
            }

            return returnResults;
        }

        /// <summary>
        /// Same pairing as ContractResult.Compare: a contract on one side only is compared with an
        /// empty ContractResult, so all of its fields show as one-sided.
        /// </summary>
        public ProgramResult Compare(ProgramResult pr2)
        {
            ProgramResult result = new ProgramResult();

            foreach (KeyValuePair<string, ContractResult> contract in contractList)
            {
                if (!pr2.ContainsContractResult(contract.Key))
                {
                    result.AddContractResult(contract.Key, contract.Value.Compare(new ContractResult()));
                }
                else
                {
                    result.AddContractResult(contract.Key, contract.Value.Compare(pr2.GetContractResult(contract.Key)));
                }
            }

            foreach (KeyValuePair<string, ContractResult> contract in pr2.contractList)
            {
                if (!contractList.ContainsKey(contract.Key))
                {
                    ContractResult nullSide = new ContractResult();
                    result.AddContractResult(contract.Key, nullSide.Compare(contract.Value));
                }
            }
            return result;
        }

        public Dictionary<string, ContractResult> GetContracts()
        {
            return contractList;
        }

        /// <summary>
        /// Returns null for an unknown key.
        /// </summary>
        public ContractResult GetContractResult(string key)
        {
            ContractResult result = null;
            if (contractList.ContainsKey(key))
            {
                result = contractList[key];
            }
            return result;
        }

        public void AddContractResult(string key, ContractResult value)
        {
            if (contractList.ContainsKey(key))
            {
                contractList[key] = value;
            }
            else
            {
                contractList.Add(key, value);
            }
        }

        public bool ContainsContractResult(string key)
        {
            return contractList.ContainsKey(key);
        }

        public Dictionary<string, string> getResults()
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
