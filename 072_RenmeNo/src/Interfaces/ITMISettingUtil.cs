/*
 * Contract for setting helpers that add an address and port to a host, compose a host ID, encrypt
 * a password and register a product.
 */
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface ITMISettingUtil
    {
        Adapter BRAVIBEXSetting_MR_addAddrToHost(string Addr, int Port);
        Adapter BRAVIBEXSetting_MR_composeHostID(string UpperLayerHostID, string ProxyHost, string Host);
        Adapter BRAVIBEXSetting_DM_Encrypt(string szPwd);
        AdapterBase BRAVIBEXSetting_BRAVIBEX_CfgRegister(string ProductID);
    }
}
