/*
 * An empty serializable struct with no fields.
 */
using System;

namespace InterLinq.Test
{
    [Serializable]
    public struct TestSerialiableStruct
    {
    }
}
