/*
 * Bit flags that classify a feature file. The values are powers of two, so they can be combined.
 */
using System;

namespace SELVEREN.GnssNav.Core.Data
{
    [Flags]
    public enum FeatureFileType
    {
        Directory = 1,
        MultiFeatureFile = 2,
        SingleFeatureFile = 4,
        NoValidFeatures = 8,
        InvalidFormat = 16,
        LargeFile = 32
    }
}
