using System;

namespace InterLinq.Test
{
    /// <summary>
    /// What products and orders have in common: an identity and a name.
    /// </summary>
    public interface IBase
    {
        Guid Id { get; }

        string Name { get; set; }
    }
}
