using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership
{
  /// <summary>
  /// Escaping helpers for LDAP search filters and distinguished names.
  /// </summary>
  public class LdapHelper
  {

    /// <summary>
    /// 檢查 LDAP 搜尋字串中的保留字元, 若有則進行編碼
    /// </summary>
    /// <param name="userInput">The original string</param>
    /// <returns>Encoded string</returns>
    public static string EscapeLdapFilter(
      string userInput)
    {
      if (String.IsNullOrEmpty(userInput))
        return userInput;
      // Avoid all strings including special words
      // Be sure to do the backslash first!
      string value = (string)userInput.Clone();
      // The backslash is first in the table so that backslashes introduced by later replacements
      // are not escaped again.
      for (int i = 0; i < ldapFilterEscapeSequence.Length; i++)
      {
        if (value.IndexOf(ldapFilterEscapeSequence[i]) != -1)
          value = value.Replace(new string(ldapFilterEscapeSequence[i], 1), ldapFilterEscapeSequenceCharacter[i]);
      }
      return value;
    }

    /// <summary>
    /// 檢查 LDAP DN 字串中的保留字元, 若有則進行編碼
    /// </summary>
    /// <param name="userInput">The original string</param>
    /// <returns>Encoded string</returns>
    public static string EscapeLdapDN(
      string userInput)
    {
      if (String.IsNullOrEmpty(userInput))
        return userInput;
      // Avoid all strings including special words
      // Be sure to do the backslash first!
      string value = (string)userInput.Clone();
      // The backslash is handled first here too, so escapes added for the other characters stay
      // single.
      for (int i = 0; i < ldapDnEscapeSequence.Length; i++)
      {
        if (value.IndexOf(ldapDnEscapeSequence[i]) != -1)
          value = value.Replace(new string(ldapDnEscapeSequence[i], 1), "\\" + ldapDnEscapeSequence[i]);
      }
      return value;
    }

    public static string RemoveFolderEscapeChar(string userInput)
    {
      // Replaces "\\\\" after the other pairs so that a sequence such as "\\\\," is not reduced
      // twice.
      return userInput
          .Replace("\\#", "#")
          .Replace("\\+", "+")
          .Replace("\\\"", "\"")
          .Replace("\\<", "<")
          .Replace("\\>", ">")
          .Replace("\\;", ";")
          .Replace("\\,", ",")
          .Replace("\\=", "=")
          .Replace("\\ ", " ")
          .Replace("\\\\", "\\");
    }


    /// <summary>
    /// Must stay index-aligned with ldapFilterEscapeSequenceCharacter: each character maps to its
    /// hex escape at the same position.
    /// </summary>
    private static char[] ldapFilterEscapeSequence = { '\\', '*', '(', ')', '\0', '/' };
    private static string[] ldapFilterEscapeSequenceCharacter =
        { @"\5c", @"\2a", @"\28", @"\29", @"\00", @"\2f" };

    /// <summary>
    /// DN escaping only adds a backslash before each character. Leading "#" and leading or trailing
    /// spaces are not handled.
    /// </summary>
    private static char[] ldapDnEscapeSequence = { '\\', ',', '+', '"', '<', '>', ';' };


  }
}
