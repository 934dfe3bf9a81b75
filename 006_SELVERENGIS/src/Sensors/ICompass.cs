/*
 * A compass that the Navigator reads for the course when the GNSS speed is too low to give one.
 */
namespace SELVEREN.Sensors
{
    public interface ICompass
    {
        /// <summary>
        /// Gets the best available heading in degrees from true north, or null when there is none.
        /// </summary>
        double? BestHeading { get; }
    }
}
