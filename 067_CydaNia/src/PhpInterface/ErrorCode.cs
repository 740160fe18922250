// Written from its caller (Connect/GetToken/CheckUserPermission): the codes Connect gives back.
namespace PhpInterface
{
    public enum ErrorCode { VELNENOR_CONNECT_ERROR_01 = 1, VELNENOR_CONNECT_ERROR_02 = 2 }
}
