/*
 * Accepts any IEnumerable input and passes it on unchanged, typed as IEnumerable.
 */
using System.Collections;
using Velrato.Services.Interfaces;
using Solbeno.Services.Interfaces;

namespace Solbeno.ProcessChains.ProcessSteps
{
    public class SerializeObjectCollection : SerializeObject<IEnumerable>
    {
    }
}
