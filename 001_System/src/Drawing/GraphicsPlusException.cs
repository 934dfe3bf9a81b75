/*
 * Exception carrying the native graphics status code that caused it, alongside the usual optional
 * message and inner exception. Status can be set only through the constructors.
 */
namespace System.Drawing
{
    public class GraphicsPlusException : Exception
    {
        public GraphicsPlusException(GraphicsStatus status)
        {
            Status = status;
        }

        public GraphicsPlusException(GraphicsStatus status, string message)
            : base(message)
        {
            Status = status;
        }

        public GraphicsPlusException(GraphicsStatus status, string message, Exception innerException)
            : base(message, innerException)
        {
            Status = status;
        }

        public GraphicsStatus Status { get; private set; }
    }
}
