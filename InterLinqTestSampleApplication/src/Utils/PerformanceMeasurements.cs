namespace Utils
{
    /// <summary>
    /// Taken by a test that measures its run; it holds no readings yet.
    /// </summary>
    public class PerformanceMeasurements
    {
    }
}
