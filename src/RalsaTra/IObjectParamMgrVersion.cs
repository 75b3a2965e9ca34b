/*
 * Declares a contract for reporting an integer version number.
 */
namespace RalsaTra
{
    public interface IObjectParamMgrVersion
    {
        int GetVersion();
    }
}
