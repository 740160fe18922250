namespace Core.Common.CommonDefinition.Type
{
    /// <summary>
    /// Numbers are stored values; OTHERS is 0 although listed last.
    /// </summary>
    public enum AgentOSType
    {
        WIN_XP = 1, // 'Win XP',
        WIN_VISTA = 2, //'Win Vista'
        WIN_7 = 3, // 'Win 7'
        WIN_8 = 4, //'Win 8'
        WIN_10 = 5, // 'Win 10'
        WIN_2000 = 6, //'Win Server 2000'
        WIN_2003 = 7, //'Win Server 2003'
        WIN_2008 = 8, // 'Win Server 2008'
        WIN_2012 = 9, // 'Win Server 2012'
        WIN_2016 = 10, // 'Win Server 2016'
        IOS = 11, // 'iOS'
        MAC_OS = 12, // 'Mac OS'
        ANDROID = 13, // 'Android'
        SYMBIAN = 14, // 'Symbian'
        WIN_MOBILE = 15, // 'Win Mobile'
        OTHERS = 0, // 'Others'
    }

    /// <summary>Written from its caller (129 FilterPayloadRequestJson): each OS type's name, as the enum's comments give it.</summary>
    public static class AgentOSTypeValue
    {
        public static readonly System.Collections.Generic.Dictionary<AgentOSType, string> valueTable = new System.Collections.Generic.Dictionary<AgentOSType, string>
        {
            { AgentOSType.WIN_XP, "Win XP" },
            { AgentOSType.WIN_VISTA, "Win Vista" },
            { AgentOSType.WIN_7, "Win 7" },
            { AgentOSType.WIN_8, "Win 8" },
            { AgentOSType.WIN_10, "Win 10" },
            { AgentOSType.WIN_2000, "Win Server 2000" },
            { AgentOSType.WIN_2003, "Win Server 2003" },
            { AgentOSType.WIN_2008, "Win Server 2008" },
            { AgentOSType.WIN_2012, "Win Server 2012" },
            { AgentOSType.WIN_2016, "Win Server 2016" },
            { AgentOSType.IOS, "iOS" },
            { AgentOSType.MAC_OS, "Mac OS" },
            { AgentOSType.ANDROID, "Android" },
            { AgentOSType.SYMBIAN, "Symbian" },
            { AgentOSType.WIN_MOBILE, "Win Mobile" },
            { AgentOSType.OTHERS, "Others" },
        };
    }
}
