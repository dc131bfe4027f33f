/*
 * Map detail under a separate name, adding no members of its own.
 */
namespace CncElectron.Entities.Response
{
    public class UseMapInfo : MapDetail
    {
    }
}
