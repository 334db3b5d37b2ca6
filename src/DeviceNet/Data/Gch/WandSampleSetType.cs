namespace DeviceNet.Data.Gch
{
    /// <summary>
    /// Which floor wand a process floor wand request captures, sent as its uint payload.
    /// </summary>
    internal enum WandSampleSetType : uint
    {
        ZeroAzimuth = 0,
        Orthogonal = 1
    }
}
