namespace Core.Utility.CommandUtil.Util.Interface
{
    using System.Collections.Generic;
    using Core.Common.CommonDefinition.Paramter;

    /// <summary>
    /// Declares a bulk clean-and-update of stored page notifications and a query for them by a
    /// key-value dictionary.
    /// </summary>
    public interface IPageNotificationUtil
    {
        void CleanAndBulkUpdatePageNotification(List<ParmDictionary> notifications);

        List<ParmDictionary> GetPageNotification(ParmDictionary queryKVP);
    }
}
