namespace InterLinq.Test
{
    /// <summary>
    /// A struct without the Serializable attribute.
    /// </summary>
    public struct TestNormalStruct
    {
    }
}
