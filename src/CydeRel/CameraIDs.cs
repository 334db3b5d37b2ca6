namespace CydeRel
{
    /// <summary>
    /// Camera ids as CalibrationSystem reads them from the samples: 1 and 2 are the inboard cameras.
    /// </summary>
    internal enum InboardCameraID
    {
        RightInboardCameraID = 1,
        LeftInboardCameraID = 2
    }

    /// <summary>
    /// 0 and 3 are the outboard pair; the middle outboard camera is the pair's other end, 3.
    /// </summary>
    internal enum OutboardCameraID
    {
        LeftOutboardCameraID = 0,
        RightOutboardCameraID = 3,
        MiddleOutboardCameraID = RightOutboardCameraID
    }
}
