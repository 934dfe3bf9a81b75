namespace SELVEREN.GIS.Positioning
{
    public enum Direction
    {
        /// <summary>
        /// North
        /// </summary>
        North,

        /// <summary>
        /// East
        /// </summary>
        East,

        /// <summary>
        /// South
        /// </summary>
        South,

        /// <summary>
        /// West
        /// </summary>
        West,

        /// <summary>
        /// Unknown, probably error
        /// </summary>
        Unknown
    }
}
