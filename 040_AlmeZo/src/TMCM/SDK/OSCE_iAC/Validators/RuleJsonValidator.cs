/*
 * Checks a rule request body in three stages, and each stage runs only while the error code is
 * still SUCCESS. First the body is checked against a general JSON schema, then every source
 * selector against a schema chosen by rule method, then method-specific checks run. IsValid drives
 * the stages. Each method validator combines the cross-field rules of GeneralValidator with
 * IsSourceSelectorsValid, which dispatches to a per-method selector check. Those checks record
 * failing selector indexes in an ErrorDetailArray, which reaches the caller as errorDetails. The
 * file path check can also rewrite storeType and path inside the body's own selectors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DataModels;
using log4net;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Validators
{
    public class RuleJsonValidator
    {
        /// <summary>
        /// Shared static logger. Every failure branch in this class writes an error entry with the
        /// same "iAC =&gt; __JsonValidator__" format.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);

        /// <summary>
        /// Base names of schema files; IsValid puts the schema folder in front and appends ".json".
        /// </summary>
        private const string JSON_SCHEMA_GENERAL = "rule-general-schema";
        private const string JSON_SCHEMA_PATH = "rule-path-schema";
        private const string JSON_SCHEMA_HASH = "rule-hash-schema";
        private const string JSON_SCHEMA_CERT = "rule-cert-schema";
        private const string JSON_SCHEMA_CSS = "rule-tmcss-schema";

        /// <summary>
        /// IsValid
        /// </summary>
        public static IacErrorCode IsValid(string ruleMethod, RuleBodyModel body, out JArray errorDetails)
        {
            // Gives errorDetails a value on every return path. Only the method validators in the
            // final stage replace it with failing indexes; earlier failures return an empty array.
            errorDetails = new JArray();
            ErrorDetailArray errorDetailArray = new ErrorDetailArray();

            // A body without ruleMethod fails at once, before any schema file is read.
            if (body.ruleMethod == null)
            {
                errorDetails = new JArray();
                return IacErrorCode.GENERAL_INCORRECT_PARAMETER;
            }
            // ruleMethod must not be null, because Equals is called on it. The comparison is
            // ordinal and case-sensitive, so "Path" does not match "path".
            if (!ruleMethod.Equals(body.ruleMethod))
            {
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                  "JsonValidator",
                                  MethodBase.GetCurrentMethod().Name,
                                  "RuleMethod not match.");

                errorDetails = new JArray();
                return IacErrorCode.GENERAL_INCORRECT_PARAMETER;
            }


            string folderPath;
            // HttpContext.Current is null outside an ASP.NET request, for example in a console or
            // test host. The schemas are then read from a Resource folder five levels above the
            // current directory.
            if (HttpContext.Current == null)
            {
                folderPath = Directory.GetCurrentDirectory() + "/../../../../../Resource/";
            }
            else
            {
                // Inside a web request the schemas come from App_Data under the application root.
                folderPath = HttpContext.Current.Server.MapPath("~/App_Data/ProductData/OSCE_iAC/");
            }

            // The general schema file is read first, and its result gates both later stages.
            var filePath = folderPath + JSON_SCHEMA_GENERAL + ".json";
            _Log.DebugFormat("iAC => JSON schema file path: {0}", filePath);

            // errCode starts as SUCCESS. Each stage below checks it, so the first failing stage
            // decides the result.
            IacErrorCode errCode = IacErrorCode.SUCCESS;

            /* General */
            try
            {
                string reader;
                // A missing file, a read error or a schema parse error throws here. The catch
                // below turns it into GENERAL_INCORRECT_PARAMETER after logging it.
                using (StreamReader file = new StreamReader(filePath))
                {
                    reader = file.ReadToEnd();
                }

                JsonSchema jsonSchema = JsonSchema.Parse(reader);
                // Only the object built by ToGeneralJsonObject is checked against the general
                // schema. The selectors get their own schema next.
                errCode = body.ToGeneralJsonObject().IsValid(jsonSchema) ? IacErrorCode.SUCCESS : IacErrorCode.GENERAL_INCORRECT_PARAMETER;
            }
            catch (Exception e)
            {
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                  "JsonValidator",
                                  MethodBase.GetCurrentMethod().Name,
                                   e.ToString());

                errCode = IacErrorCode.GENERAL_INCORRECT_PARAMETER;
            }

            /* RuleMethod */
            if (errCode.Equals(IacErrorCode.SUCCESS))
            {
                // Selects the per-method schema. The same strings drive the dispatch in the final
                // stage.
                string jsonRuleMethod = null;
                switch (ruleMethod)
                {
                    case "path":
                        jsonRuleMethod = JSON_SCHEMA_PATH;
                        break;
                    case "cert":
                        jsonRuleMethod = JSON_SCHEMA_CERT;
                        break;
                    case "css":
                        jsonRuleMethod = JSON_SCHEMA_CSS;
                        break;
                    // "gray" shares the css schema, and the final stage also sends it through
                    // TMCSSValidator.
                    case "gray":
                        jsonRuleMethod = JSON_SCHEMA_CSS;
                        break;
                    case "hash":
                        jsonRuleMethod = JSON_SCHEMA_HASH;
                        break;
                    // For any other method the file name becomes just ".json" in the schema
                    // folder. A failure to read or parse it ends in the catch below.
                    default:
                        jsonRuleMethod = string.Empty;
                        break;
                }

                // Schema path for the selected method, for example the folder plus
                // "rule-hash-schema.json" for "hash".
                var ruleFilePath = folderPath + jsonRuleMethod + ".json";
                _Log.DebugFormat("iAC => JSON schema file path: {0}", ruleFilePath);

                try
                {
                    string reader;
                    using (StreamReader file = new StreamReader(ruleFilePath))
                    {
                        reader = file.ReadToEnd();
                    }

                    JsonSchema jsonSchema = JsonSchema.Parse(reader);

                    // A null sourceSelectors throws inside this try and becomes
                    // GENERAL_INCORRECT_PARAMETER. An empty list skips the loop and leaves errCode
                    // at SUCCESS.
                    var sourceSelectorArray = body.sourceSelectors;
                    // Every selector is checked even after a failure, so all bad indexes are
                    // collected. errCode is overwritten on each pass, so any recorded failure is
                    // applied to it again after the loop.
                    for (int i = 0; i < sourceSelectorArray.Count; ++i)
                    {
                        // Each element is cast to JObject. An element of another JSON kind throws
                        // InvalidCastException, which the catch below handles.
                        errCode = ((JObject)sourceSelectorArray[i]).IsValid(jsonSchema)
                            ? IacErrorCode.SUCCESS
                            : IacErrorCode.GENERAL_INCORRECT_PARAMETER;

                        if (errCode == IacErrorCode.GENERAL_INCORRECT_PARAMETER)
                        {
                            errorDetailArray.Add(i);
                        }
                    }

                    if (errorDetailArray.Count != 0)
                    {
                        errCode = IacErrorCode.GENERAL_INCORRECT_PARAMETER;
                    }

                    // Logs one message for all bad selectors. The indexes gathered in this stage
                    // decide only errCode and are not returned in errorDetails.
                    if (errCode != IacErrorCode.SUCCESS)
                    {
                        _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                        "JsonValidator",
                                        MethodBase.GetCurrentMethod().Name,
                                        "SourceSelector format incorrect.");
                    }
                }
                catch (Exception e)
                {
                    _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                     "JsonValidator",
                                     MethodBase.GetCurrentMethod().Name,
                                      e.ToString());
                    errCode = IacErrorCode.GENERAL_INCORRECT_PARAMETER;
                }

            }

            /* Completely Validate */
            if (errCode == IacErrorCode.SUCCESS)
            {
                // Final stage. It has no try/catch, so an exception thrown by these validators
                // reaches the caller of IsValid. Each case replaces errorDetails with the indexes
                // its validator found.
                switch (ruleMethod)
                {
                    case "path":
                        // Path failures get their own code, SOURCE_ITEM_FILE_PATH_VERIFY_FAIL,
                        // rather than the general one.
                        errCode = FilePathValidator(body, out errorDetails) ? IacErrorCode.SUCCESS : IacErrorCode.SOURCE_ITEM_FILE_PATH_VERIFY_FAIL;
                        break;
                    case "cert":
                        errCode = CertificateValidator(body, out errorDetails) ? IacErrorCode.SUCCESS : IacErrorCode.GENERAL_INCORRECT_PARAMETER;
                        break;
                    case "hash":
                        // Hash failures map to SOURCE_ITEM_VERIFY_FAIL, while cert, css and gray
                        // failures map to GENERAL_INCORRECT_PARAMETER.
                        errCode = HashValidator(body, out errorDetails) ? IacErrorCode.SUCCESS : IacErrorCode.SOURCE_ITEM_VERIFY_FAIL;
                        break;
                    case "css":
                        errCode = TMCSSValidator(body, out errorDetails) ? IacErrorCode.SUCCESS : IacErrorCode.GENERAL_INCORRECT_PARAMETER;
                        break;
                    case "gray":
                        errCode = TMCSSValidator(body, out errorDetails) ? IacErrorCode.SUCCESS : IacErrorCode.GENERAL_INCORRECT_PARAMETER;
                        break;
                    // No method-specific checks run here for another method, so errCode keeps the
                    // result of the schema stages.
                    default:
                        break;
                }
            }

            // The code returned here is SUCCESS only if all three stages passed.
            return errCode;
        }

        /// <summary>
        /// CheckRuleOptionContentFormat
        /// </summary>
        private static bool GeneralValidator(RuleBodyModel body)
        {
            // Both cross-field rules are checked and logged even when the first fails. For
            // example, ruleType "allow" with isReportOnly true breaks the first rule. ruleType
            // "block" with trustedLevel "none" passes both.
            bool success = true;

            // Report-only is set but rule type is not Block
            if (body.isReportOnly && !"block".Equals(body.ruleType))
            {
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                  "JsonValidator",
                                  MethodBase.GetCurrentMethod().Name,
                                  "isReportOnly is true but rule type is not Block.");
                success = false;
            }

            // Rule type is not Allow but trustedLevel is set
            if (!"allow".Equals(body.ruleType) && !string.IsNullOrEmpty(body.trustedLevel) && !"none".Equals(body.trustedLevel))
            {
                // trustedLevel counts as unset when it is null, empty or exactly "none". Any other
                // value needs ruleType "allow".
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                  "JsonValidator",
                                  MethodBase.GetCurrentMethod().Name,
                                  "trustedLevel is not null/empty/none but rule type is not Allow");
                success = false;
            }
            // true only if neither rule was broken.
            return success;
        }

        /// <summary>
        /// Path Validate
        /// </summary>
        private static bool FilePathValidator(RuleBodyModel body, out JArray errorDetails)
        {
            // Because of && short-circuiting, a GeneralValidator failure skips the selector check.
            // errorDetails then stays the empty array assigned here.
            errorDetails = new JArray();
            return GeneralValidator(body) && IsSourceSelectorsValid(body, "path", out errorDetails);
        }

        /// <summary>
        /// Certificate Validate
        /// </summary>
        private static bool CertificateValidator(RuleBodyModel body, out JArray errorDetails)
        {
            errorDetails = new JArray();
            // The ruleContent fields below are checked whatever the result of this line, so every
            // problem is logged. ruleContent itself must not be null, or the indexer throws.
            bool success = GeneralValidator(body) && IsSourceSelectorsValid(body, "cert", out errorDetails);

            bool result;
            // The field must exist and its text must parse with bool.TryParse, which accepts
            // "true" or "false" in any letter case. A JSON true prints as "True" and passes; "yes"
            // fails.
            if (body.ruleContent["fileSignaturesAreValidWhenExpired"] == null
                || !bool.TryParse(body.ruleContent["fileSignaturesAreValidWhenExpired"].ToString(), out result))
            {
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                   "JsonValidator",
                                   MethodBase.GetCurrentMethod().Name,
                                   "fileSignaturesAreValidWhenExpired null or empty");
                success = false;
            }

            // A missing field fails, and so does one whose text is empty. A JSON null value prints
            // as an empty string, so it fails as well.
            if (body.ruleContent["signatureValidity"] == null || string.Empty.Equals(body.ruleContent["signatureValidity"].ToString()))
            {
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                   "JsonValidator",
                                   MethodBase.GetCurrentMethod().Name,
                                   "signatureValidity null or empty");
                success = false;
            }

            // success is false if the general rules, the selectors or either ruleContent field
            // failed.
            return success;
        }

        /// <summary>
        /// Hash Validate
        /// </summary>
        private static bool HashValidator(RuleBodyModel body, out JArray errorDetails)
        {
            errorDetails = new JArray();
            // As with certificates, the ruleContent checks below run even if this line already
            // failed.
            bool success = GeneralValidator(body) && IsSourceSelectorsValid(body, "hash", out errorDetails);

            // inputSource must be present and its text non-empty.
            if (body.ruleContent["inputSource"] == null || string.Empty.Equals(body.ruleContent["inputSource"].ToString()))
            {
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                    "JsonValidator",
                                    MethodBase.GetCurrentMethod().Name,
                                    "inputSource null or empty");
                success = false;
            }

            // hashRawGuid must be present but may be empty. Whether it may be empty depends on
            // inputSource below.
            if (body.ruleContent["hashRawGuid"] == null)
            {
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                "JsonValidator",
                                MethodBase.GetCurrentMethod().Name,
                                "hashRawGuid null");
                success = false;
            }

            // The success guard makes sure both tokens are non-null before ToString is called. If
            // inputSource is "file", hashRawGuid must be non-empty; for another inputSource an
            // empty "" passes.
            if (success && "file".Equals(body.ruleContent["inputSource"].ToString()) && string.IsNullOrEmpty(body.ruleContent["hashRawGuid"].ToString()))
            {
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                    "JsonValidator",
                                    MethodBase.GetCurrentMethod().Name,
                                    "inputSource = file but hashFileGuid is null");
                success = false;
            }

            // false if any general, selector or ruleContent rule above failed.
            return success;
        }

        /// <summary>
        /// TMCSS Validator
        /// </summary>
        private static bool TMCSSValidator(RuleBodyModel body, out JArray errorDetails)
        {
            errorDetails = new JArray();
            // Called for both "css" and "gray" but always passes "css". IsSourceSelectorsValid
            // treats the two the same.
            return GeneralValidator(body) && IsSourceSelectorsValid(body, "css", out errorDetails);
        }

        /// <summary>
        /// IsSourceSelectorsValid
        /// </summary>
        private static bool IsSourceSelectorsValid(RuleBodyModel body, string ruleMethod, out JArray errorDetails)
        {
            // Starts false, so a method none of the branches below handles yields false with an
            // empty errorDetails.
            bool result = false;
            ErrorDetailArray errorDetailArray = new ErrorDetailArray();
            if (ruleMethod.Equals("path"))
            {
                // The false result is passed in as the path check's starting value. With no
                // selectors its loop never runs, so it returns that false.
                result = IsFilePathSourceSelectorValid(body, result, errorDetailArray);
            }
            else if (ruleMethod.Equals("hash"))
            {
                // Hash and cert checks record the index of every failing selector in
                // errorDetailArray.
                result = IsHashSourceSelectorValid(body, errorDetailArray);
            }
            else if (ruleMethod.Equals("cert"))
            {
                result = IsCertificateSourceSelectorValid(body, errorDetailArray);
            }
            else if (ruleMethod.Equals("css") || ruleMethod.Equals("gray"))
            {
                // The TMCSS check records no indexes, so its failures come back with an empty
                // errorDetails.
                result = IsTMCSSSourceSelectorValid(body);
            }

            // Any recorded index forces failure, even when the helper's own flag ends true.
            // Example: path selectors [bad, good] leave isValid true after the last pass, but
            // index 0 is recorded, so the result is false.
            if (errorDetailArray.Count != 0)
            {
                result = false;
            }

            // Indexes are returned in the order they were first added, for example [0, 3].
            errorDetails = errorDetailArray.GetResult();
            return result;
        }

        /// <summary>
        /// IsTMCSSSelectorValid
        /// </summary>
        private static bool IsTMCSSSourceSelectorValid(RuleBodyModel body)
        {
            // Starts true, so an empty selector list passes.
            bool result = true;

            /* The format of tmcss is correct, no need to check the chars between */
            foreach (var sourceSelector in body.sourceSelectors)
            {
                // Each selector must have selector.composite as a JSON array. If it does not, the
                // whole check fails and stops at that selector.
                if (sourceSelector?["selector"]?["composite"] != null && sourceSelector?["selector"]?["composite"] is JArray)
                {
                    foreach (var item in (JArray)sourceSelector?["selector"]?["composite"])
                    {
                        // Every composite item needs an "id". An id of any kind other than an
                        // array fails here, and a missing id fails in the next check.
                        if (item["id"] != null && !(item["id"] is JArray))
                        {
                            result = false;
                            break;
                        }
                        if ((JArray)item?["id"] == null)
                        {
                            result = false;
                            break;
                        }
                    }

                    // Moves on only while every item of this selector passed. The first bad
                    // selector ends the outer loop with false.
                    if (result)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }

                }
                else
                {
                    // A selector without a composite array also ends the check.
                    result = false;
                    break;
                }
            }

            // true only if every selector's composite items all carry array ids.
            return result;
        }

        /// <summary>
        /// IsCertificateSourceSelectorValid
        /// </summary>
        private static bool IsCertificateSourceSelectorValid(RuleBodyModel body, ErrorDetailArray errorDetailArray)
        {
            // Characters not allowed in a name field. The comma is the separator of this literal,
            // so the comma itself is not in the list.
            string[] invalidChar = "~,!,@,#,$,%,^,&,+,<,>,[,],{,}".Split(',');
            List<string> invalidCharList = invalidChar.ToList();

            // Exact whole values that are always accepted. They contain '#', which is not in the
            // invalid list, and the keyword test runs before the character test in each field.
            string[] keyword = "##null,##not_null".Split(',');
            List<string> keywordList = keyword.ToList();

            // result holds the last decision made, whichever selector made it. The caller relies
            // on the recorded indexes to catch earlier failures.
            bool result = true;

            var sourceSelectorArray = body.sourceSelectors;
            // For each selector, the issuer fields and then the subject fields are checked in the
            // order C, S, L, O, OU, CN. A selector with neither issuer nor subject passes.
            for (int index = 0; index < sourceSelectorArray.Count; index++)
            {
                // Fields that are absent are skipped. Only fields that are present must be
                // non-empty and free of invalid characters.
                if (sourceSelectorArray[index]["issuer"] != null)
                {
                    // C
                    if (sourceSelectorArray[index]["issuer"]["C"] != null)
                    {
                        // An empty value fails, and continue skips the selector's remaining
                        // fields. A keyword match also continues, so fields after it are not
                        // examined. Example: issuer C "##null" with subject CN "a<b" records no
                        // index.
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["issuer"]["C"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["issuer"]["C"].ToString().Equals(c)))
                        {
                            // Exact match of "##null" or "##not_null". This sets result back to
                            // true even if an earlier selector had failed.
                            result = true;
                            continue;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["issuer"]["C"].ToString().Contains(c)))
                        {
                            // Any listed character anywhere in the value fails. Example: CN "A&B"
                            // contains "&", so this selector's index is recorded.
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                    }
                    // S
                    if (sourceSelectorArray[index]["issuer"]["S"] != null)
                    {
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["issuer"]["S"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["issuer"]["S"].ToString().Equals(c)))
                        {
                            result = true;
                            continue;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["issuer"]["S"].ToString().Contains(c)))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                    }

                    // L
                    if (sourceSelectorArray[index]["issuer"]["L"] != null)
                    {
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["issuer"]["L"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["issuer"]["L"].ToString().Equals(c)))
                        {
                            result = true;
                            continue;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["issuer"]["L"].ToString().Contains(c)))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                    }

                    // O
                    if (sourceSelectorArray[index]["issuer"]["O"] != null)
                    {
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["issuer"]["O"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["issuer"]["O"].ToString().Equals(c)))
                        {
                            result = true;
                            continue;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["issuer"]["O"].ToString().Contains(c)))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                    }

                    // OU
                    if (sourceSelectorArray[index]["issuer"]["OU"] != null)
                    {
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["issuer"]["OU"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["issuer"]["OU"].ToString().Equals(c)))
                        {
                            result = true;
                            continue;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["issuer"]["OU"].ToString().Contains(c)))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                    }

                    // CN
                    if (sourceSelectorArray[index]["issuer"]["CN"] != null)
                    {
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["issuer"]["CN"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["issuer"]["CN"].ToString().Equals(c)))
                        {
                            result = true;
                            continue;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["issuer"]["CN"].ToString().Contains(c)))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                    }
                }

                // Subject fields use the same rules as the issuer fields. They are reached only if
                // no issuer field ended the selector early.
                if (sourceSelectorArray[index]["subject"] != null)
                {
                    // C
                    if (sourceSelectorArray[index]["subject"]["C"] != null)
                    {
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["subject"]["C"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["subject"]["C"].ToString().Equals(c)))
                        {
                            result = true;
                            continue;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["subject"]["C"].ToString().Contains(c)))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                    }

                    // S
                    if (sourceSelectorArray[index]["subject"]["S"] != null)
                    {
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["subject"]["S"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["subject"]["S"].ToString().Equals(c)))
                        {
                            result = true;
                            continue;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["subject"]["S"].ToString().Contains(c)))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                    }

                    // L
                    if (sourceSelectorArray[index]["subject"]["L"] != null)
                    {
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["subject"]["L"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["subject"]["L"].ToString().Equals(c)))
                        {
                            result = true;
                            continue;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["subject"]["L"].ToString().Contains(c)))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                    }

                    // O
                    if (sourceSelectorArray[index]["subject"]["O"] != null)
                    {
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["subject"]["O"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["subject"]["O"].ToString().Equals(c)))
                        {
                            result = true;
                            continue;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["subject"]["O"].ToString().Contains(c)))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                    }

                    // OU
                    if (sourceSelectorArray[index]["subject"]["OU"] != null)
                    {
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["subject"]["OU"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["subject"]["OU"].ToString().Equals(c)))
                        {
                            result = true;
                            continue;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["subject"]["OU"].ToString().Contains(c)))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                            continue;
                        }
                    }

                    // CN
                    if (sourceSelectorArray[index]["subject"]["CN"] != null)
                    {
                        // Last check in the loop body, so its branches need no continue to reach
                        // the next selector.
                        if (string.IsNullOrEmpty(sourceSelectorArray[index]["subject"]["CN"].ToString()))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                        }
                        else if (keywordList.Exists(c => sourceSelectorArray[index]["subject"]["CN"].ToString().Equals(c)))
                        {
                            result = true;
                        }
                        else if (invalidCharList.Exists(c => sourceSelectorArray[index]["subject"]["CN"].ToString().Contains(c)))
                        {
                            result = false;
                            errorDetailArray.Add(index);
                        }
                    }
                }
            }
            // The caller's index check, not this flag alone, decides the outcome when several
            // selectors differ.
            return result;
        }

        /// <summary>
        /// IsHashSourceSelectorValid
        /// </summary>
        private static bool IsHashSourceSelectorValid(RuleBodyModel body, ErrorDetailArray errorDetailArray)
        {
            bool result = true;

            // At most 20 selectors are allowed, and 20 itself passes. Too many fails without
            // recording indexes, so errorDetails comes back empty.
            if (body.sourceSelectors.Count > 20)
            {
                result = false;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}",
                                "JsonValidator",
                                MethodBase.GetCurrentMethod().Name,
                                "Path Verify fail, source selectors' items over 20.");
                return result;
            }

            var sourceSelectorArray = body.sourceSelectors;
            // ruleContent must contain hashType, because ToString is called on it directly.
            string hashType = body.ruleContent["hashType"].ToString();
            // By default a hash may be SHA1 length (40 hex characters) or SHA256 length (64 hex
            // characters). Hex digits match in either letter case.
            Regex regex = new Regex("^[0-9a-fA-F]{64}$|^[0-9a-fA-F]{40}$"); // SHA1 or SHA256
            switch (hashType)
            {
                // The hashType match is case-sensitive. "SHA1" is not "sha1" and falls to the
                // default that accepts both lengths.
                case "sha1":
                    regex = new Regex("^[0-9a-fA-F]{40}$");
                    break;
                case "sha256":
                    regex = new Regex("^[0-9a-fA-F]{64}$");
                    break;
                default:
                    break;
            }

            for (int index = 0; index < sourceSelectorArray.Count; index++)
            {
                // Every selector must have a "hash" field. The value is not trimmed, so
                // surrounding spaces fail the regex. Example: 39 hex characters under "sha1"
                // records that index.
                string hash = sourceSelectorArray[index]["hash"].ToString();
                if (!regex.IsMatch(hash))
                {
                    errorDetailArray.Add(index);
                    result = false;
                }
            }

            // false if the list was too long or any hash did not match.
            return result;
        }

        /// <summary>
        /// IsFilePathSourceSelectorValid
        /// </summary>
        private static bool IsFilePathSourceSelectorValid(RuleBodyModel body, bool isValid, ErrorDetailArray errorDetailArray)
        {
            // Every selector must have storeType, matchType and path fields, because ToString is
            // called on each.
            var sourceSelectorArray = body.sourceSelectors;
            for (int index = 0; index < sourceSelectorArray.Count; index++)
            {
                RuleFilePathValidator checkPath = new RuleFilePathValidator(sourceSelectorArray[index]["storeType"].ToString(),
                    sourceSelectorArray[index]["matchType"].ToString(),
                    sourceSelectorArray[index]["path"].ToString());

                // isValid is overwritten on each pass, so on return it reflects only the last
                // selector. Earlier failures survive only as recorded indexes.
                isValid = checkPath.IsValid();
                if (!isValid)
                {
                    _Log.ErrorFormat("iAC => __{0}__: {1}: Exception = Path Verify fail, storeType = {2}, matchType = {3}, path = {4}",
                                    "JsonValidator",
                                    MethodBase.GetCurrentMethod().Name,
                                    sourceSelectorArray[index]["storeType"].ToString(),
                                    sourceSelectorArray[index]["matchType"].ToString(),
                                    sourceSelectorArray[index]["path"].ToString());

                    errorDetailArray.Add(index);

                }
                else
                {
                    // A valid selector may come back with a changed storeType and path. These are
                    // written into the body's own selector, so validation changes the caller's
                    // body. matchType is left as it was.
                    if (checkPath.NeedUpdateStoreTypeAndPath)
                    {
                        sourceSelectorArray[index]["storeType"] = checkPath.StoreType;
                        sourceSelectorArray[index]["path"] = checkPath.Path;
                    }
                }
            }
            // The caller forces false if any index was recorded, whatever this value is.
            return isValid;
        }
    }

    /// <summary>
    /// Collects selector indexes, keeping one entry per index in the order each was first added.
    /// </summary>
    class ErrorDetailArray
    {
        private List<int> errorDetailList;
        public ErrorDetailArray()
        {
            errorDetailList = new List<int>();
        }

        /// <summary>
        /// Repeated adds of the same index are ignored, so a selector appears once in the result.
        /// </summary>
        public void Add(int index)
        {
            if (!errorDetailList.Contains(index))
            {
                errorDetailList.Add(index);
            }
        }

        /// <summary>
        /// Copies the current list into a new JArray. Example: adding 2, 0, 2 gives [2, 0].
        /// </summary>
        public JArray GetResult()
        {
            return JArray.FromObject(errorDetailList.ToArray());
        }
        /// <summary>
        /// Number of distinct indexes recorded. Callers treat any non-zero count as failure.
        /// </summary>
        public int Count
        {
            get
            {
                return errorDetailList.Count;
            }
        }
    }
}
