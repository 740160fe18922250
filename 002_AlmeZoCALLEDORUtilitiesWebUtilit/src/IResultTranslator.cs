namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /*
     * This interface defines how to display the result for specific language. 
     * stick with UIMeta. ID is from the UImeta, and value is diplayed in UI.
     * 
     */
    public interface IResultTranslator
    {
        string GetViewDisplayNameById(string viewId);
        string GetFieldDisplayNameById(string fieldId);
        string GetValueDisplayNameById(string valueId);
        string GetValueDisplayNameByValue(string fieldId, string name);
        string GetCategoryDisplayNameById(string cateId);
        string GetDataviewDisplayNameById(string strDataViewID);
        string GetTimeRangeDisplayNameById(string strTimeRangeID);
        string GetProductTypeDisplayNameById(string strProductType);
        string GetOperatorDisplayNameById(string strOpID);
        string GetValidatorMessage(string strMessageID);
        
        //Check if the field need to be translated.
        bool IsTranslatableField(string fieldId);
    }

}
