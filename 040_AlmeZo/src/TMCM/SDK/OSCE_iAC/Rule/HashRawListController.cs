/*
 * Stores, reads and checks hash lists kept in a compact text form where each entry is
 * "hash,path,," with no line breaks. Each storage call creates a HashRawListDao and returns its
 * error code. CSVProcessNVerify turns uploaded CSV text into the compact form with duplicate and
 * total counts. Download reads a stored list and puts a line break after each entry, and
 * GetRawInList parses that output into hash and path pairs through ParseCSV, which accepts both
 * forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using System.Text;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.Dao;
using AlmeZo.TMCM.SDK.OSCE_iAC.Constants;



namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule
{
    public class HashRawListController
    {
        private static readonly ILog _Log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);

        public static IacErrorCode GetRawInfo(string hashRawGuid, out string createdTime, out string totalCount)
        {
            HashRawListDao dao = new HashRawListDao();
            // The DAO's last-modified time is read but not passed back.
            string lastModifiedTime = null;
            return dao.GetRawInfo(hashRawGuid, out createdTime, out totalCount, out lastModifiedTime);
        }

        public static IacErrorCode CreateNewForImport(string body, int recordCount, int duplicateCount, string rawGuid, out int resultCreatedTime)
        {
            // Only the integer created time is returned; the DAO's string form is dropped.
            string createdTime = null;
            HashRawListDao dao = new HashRawListDao();
            return dao.InsertNewRawForImport(body, recordCount, duplicateCount, rawGuid, out resultCreatedTime, out createdTime);
        }

        public static IacErrorCode CreateNew(string body, int recordCount, int duplicateCount, out string rawGuid, out int resultCreatedTime)
        {
            HashRawListDao dao = new HashRawListDao();
            return dao.InsertNewRaw(body, recordCount, duplicateCount, out rawGuid, out resultCreatedTime);
        }

        public static IacErrorCode Duplicate(string ruleGuid, out string rawGuid, out int resultCreatedTime)
        {
            HashRawListDao dao = new HashRawListDao();
            return dao.DuplicateRaw(ruleGuid, out rawGuid, out resultCreatedTime);
        }

        public static IacErrorCode GetRawInList(string hashRawGuid, bool isImport, out List<Tuple<string, string>> outputList)
        {
            outputList = new List<Tuple<string, string>>();
            string csv = null;
            IacErrorCode ret = Download(hashRawGuid, isImport, out csv);
            // Runs whatever Download returned, so a failed read gives an empty list, since
            // ParseCSV returns one for null, alongside the failing code.
            outputList = ParseCSV(csv);
            return ret;
        }

        public static IacErrorCode Download(string hashRawGuid, out string outputData)
        {
            return Download(hashRawGuid, false, out outputData);
        }

        public static IacErrorCode Download(string hashRawGuid, bool isImport, out string outputData)
        {
            outputData = null;
            HashRawListDao dao = new HashRawListDao();
            IacErrorCode ret = dao.GetRaw(hashRawGuid, isImport, out outputData);
            // Example: "h1,p1,,h2,p2,," becomes "h1,p1,," newline "h2,p2,," newline; a null result
            // stays null.
            outputData = outputData?.Replace(",,", $",,{Environment.NewLine}");
            return ret;
        }

        /// <summary>
        /// Splits the trimmed text on line breaks. Several lines mean line-based CSV: the quoted
        /// header line and any lines above it are dropped, and ",," is removed from each line. A
        /// single line is taken as the compact form and split on ",,". Only items with exactly two
        /// comma fields become pairs, so blank items, extra columns and paths holding commas are
        /// skipped, and quotes stay.
        /// </summary>
        private static List<Tuple<string, string>> ParseCSV(string inputCSV)
        {
            var outputList = new List<Tuple<string, string>>();
            if (inputCSV != null)
            {
                string[] csvItems = inputCSV.Trim().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Empty or whitespace input gives one empty item, takes the compact branch and
                // yields no pairs.
                if (csvItems.Length != 1)
                {
                    // The header must start its line with its double quotes; an unquoted header is
                    // not found here, passes the two-field test and becomes a pair.
                    int nFindIndex = Array.FindIndex(csvItems, str => { return str.StartsWith("\"File Hash,File Path\""); });
                    if (-1 != nFindIndex)
                    {
                        List<String> lstCsvItems = new List<String>(csvItems);
                        lstCsvItems.RemoveRange(0, nFindIndex + 1);
                        csvItems = lstCsvItems.ToArray();
                        _Log.Debug(string.Format("iAC => : {0}: keyword {1} found, remove unnecessary line(s) between {2} to {3}.", MethodBase.GetCurrentMethod().Name, "\"File Hash,File Path\"", 0, nFindIndex + 1));
                    }
                    else
                    {
                        _Log.Debug(string.Format("iAC => : {0}: The import CSV file has no keyword {1}", MethodBase.GetCurrentMethod().Name, "\"File Hash,File Path\""));
                    }
                    csvItems = csvItems.Select(x => x.Replace(",,", "")).ToArray();
                }
                else
                {
                    // Example: "h1,p1,,h2,p2,," splits into "h1,p1", "h2,p2" and an empty item,
                    // which the two-field test drops.
                    csvItems = inputCSV.Trim().Split(new string[] { ",," }, StringSplitOptions.None);
                }

                foreach (var csvItem in csvItems)
                {
                    //use \r or \n
                    string[] detail = csvItem.Trim(Environment.NewLine.ToCharArray()).Split(',');
                    if (detail.Length == 2)
                    {
                        outputList.Add(Tuple.Create(detail[0], detail[1]));
                    }
                }
            }
            return outputList;
        }

        public static IacErrorCode CSVProcessNVerify(string inputCSV, out int duplicateCount, out int totalCount, out string outputCSV)
        {
            try
            {
                var inputList = ParseCSV(inputCSV);
                if (inputList == null)
                {
                    throw new Exception();
                }

                // These match hex strings of length 40 or 64, the hex lengths of SHA-1 and SHA-256
                // digests.
                var rgx1 = new Regex("^[0-9a-fA-F]{40}$");
                var rgx256 = new Regex("^[0-9a-fA-F]{64}$");
                // Rejects the list unless every hash has 40 digits or every hash has 64, so mixed
                // lengths fail. An empty list passes here and is rejected below by the
                // empty-output check.
                if (!inputList.All(csvItem => rgx1.IsMatch(csvItem.Item1))
                    && !inputList.All(csvItem => rgx256.IsMatch(csvItem.Item1)))
                {
                    throw new Exception();
                }
                // Counts hashes that occur more than once, not extra rows: A, A, A, B gives 1, and
                // totalCount gives 2. Grouping is case-sensitive, so upper- and lowercase forms of
                // one hash count apart.
                duplicateCount = inputList.GroupBy(x => x.Item1).Count(x => x.Count() > 1);
                // GroupBy keeps groups in order of first appearance, and First keeps the first
                // path seen for each hash.
                var dedupList = (from x in inputList group x by x.Item1 into g select g.First()).ToList();
                totalCount = dedupList.Count;
                var outputContent = new StringBuilder(string.Empty);
                foreach (var item in dedupList)
                {
                    // Writes the compact form with no line breaks, for example "h1,p1,,h2,p2,,".
                    outputContent.Append($"{item.Item1},{item.Item2},,");
                }
                outputCSV = outputContent.ToString();

                if (string.IsNullOrEmpty(outputCSV))
                {
                    throw new Exception();
                }

                return IacErrorCode.SUCCESS;
            }
            catch
            {
                // Every failure, including the explicit throws above, resets the outputs and
                // reports an invalid hash CSV.
                duplicateCount = 0;
                totalCount = 0;
                outputCSV = null;
                return IacErrorCode.CONTENT_INVALID_HASH_CSV_INVALID;
            }
        }
    }
}
