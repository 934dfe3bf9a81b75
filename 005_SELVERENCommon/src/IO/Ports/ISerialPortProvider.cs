/*
 * Supplies ISerialPort instances, optionally with the traditional event style.
 */
namespace SELVEREN.Common.IO.Ports
{
	public interface ISerialPortProvider
	{
		ISerialPort GetPort();

		ISerialPort GetPort(bool useTraditionalEvents);
	}
}
