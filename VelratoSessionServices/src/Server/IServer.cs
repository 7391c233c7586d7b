using System.ServiceModel;

namespace Velrato.Server
{
    public interface IServer
    {
        void Start();

        void Stop();
    }
}

namespace Velrato.Server.Interfaces
{
    /// <summary>
    /// The contract between WcfBasedClient and WcfBasedServer: a request and its answer travel
    /// BinaryFormatter-serialized; a failure comes back as a fault whose detail is its message.
    /// </summary>
    [ServiceContract]
    public interface IRequestHandlerService
    {
        [OperationContract]
        [FaultContract(typeof(string))]
        byte[] Process(string clientId, byte[] request);
    }
}
