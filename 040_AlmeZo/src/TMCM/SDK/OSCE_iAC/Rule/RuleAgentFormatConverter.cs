/*
 * Converts a rule body into the agent-side rule model, or into that model serialized as a JObject.
 * The public overloads choose Create or Update from the mode, then hand off to
 * GenerateClientRuleContent. That method maps rule type, trust level and rule method to agent
 * keywords and builds ruleContent for the rule method. Path selectors become regular-expression
 * text through the wildcard or regex path helpers, certificate selectors become distinguished-name
 * patterns through GetCertificateAgentFormat, and hash rules may read their values from a stored
 * raw list. Any exception during conversion becomes a failure status with a null result, so
 * callers must check the out status code instead of catching exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json.Linq;

using AlmeZo.TMCM.SDK.OSCE_iAC.Error;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DataModels;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.Dao;
using AlmeZo.TMCM.SDK.OSCE_iAC.Validators;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule
{
    /// <summary>
    /// Holds only static methods and no fields, so each conversion depends only on its arguments
    /// and the hash list lookup.
    /// </summary>
    public class RuleAgentFormatConverter
    {
        #region Rule Create or Update

        /// <summary>
        /// Get agent format.
        /// </summary>
        /// <param name="mode"> Conversion mode </param>
        /// <param name="body"> The rule body </param>
        /// <param name="statusCode"> Status code </param>
        /// <returns>The content in agent format.</returns>
        public static AgentFormatModel GetAgentFormat(RuleAgentFormatConvertMode mode, RuleBodyModel body, out IacErrorCode statusCode)
        {
            // This overload handles only Create and passes isImport as true through to
            // HashRawListController.GetRawInList; every other mode yields a null model with
            // GENERAL_UNSUPPORT_ACTION.
            switch (mode)
            {
                case RuleAgentFormatConvertMode.Create:
                    return GenerateClientRuleContent(body, null, true, out statusCode);
                default:
                    {
                        statusCode = IacErrorCode.GENERAL_UNSUPPORT_ACTION;
                        return null;
                    }
            }
        }

        /// <summary>
        /// Get agent format in json object.
        /// </summary>
        /// <param name="mode"> Conversion mode </param>
        /// <param name="body"> The rule body </param>
        /// <param name="statusCode"> Status code </param>
        /// <returns>The content in agent format.</returns>
        public static JObject GetAgentFormatInJsonObject(RuleAgentFormatConvertMode mode, RuleBodyModel body, out IacErrorCode statusCode)
        {
            // Follows the same mode rules as the model overload above but returns the model
            // serialized with JObject.FromObject.
            switch (mode)
            {
                case RuleAgentFormatConvertMode.Create:
                    return GenerateClientRuleContentInJsonObject(body, null, true, out statusCode);
                default:
                    {
                        statusCode = IacErrorCode.GENERAL_UNSUPPORT_ACTION;
                        return null;
                    }
            }
        }

        /// <summary>
        /// Get agent format.
        /// </summary>
        /// <param name="mode"> Conversion mode </param>
        /// <param name="body"> The rule body </param>
        /// <param name="ruleGuid"> The rule guid </param>
        /// <param name="statusCode"> Status code </param>
        /// <returns>The content in agent format.</returns>
        public static AgentFormatModel GetAgentFormat(RuleAgentFormatConvertMode mode, RuleBodyModel body, string ruleGuid, out IacErrorCode statusCode)
        {
            // Unlike the overload without a guid, this one passes isImport as false and also
            // supports Update.
            switch (mode)
            {
                case RuleAgentFormatConvertMode.Create:
                    // Create ignores the supplied ruleGuid, so the output carries the fixed token
                    // written by the generator instead of that guid.
                    return GenerateClientRuleContent(body, null, false, out statusCode);
                case RuleAgentFormatConvertMode.Update:
                    // Update keeps the caller's guid, which the generator uppercases.
                    return GenerateClientRuleContent(body, ruleGuid, false, out statusCode);
                default:
                    {
                        statusCode = IacErrorCode.GENERAL_UNSUPPORT_ACTION;
                        return null;
                    }
            }
        }

        /// <summary>
        /// Get agent format in json object.
        /// </summary>
        /// <param name="mode"> Conversion mode </param>
        /// <param name="body"> The rule body </param>
        /// <param name="ruleGuid"> The rule guid </param>
        /// <param name="statusCode"> Status code </param>
        /// <returns>The content in agent format.</returns>
        public static JObject GetAgentFormatInJsonObject(RuleAgentFormatConvertMode mode, RuleBodyModel body, string ruleGuid, out IacErrorCode statusCode)
        {
            // Uses the same mode rules as the model overload that takes a guid; only the return
            // shape differs.
            switch (mode)
            {
                case RuleAgentFormatConvertMode.Create:
                    return GenerateClientRuleContentInJsonObject(body, null, false, out statusCode);
                case RuleAgentFormatConvertMode.Update:
                    return GenerateClientRuleContentInJsonObject(body, ruleGuid, false, out statusCode);
                default:
                    {
                        statusCode = IacErrorCode.GENERAL_UNSUPPORT_ACTION;
                        return null;
                    }
            }
        }

        /// <summary>
        /// Generate client rule context in JObject.
        /// </summary>
        /// <param name="body"> The rule body </param>
        /// <param name="ruleGuid"> The rule guid </param>
        /// <param name="isImport"> is import operation </param>
        /// <param name="statusCode"> Status code </param>
        /// <returns>The content in agent format.</returns>
        private static JObject GenerateClientRuleContentInJsonObject(RuleBodyModel body, string ruleGuid, bool isImport, out IacErrorCode statusCode)
        {
            // When conversion fails, GenerateClientRuleContent returns null, and this wrapper
            // then returns null as well, leaving the status code in place.
            AgentFormatModel model = GenerateClientRuleContent(body, ruleGuid, isImport, out statusCode);
            return model == null ? null : JObject.FromObject(model);
        }

        /// <summary>
        /// Generate client rule context.
        /// </summary>
        /// <param name="body"> The rule body </param>
        /// <param name="ruleGuid"> The rule guid </param>
        /// <param name="isImport"> is import operation </param>
        /// <param name="statusCode"> Status code </param>
        /// <returns>The content in agent format.</returns>
        private static AgentFormatModel GenerateClientRuleContent(RuleBodyModel body, string ruleGuid, bool isImport, out IacErrorCode statusCode)
        {
            // The try covers the whole conversion: a null body, a missing JSON key, an empty hash
            // list or a null trustedLevel on an allow rule all throw and end in the catch below.
            try
            {
                AgentFormatModel outBody = new AgentFormatModel();

                // Starts as SUCCESS; only the file-based hash branch can replace it before a
                // normal return.
                statusCode = IacErrorCode.SUCCESS;

                // Common [ruleGuid, ruleName, ruleType, extendedTrust, ruleMethod]
                if (ruleGuid == null)
                {
                    // Every Create path reaches this point with null, so created rules carry this
                    // literal token in place of a guid.
                    ruleGuid = "#RULEGUID#";
                }

                // Supplied guids are uppercased, so "a1b2-..." becomes "A1B2-..."; the fixed token
                // is already uppercase and stays the same.
                outBody.ruleGuid = ruleGuid.ToUpper();
                outBody.ruleName = body.ruleName;

                // Rule Type
                string rule_type = null;
                // isReportOnly is consulted only for block rules; a ruleType other than "allow" or
                // "block" leaves ruleType null in the output instead of failing.
                if ("allow".Equals(body.ruleType))
                {
                    rule_type = "allowExecution";
                }
                else if ("block".Equals(body.ruleType) && body.isReportOnly)
                {
                    rule_type = "reportExecutionAsDeny";
                }
                else if ("block".Equals(body.ruleType) && !body.isReportOnly)
                {
                    rule_type = "denyExecution";
                }

                outBody.ruleType = rule_type;

                // Extended Trust
                string extended_trust = "none";
                // Extended trust applies only to allow rules; block rules, and allow rules whose
                // trustedLevel is neither permanent nor temporary, keep "none".
                if ("allow".Equals(body.ruleType))
                {
                    // trustedLevel is dereferenced without a null check, so an allow rule without
                    // it throws and the whole conversion fails.
                    if (body.trustedLevel.Equals("permanent"))
                    {
                        extended_trust = "permanentInheritableSystemModification";
                    }
                    else if (body.trustedLevel.Equals("temporary"))
                    {
                        extended_trust = "temporaryInheritableAllAccess";
                    }
                }

                outBody.extendedTrust = extended_trust;

                // Rule Method
                switch (body.ruleMethod)
                {
                    // "hash" starts as sha1 here and is refined from the first hash's length in
                    // the content step; an unlisted method leaves ruleMethod unset and ruleContent
                    // an empty object.
                    case "hash":
                        outBody.ruleMethod = "sha1";
                        break;
                    case "cert":
                        outBody.ruleMethod = "certificate";
                        break;
                    case "css":
                        outBody.ruleMethod = "tmcss";
                        break;
                    case "gray":
                        outBody.ruleMethod = "gray";
                        break;
                    case "path":
                        outBody.ruleMethod = "path";
                        break;
                    default:
                        break;
                }

                // Content
                JObject outRuleContent = new JObject();
                // Each branch reads body.sourceSelectors, or the stored list for file-based
                // hashes, and stores one array under the key the agent format uses: paths,
                // selectors or hashes.
                switch (body.ruleMethod)
                {
                    case "path":
                        JArray pathAry = new JArray();
                        // Selector order is preserved; a missing matchType, storeType or path key
                        // throws and fails the conversion.
                        foreach (JToken path in body.sourceSelectors)
                        {
                            // Only the exact, case-sensitive "wildcard" takes the wildcard route;
                            // any other value, such as "Wildcard", is treated as a path already
                            // written as a regex.
                            if ("wildcard".Equals(path["matchType"].ToString()))
                            {
                                pathAry.Add(GetFilePathWildcardAgentFormat(path["storeType"].ToString(), path["path"].ToString()));
                            }
                            else
                            {
                                pathAry.Add(GetFilePathRegexAgentFormat(path["storeType"].ToString(), path["path"].ToString()));
                            }
                        }

                        outRuleContent.Add("paths", pathAry);
                        break;
                    case "cert":
                        JArray certAry = new JArray();
                        foreach (JToken cert in body.sourceSelectors)
                        {
                            // Despite its name, this object carries both the issuer pattern and
                            // the subject pattern for one certificate selector.
                            JObject issuerDN = new JObject();

                            // Builds "C=..., S=..., L=..., O=..., OU=..., CN=..." and converts
                            // each value with GetCertificateAgentFormat. A missing issuer object
                            // or field becomes empty and so ".*". For example, issuer {"CN":"X"}
                            // gives C=.*, S=.*, L=.*, O=.*, OU=.*, CN=['"\s]*\QX\E['"\s]*.
                            string strIssuerDN = String.Format("{0}=", "C") +
                                                 String.Format("{0}, ", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["issuer"]?["C"]?.ToString()) ? string.Empty : cert["issuer"]["C"].ToString())) +
                                                 String.Format("{0}=", "S") +
                                                 String.Format("{0}, ", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["issuer"]?["S"]?.ToString()) ? string.Empty : cert["issuer"]["S"].ToString())) +
                                                 String.Format("{0}=", "L") +
                                                 String.Format("{0}, ", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["issuer"]?["L"]?.ToString()) ? string.Empty : cert["issuer"]["L"].ToString())) +
                                                 String.Format("{0}=", "O") +
                                                 String.Format("{0}, ", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["issuer"]?["O"]?.ToString()) ? string.Empty : cert["issuer"]["O"].ToString())) +
                                                 String.Format("{0}=", "OU") +
                                                 String.Format("{0}, ", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["issuer"]?["OU"]?.ToString()) ? string.Empty : cert["issuer"]["OU"].ToString())) +
                                                 String.Format("{0}=", "CN") +
                                                 String.Format("{0}", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["issuer"]?["CN"]?.ToString()) ? string.Empty : cert["issuer"]["CN"].ToString()));

                            issuerDN.Add("issuer", strIssuerDN);

                            // Uses the same field order and separators as the issuer string, read
                            // from the subject object.
                            string strSubjectDN = String.Format("{0}=", "C") +
                                                  String.Format("{0}, ", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["subject"]?["C"]?.ToString()) ? string.Empty : cert["subject"]["C"].ToString())) +
                                                  String.Format("{0}=", "S") +
                                                  String.Format("{0}, ", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["subject"]?["S"]?.ToString()) ? string.Empty : cert["subject"]["S"].ToString())) +
                                                  String.Format("{0}=", "L") +
                                                  String.Format("{0}, ", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["subject"]?["L"]?.ToString()) ? string.Empty : cert["subject"]["L"].ToString())) +
                                                  String.Format("{0}=", "O") +
                                                  String.Format("{0}, ", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["subject"]?["O"]?.ToString()) ? string.Empty : cert["subject"]["O"].ToString())) +
                                                  String.Format("{0}=", "OU") +
                                                  String.Format("{0}, ", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["subject"]?["OU"]?.ToString()) ? string.Empty : cert["subject"]["OU"].ToString())) +
                                                  String.Format("{0}=", "CN") +
                                                  String.Format("{0}", GetCertificateAgentFormat(string.IsNullOrEmpty(cert["subject"]?["CN"]?.ToString()) ? string.Empty : cert["subject"]["CN"].ToString()));

                            issuerDN.Add("subject", strSubjectDN);

                            certAry.Add(issuerDN);
                        }

                        outRuleContent.Add("selectors", certAry);
                        break;
                    case "hash":
                        JArray sha_value_ary = new JArray();

                        // An inputSource of "file" takes hashes from the stored raw list named by
                        // hashRawGuid; any other value reads the "hash" field of each source
                        // selector.
                        if ("file".Equals(body.ruleContent["inputSource"].ToString()))
                        {
                            List<Tuple<string, string>> outList = null;
                            // The lookup's status replaces SUCCESS and is what the caller receives
                            // when conversion completes; a null outList throws in the loop below
                            // and ends as a conversion failure.
                            statusCode = HashRawListController.GetRawInList(body.ruleContent["hashRawGuid"].ToString(), isImport, out outList);

                            foreach (Tuple<string, string> item in outList)
                            {
                                // Only Item1 of each pair is sent to the agent.
                                sha_value_ary.Add(item.Item1);
                            }
                        }
                        else
                        {
                            // Each selector's "hash" token is added as it is, and its text is what
                            // the length check below reads.
                            foreach (JToken sha_value in body.sourceSelectors)
                            {
                                sha_value_ary.Add(sha_value["hash"]);
                            }
                        }

                        // Only the first hash decides between sha1 and sha256 for the whole rule;
                        // an empty list throws on [0] and the conversion fails.
                        outBody.ruleMethod = GetHashDetailedRuleMethod(sha_value_ary[0].ToString());
                        outRuleContent.Add("hashes", sha_value_ary);
                        break;
                    case "css":
                        JArray tmcss_ary = new JArray();
                        foreach (JToken tmcss in body.sourceSelectors)
                        {
                            tmcss_ary.Add(tmcss["selector"]);
                        }

                        outRuleContent.Add("selectors", tmcss_ary);
                        break;
                    case "gray":
                        JArray gray_ary = new JArray();
                        foreach (JToken graySW in body.sourceSelectors)
                        {
                            gray_ary.Add(graySW["selector"]);
                        }

                        outRuleContent.Add("selectors", gray_ary);
                        break;
                    default:
                        break;
                }

                // ruleContent is always set, even to an empty object for an unlisted rule method.
                outBody.ruleContent = outRuleContent;

                return outBody;
            }
            catch
            {
                // The exception itself is discarded; this status is the only signal the caller
                // gets.
                statusCode = IacErrorCode.CONTENT_INVALID_AGENT_FORMAT_CONVERT_FAIL;
                return null;
            }
        }

        /// <summary>
        /// Get detailed rule method of hash rule.
        /// </summary>
        /// <param name="hashSample"> The hash sample </param>
        /// <returns>The detailed rule method</returns>
        private static string GetHashDetailedRuleMethod(string hashSample)
        {
            // Agent use the hash length to determine which ruleMethod we should use.
            switch (hashSample.Length)
            {
                case 40:
                    return "sha1";
                case 64:
                    return "sha256";
                // Any other length, including an empty sample, falls back to sha1.
                default:
                    return "sha1";
            }
        }

        /// <summary>
        /// Get the format of path rule method in regex match type.
        /// </summary>
        /// <param name="storeType"> The store type of path </param>
        /// <param name="path"> The path </param>
        /// <returns>The format of path for agent side.</returns>
        private static string GetFilePathRegexAgentFormat(string storeType, string path)
        {
            string keyWord = string.Empty;
            // Store types not listed here leave keyWord empty, so the path passes through
            // unchanged.
            switch (storeType)
            {
                case "built-inStorage":
                    {
                        keyWord = "$FixedDrives";
                        break;
                    }
                case "localStorage":
                    {
                        keyWord = "$LocalDrives";
                        break;
                    }
                case "removableStorage":
                    {
                        keyWord = "$RemovableDrives";
                        break;
                    }
                case "networkPath":
                    {
                        keyWord = "$RemoteDrives";
                        break;
                    }
                case "programFilesFolders":
                    {
                        keyWord = "$ProgramFiles";
                        break;
                    }
                case "systemVolume":
                    {
                        keyWord = "$SystemDrive";
                        break;
                    }
                default:
                    break;
            }

            if (string.IsNullOrEmpty(keyWord))
            {
                return path;
            }
            else
            {
                // In a non-verbatim string "\\{0}" is a single backslash, so storeType
                // systemVolume with path X gives \$SystemDrive followed by X; the backslash makes
                // the dollar sign literal in a regex.
                return string.Format("\\{0}{1}", keyWord, path);
            }
        }

        /// <summary>
        /// Get the format of path rule method in wildcard match type.
        /// </summary>
        /// <param name="storeType">The store type of path</param>
        /// <param name="path">The path</param> 
        /// <returns>The format of path for agent side.</returns>
        private static string GetFilePathWildcardAgentFormat(string storeType, string path)
        {
            // Should enlarge character to regex in target store type.
            RuleFilePathValidator outputValidator = new RuleFilePathValidator(storeType, null, path);

            // When ChangeStoreTypeByReservedWording returns false, no pattern is built and null
            // goes back to the caller's paths array.
            if (!outputValidator.ChangeStoreTypeByReservedWording())
            {
                return null;
            }

            char[] args = path.ToCharArray();
            StringBuilder sb = new StringBuilder();
            // hasQuote records whether a \Q literal run is open; each wildcard or separator closes
            // it with \E first, so regex syntax is never written inside a quoted run.
            bool hasQuote = false;
            foreach (char arg in args)
            {
                switch (arg)
                {
                    case '\\':
                        {
                            if (hasQuote)
                            {
                                sb.Append("\\E");
                                hasQuote = false;
                            }

                            // Both slash styles become the class [\\/], which matches either one;
                            // the C# literal "[\\\\/]" is that regex text.
                            sb.Append("[\\\\/]");
                            break;
                        }
                    case '/':
                        {
                            if (hasQuote)
                            {
                                sb.Append("\\E");
                                hasQuote = false;
                            }

                            sb.Append("[\\\\/]");
                            break;
                        }
                    case '*':
                        {
                            // *
                            if (hasQuote)
                            {
                                sb.Append("\\E");
                                hasQuote = false;
                            }

                            // For example, "a*\b?.exe" becomes \Qa\E.*[\\/]\Qb\E.{1}\Q.exe\E, so *
                            // matches any run of characters and ? matches exactly one.
                            sb.Append(".*");

                            break;
                        }
                    case '?':
                        {
                            // ?
                            if (hasQuote)
                            {
                                sb.Append("\\E");
                                hasQuote = false;
                            }

                            sb.Append(".{1}");
                            break;
                        }
                    default:
                        {
                            // Ordinary characters, including regex metacharacters such as '.', go
                            // inside a \Q...\E run and so match literally.
                            if (!hasQuote)
                            {
                                sb.Append("\\Q");
                                sb.Append(arg.ToString());

                                hasQuote = true;
                            }
                            else
                            {
                                sb.Append(arg.ToString());
                            }
                        }
                        break;
                }
            }

            // The end of strings must be close quote.
            if (hasQuote)
            {
                sb.Append("\\E");
            }

            // The store-type prefix is quoted separately and inserted after the body is built, so
            // systemVolume turns the example above into \Q$SystemDrive\E\Qa\E.*...; unlisted store
            // types get no prefix.
            switch (storeType)
            {
                case "built-inStorage":
                    {
                        sb.Insert(0, "\\Q$FixedDrives\\E");
                        break;
                    }
                case "localStorage":
                    {
                        sb.Insert(0, "\\Q$LocalDrives\\E");
                        break;
                    }
                case "removableStorage":
                    {
                        sb.Insert(0, "\\Q$RemovableDrives\\E");
                        break;
                    }
                case "networkPath":
                    {
                        sb.Insert(0, "\\Q$RemoteDrives\\E");
                        break;
                    }
                case "programFilesFolders":
                    {
                        sb.Insert(0, "\\Q$ProgramFiles\\E");
                        break;
                    }
                case "systemVolume":
                    {
                        sb.Insert(0, "\\Q$SystemDrive\\E");
                        break;
                    }
                default:
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get the format of certificate rule method.
        /// </summary>
        /// <param name="path">The path</param> 
        /// <returns>The format of certificate for agent side.</returns>
        private static string GetCertificateAgentFormat(string path)
        {
            // Null or empty means any value and falls into the "*" case below.
            if (string.IsNullOrEmpty(path))
            {
                path = "*";
            }

            // Four exact markers map to fixed patterns: "*" to .*, both "''" and "##not_null" to
            // .*\S+.*, which needs at least one non-space character, and "##null" to \s*, which
            // allows only whitespace or nothing.
            if (path.Equals("*"))
            {
                return path.Replace("*", ".*");
            }
            else if (path.Equals("''"))
            {
                return path.Replace("''", ".*\\S+.*");
            }
            else if (path.Equals("##null"))
            {
                return path.Replace("##null", "\\s*");
            }
            else if (path.Equals("##not_null"))
            {
                return path.Replace("##not_null", ".*\\S+.*");
            }
            else
            {
                // Any other value becomes a quoted literal that tolerates surrounding quotes and
                // whitespace. The listed characters are lifted out of the \Q...\E run: "////"
                // matches any run of non-word characters, "," and "=" are written as \x2c and
                // \x3d, "||" as two \x7c with a space between, and "*" as .*. For example, "A, B"
                // gives ['"\s]*\QA\E\x2c\Q B\E['"\s]*.
                return string.Format("['\"\\s]*\\Q{0}\\E['\"\\s]*",
                                         path.Replace(
                                             "////", 
                                             "\\E\\W+\\Q")
                                             .Replace(",", 
                                             "\\E\\x2c\\Q")
                                             .Replace("=", 
                                             "\\E\\x3d\\Q")
                                             .Replace("||", 
                                             "\\E\\x7c\\Q \\E\\x7c\\Q")
                                             .Replace("*", 
                                             "\\E.*\\Q")
                                    );
            }
        }
        #endregion
    }
}
