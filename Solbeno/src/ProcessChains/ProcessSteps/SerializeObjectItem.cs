/*
 * Accepts any non-null object and passes it on unchanged, typed as object.
 */
using Solbeno.Services.Interfaces;

namespace Solbeno.ProcessChains.ProcessSteps
{
    public class SerializeObjectItem : SerializeObject<object>
    {
    }
}
