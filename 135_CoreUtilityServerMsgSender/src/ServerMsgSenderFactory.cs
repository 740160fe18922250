/*
 * Static factory that hands out one message sender per sender kind. Each Create method returns the
 * instance registered through the matching Set method. If none is registered, it builds a new
 * sender on every call. Passing null to a Set method brings back the new-instance-per-call
 * behaviour.
 */
using Core.Utility.ServerMsgSender.Interface;

namespace Core.Utility.ServerMsgSender {
  public class ServerMsgSenderFactory {
    /// <summary>
    /// Each field holds the instance registered through its Set method and is null until one is
    /// set.
    /// </summary>
    private static IServerMsgSender m_defaultMsgSender = null;
    private static IServerMsgSender m_defaultCmMsgSender = null;
    private static IServerMsgSender m_traditionalCmMsgSender = null;
    private static IServerMsgSender m_strReturnCodeCmMsgSender = null;
    private static IServerMsgSender m_quickScanWordSuggestionMsgSender = null;

    public static IServerMsgSender CreateDefaultMsgSender() {
      if (m_defaultMsgSender != null)
        return m_defaultMsgSender;

      // A new sender is returned on every call and is not stored in the field, so two calls give
      // two separate objects.
      return new DefaultMsgSender();
    }

    /// <summary>
    /// The registered sender is shared by every later caller of the matching Create method.
    /// </summary>
    public static void SetDefaultMsgSender(IServerMsgSender defaultMsgSender) {
      m_defaultMsgSender = defaultMsgSender;
    }

    public static IServerMsgSender CreateDefaultCmMsgSender() {
      if (m_defaultCmMsgSender != null)
        return m_defaultCmMsgSender;

      return new DefaultCmMsgSender();
    }

    public static void SetDefaultCmMsgSender(IServerMsgSender defaultCmMsgSender) {
      m_defaultCmMsgSender = defaultCmMsgSender;
    }

    public static IServerMsgSender CreateTraditionalCmMsgSender() {
      if (m_traditionalCmMsgSender != null)
        return m_traditionalCmMsgSender;

      return new TraditionalCmMsgSender();
    }

    public static void SetTraditionalCmMsgSender(IServerMsgSender traditionalCmMsgSender) {
      m_traditionalCmMsgSender = traditionalCmMsgSender;
    }

    public static IServerMsgSender CreateStrReturnCodeCmMsgSender() {
      if (m_strReturnCodeCmMsgSender != null)
        return m_strReturnCodeCmMsgSender;

      return new StrReturnCodeCmMsgSender();
    }

    public static void SetStrReturnCodeCmMsgSender(IServerMsgSender strReturnCodeCmMsgSender) {
      m_strReturnCodeCmMsgSender = strReturnCodeCmMsgSender;
    }

    public static IServerMsgSender CreateQuickScanWordSuggestionMsgSender() {
      if (m_quickScanWordSuggestionMsgSender != null)
        return m_quickScanWordSuggestionMsgSender;

      return new QuickScanWordSuggestionMsgSender();
    }

    public static void SetQuickScanWordSuggestionMsgSender(IServerMsgSender quickScanWordSuggestionMsgSender) {
      m_quickScanWordSuggestionMsgSender = quickScanWordSuggestionMsgSender;
    }
  }
}
