using System;

namespace Velrato.Diagnostics.Interfaces
{
    public static class Logger
    {
        public static void WriteInformation(string message)
        {
            Console.WriteLine(message);
        }

        public static void WriteDebug(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }

    public static class Check
    {
        /// <summary>
        /// Throws an exception whose Message is exactly the given message when the condition is
        /// false.
        /// </summary>
        public static void AssertException(bool condition, string message)
        {
            if (!condition)
            {
                throw new Exception(message);
            }
        }

        public static void ArgumentNotNull(object argument, string name)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}

namespace Utils
{
    public interface IIdentifiable
    {
        string Id { get; set; }
    }
}

namespace Velrato.Services.Interfaces
{
    /// <summary>
    /// The name most services derive from; the behaviour is ServiceAbs's.
    /// </summary>
    [Serializable]
    public class Service : Velrato.Services.ServiceAbs
    {
    }
}

namespace Velrato.Services
{
    public interface ServiceIfc
    {
    }
}
