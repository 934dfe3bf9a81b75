using System;

namespace SELVEREN.Common.Units
{
    /// <summary>
    /// Exposed during FindUnit.  Allows us to set the value in this property to determine what the value is.
    /// Normally, this Unit will just be the value that the FindUnit function has determined.
    /// </summary>
    public class FindUnitEventArgs : EventArgs
    {
        private readonly string _unitName;

        public FindUnitEventArgs(string unitName)
        {
            _unitName = unitName;
        }

        public Unit Unit { get; set; }

        public string UnitName
        {
            get { return _unitName; }
        }
    }
}
