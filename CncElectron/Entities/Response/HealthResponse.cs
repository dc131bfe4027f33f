/*
 * An empty subclass of BaseResponse, so a health reply carries only the base response's fields.
 */
using ClientCore;

namespace CncElectron.Entities.Response
{
    public class HealthResponse : BaseResponse
    {
    }
}
