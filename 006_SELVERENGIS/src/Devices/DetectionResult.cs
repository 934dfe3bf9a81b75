/*
 * Detection outcomes; only Success means it worked, and Timeout is the zero default.
 */
namespace SELVEREN.GIS.Devices
{
    public enum DetectionResult
    {
        Timeout = 0,
        ConnectionFail = 1,
        ErrorOut = 2,
        Success = 3,
    }
}
