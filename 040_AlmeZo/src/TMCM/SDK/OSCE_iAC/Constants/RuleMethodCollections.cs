/*
 * Names rule methods in two vocabularies, short codes and agent names; gray and path keep one
 * string in both, while hash becomes sha1 or sha256 on the agent side.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Constants
{
    public class RuleMethodCollections
    {
        public const string TMCSS = "css";
        public const string CERTIFICATE = "cert";
        public const string FILE_PATH = "path";
        public const string HASH = "hash";
        public const string GRAY_SW = "gray";

        public const string AGENT_TMCSS = "tmcss";
        public const string AGENT_GRAY_SW = "gray";
        public const string AGENT_CERTIFICATE = "certificate";
        public const string AGENT_FILE_PATH = "path";
        public const string AGENT_HASH_SHA1 = "sha1";
        public const string AGENT_HASH_SHA256 = "sha256";

    }
}
