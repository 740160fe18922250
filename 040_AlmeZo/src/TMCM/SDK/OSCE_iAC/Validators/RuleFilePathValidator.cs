using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using AlmeZo.TMCM.SDK.OSCE_iAC.Constants;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Validators
{
    /// <summary>
    /// Holds one rule's store type, match type and path. IsValid may change StoreType and Path, so
    /// callers read them back after validating.
    /// </summary>
    public class RuleFilePathValidator
    {
        #region Fields
        private const int PATH_MAX_SIZE = 200;
        private const string SDK_METHOD_EXCEPTION_MSG = "iAC => __{0}__: {1}: Exception = {2}";
        private readonly ILog _Log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);
        public string StoreType { get; private set; }
        public string MatchType { get; }
        public string Path { get; private set; }
        public bool NeedUpdateStoreTypeAndPath { get; private set; }
        #endregion

        #region Public Function
        public RuleFilePathValidator(string storeType, string matchType, string path)
        {
            MatchType = matchType;
            StoreType = storeType;
            Path = path;
            NeedUpdateStoreTypeAndPath = false;
        }

        /// <summary>
        /// Use that to check path value.
        /// 1. Check file path has any wrong wording or inconsistent choice
        /// 2. Check the size of file path which is be over 200 characters.
        /// 3. Check the regular fomula of wildcard(*) or regular expression(.*)
        /// </summary>
        /// <returns>
        /// true : file path do not have any wrong wording
        /// false : file path has wrong wording，over 200 characters or wrong regular fomula.
        /// </returns>
        public bool IsValid()
        {
            // Path has invalid chararctor.
            if (HasInvalidCharactors())
            {
                _Log.ErrorFormat(SDK_METHOD_EXCEPTION_MSG
                                , nameof(RuleFilePathValidator)
                                , MethodInfo.GetCurrentMethod().Name
                                , "Path has invalid charactor.");
                return false;
            }

            // Path over 200 UTF-8 characters.
            if (IsOverSize())
            {
                _Log.ErrorFormat(SDK_METHOD_EXCEPTION_MSG
                                , nameof(RuleFilePathValidator)
                                , MethodInfo.GetCurrentMethod().Name
                                , "Path over 200 UTF-8 charactors");
                return false;
            }

            // Any match type other than these two is rejected.
            switch (MatchType)
            {
                case "wildcard":
                    return IsValidWildcard();
                case "regularExpression":
                    return IsValidRegularExpression();
            }
            return false;
        }
        #endregion

        #region Private Function
        /// <summary>
        /// Check regular expression is matching regular format or not.
        /// </summary>
        /// <example>
        ///     path only can start with [/{((/.+/ regular expression.
        /// </example>
        /// <returns>
        ///     Ture : It's valid regular expression format.
        ///     False : Not a valid regular expression format.
        /// </returns>
        private bool IsValidRegularExpression()
        {
            try
            {
                string regexPath = @"[A-Za-z]:\\.*";
                // A pattern must open with one of these characters unless the store type is
                // anyRootPath and the path contains a drive letter followed by ":\". Regex.IsMatch
                // is unanchored, so the drive part may appear anywhere in the path.
                if (!Path.StartsWith("[") &&
                    !Path.StartsWith("(") &&
                    !Path.StartsWith("{") &&
                    !Path.StartsWith(".") &&
                    !Path.StartsWith(@"\") &&
                    !Path.StartsWith("/"))
                {
                    if (StoreType.Equals("anyRootPath") && Regex.IsMatch(Path, regexPath))
                    {
                    }
                    else
                    {
                        return false;
                    }
                }

                // Only one kind of leading separator is stripped: a path starting with "\" loses
                // its backslashes, any other path loses leading "/". Backslashes are then doubled
                // so a Windows path such as "C:\a" is parsed as the literal pattern "C:\\a".
                var original = Path.StartsWith(@"\") ? Path.TrimStart('\\') : Path.TrimStart('/');
                original = original.Replace(@"\", @"\\");

                // Parsing against an empty input is done only to make Regex throw on a malformed
                // pattern; the match result is discarded and the catch turns the throw into false.
                Regex.IsMatch("", original);
                return true;
            }
            catch
            {
                _Log.ErrorFormat(SDK_METHOD_EXCEPTION_MSG
                                , nameof(RuleFilePathValidator)
                                , MethodInfo.GetCurrentMethod().Name
                                , "Invalid Reguler Expression.");
                return false;
            }
        }

        /// <summary>
        /// Check wildcard is matching regular format or not.
        /// * : Replaces zero or more characters.
        /// </summary>
        /// <example>
        ///     path only can start with \, / or *, or with a drive letter for anyRootPath.
        /// </example>
        /// <returns>
        ///     Ture : path start with \, / or *.
        ///     False : path did not start with \, / or *.
        /// </returns>
        private bool IsValidWildcard()
        {
            var isVinlid = true;
            // The drive-letter form, for example "C:x", is accepted only for anyRootPath; every
            // other path must start with "\", "*" or "/".
            isVinlid = (StoreType.Equals("anyRootPath") && Regex.IsMatch(Path, @"[A-Za-z]:.+"));
            if (!isVinlid)
            {
                if (!Path.StartsWith(@"\") && !Path.StartsWith("*") && !Path.StartsWith("/"))
                {
                    _Log.ErrorFormat(SDK_METHOD_EXCEPTION_MSG
                                    , nameof(RuleFilePathValidator)
                                    , MethodInfo.GetCurrentMethod().Name
                                    , "Path did not start with \\ or *.");
                    return false;
                }
                else
                {
                    isVinlid = true;
                }
            }

            // Reserved drive keywords are looked for only under anyRootPath and only when the path
            // begins with a separator; a false result from that check rejects the whole path.
            if (StoreType.Equals("anyRootPath"))
            {
                if (Path.StartsWith(@"\") || Path.StartsWith("/"))
                {
                    isVinlid = ChangeStoreTypeByReservedWording();
                }
            }

            return isVinlid;
        }

        /// <summary>
        /// Path has invalid charactors or not.
        /// Path has invalid charactor.
        ///     1. <
        ///     2. >
        ///     3. "
        ///     4. | (wildcard)
        ///     5. : (not anyRootPath)
        /// </summary>
        /// <returns>
        ///     True : Inputing path iac is take has any any invalid charactors.
        ///     False : Inputing path iac is take do not have any invalid charactors.
        /// </returns>
        private bool HasInvalidCharactors()
        {
            bool hasInvalidCharactors = Path.Contains("<") || Path.Contains(">") || Path.Contains("\"");

            if (MatchType.Equals("wildcard"))
                hasInvalidCharactors |= Path.Contains("|");

            // A colon is allowed only for anyRootPath, where a drive letter such as "C:" can be
            // written.
            if (!StoreType.Equals("anyRootPath"))
                hasInvalidCharactors |= Path.Contains(":");

            return hasInvalidCharactors;
        }

        /// <summary>
        /// Encoding to UTF8 then check the size.
        /// </summary>
        /// <returns>
        ///     True : Inputing path iac is take is over 200 charactors.
        ///     False : Inputing path iac is take is not over 200 charactors.
        /// </returns>
        private bool IsOverSize()
        {
            // Encoding to UTF-8 and decoding again gives back the character count of the string,
            // so the 200 limit counts UTF-16 chars rather than bytes.
            return Encoding.UTF8.GetCharCount(Encoding.UTF8.GetBytes(Path)) > PATH_MAX_SIZE;
        }

        /// <summary>
        /// When file path starts with ANY and it is the store type.
        /// If the path contains reserverd wording with the above concern,
        /// iAC will use new wording e.g : built-inStorage.
        /// </summary>
        /// <returns>
        ///     True : Used reserverd wording(built-inStorage, networkPath, removableStorage, systemVolume)
        ///     False : Inputing path iac is take did not contains reserverd wording.
        /// </returns>
        public bool ChangeStoreTypeByReservedWording()
        {
            int countHasReserveWord = 0;
            string hasReserveWord = null;
            bool isContain = RuleJsonValuesCollections.FILE_PATH_PRE_DEFINED_EXPRESSION.GetAllList().Any(Path.Contains);
            if (StoreType.Equals("anyRootPath") && (Path.StartsWith(@"\") || Path.StartsWith("/")) && isContain)
            {
                foreach (var x in RuleJsonValuesCollections.FILE_PATH_PRE_DEFINED_EXPRESSION.GetAllList())
                {
                    // Leading backslashes, or else leading "/", are trimmed before the reserved
                    // word is compared with x.
                    if ((Path.StartsWith(@"\") ? Path.TrimStart('\\') : Path.TrimStart('/')).Equals(x))
                    {
                        hasReserveWord = x;
                        countHasReserveWord++;
                    }
                }

                // The store type is rewritten only when exactly one reserved word equals the whole
                // path; a path that merely contains one, such as "\$FixedDrives\x", keeps its type
                // and still returns true.
                if (countHasReserveWord == 1 && hasReserveWord != null)
                {
                    switch (hasReserveWord)
                    {
                        case "$FixedDrives":
                            StoreType = "built-inStorage";
                            break;
                        case "$LocalDrives":
                            StoreType = "localStorage";
                            break;
                        case "$RemovableDrives":
                            StoreType = "removableStorage";
                            break;
                        case "$RemoteDrives":
                            StoreType = "networkPath";
                            break;
                        case "$ProgramFiles":
                            StoreType = "programFilesFolders";
                            break;
                        case "$SystemDrive":
                            StoreType = "systemVolume";
                            break;
                    }

                    // The reserved word now lives in StoreType, so Path is cleared and the caller
                    // is told through NeedUpdateStoreTypeAndPath to save both values.
                    Path = string.Empty;
                    NeedUpdateStoreTypeAndPath = true;
                }
            }
            else if (!Path.StartsWith(@"\") && isContain)
            {
                _Log.ErrorFormat(SDK_METHOD_EXCEPTION_MSG,
                                 nameof(RuleFilePathValidator),
                                 MethodInfo.GetCurrentMethod().Name,
                                 "Path contains reserved expression but did not start with \\.");
                return false;
            }

            return true;
        }
        #endregion
    }
}
