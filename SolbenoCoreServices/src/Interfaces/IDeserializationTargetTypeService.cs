using System;

namespace Solbeno.Core.Services.Interfaces
{
    /// <summary>
    /// Records the type a received object is wanted as, before the client chain processes it.
    /// </summary>
    public interface IDeserializationSetTargetTypeService
    {
        void SetTargetType(Type targetType);
    }

    /// <summary>
    /// Reads the type recorded through <see cref="IDeserializationSetTargetTypeService"/>.
    /// </summary>
    public interface IDeserializationGetTargetTypeService
    {
        Type GetTargetType();
    }
}
