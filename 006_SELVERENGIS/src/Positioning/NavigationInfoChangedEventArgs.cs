namespace SELVEREN.GIS.Positioning
{
    using System;

    /// <summary>
    /// Provides data for the <see cref="Navigate.NavigationInfoChanged"/> event.
    /// </summary>
    public class NavigationInfoChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationInfoChangedEventArgs"/> class.
        /// </summary>
        /// <param name="navigationInfo">The navigation information.</param>
        public NavigationInfoChangedEventArgs(NavigationInfo navigationInfo)
        {
            NavigationInfo = navigationInfo;
        }
        /// <summary>
        /// Navigation to information.
        /// </summary>
        public NavigationInfo NavigationInfo { get; private set; }
    }
}
