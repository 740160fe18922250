using System;
using RenmeNo.Enums;
using static RenmeNo.Enums.CustomActionProperty;

namespace RenmeNo.Attributes
{
    /// <summary>
    /// Dialog 要copy InitPorpertyNode
    /// </summary>
    /// 從這繼承的屬性上會有一個CopyToInitPorpertyNode
    /// [DialogCopyProperties(new string[] { PropertyEnum.TMWRS_HOSTPLUGINSERVICEPORT_DEFAULT_VALUE })]  
    /// 代表會複製TMWRS_HOSTPLUGINSERVICEPORT_DEFAULT_VALUE 在xml中兩個property node
    /// (lebel= "{TMWRS_HOSTPLUGINSERVICEPORT_DEFAULT_VALUE}"、 name="{TMWRS_HOSTPLUGINSERVICEPORT_DEFAULT_VALUE}"與它原本的值
    /// <!--TMWRS_HOSTPLUGINSERVICEPORT_DEFAULT_VALUE-->  
    /// <Property Id="TMWRS_HOSTPLUGINSERVICEPORT_DEFAULT_VALUE" Hidden="yes" Value="18181"/>  
    /// <Property Id="{TMWRS_HOSTPLUGINSERVICEPORT_DEFAULT_VALUE}" Secure="yes" Hidden="yes" Value="18181"/>
    /// <Property Id="{TMWRS_HOSTPLUGINSERVICEPORT_DEFAULT_VALUE}" Secure="yes" Value="18181"/>  
    /// 
    /// 再拿[Dialog]將xml中<Value="18181"/> 改成 Value="{TMWRS_HOSTPLUGINSERVICEPORT_DEFAULT_VALUE}"
    /// [Dialog("ServerConfig", 50, 40, 700, 20, "LeftScroll", "->",
    /// "", "DlgName:.\\UI\\TEXT\\UI.ini", "#ServerConfig_MasterServerSelectTitle",
    /// "#ServerConfig_ServerSelectSubTitle", "DlgName:.\\UI\\TEXT\\UI.ini", "","")]
    /// </summary>
    /// 其實把該屬性的值copy過去 value 第二個節點所對應的 value就等於是會是預設值
    [System.AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class DialogCopyPropertiesAttribute : Attribute
    {
        /// <summary>
        /// Each listed property gets its copied property nodes, and the Dialog attribute then
        /// points the second node's value at the braced name, so the copied value acts as the
        /// default.
        /// </summary>
        public PropertyEnum[] CopyToInitPorpertyNode { get; set; }

        /// <summary>
        /// The array is kept by reference, not copied; an empty array means nothing is copied.
        /// </summary>
        public DialogCopyPropertiesAttribute(PropertyEnum[] array)
        {
            this.CopyToInitPorpertyNode = array;
        }
    }
}
