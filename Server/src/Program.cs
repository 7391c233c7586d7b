using System;
using System.Collections;
using System.Collections.Generic;
using Velrato.Diagnostics.Interfaces;
using Velrato.Server;
using Shared;
using Shared.DataObjects;
using InterLinq;
using InterLinq.Objects;

namespace Server
{
    public class Program
    {
        private static void Main()
        {
            Logger.WriteInformation("Start server");

            try
            {
                IServer server = CreateServer(WcfBasedServer.DefaultAddress);

                server.Start();

                // Runs until Enter is pressed; each client gets its own engine meanwhile.
                Logger.WriteInformation("Press Enter to stop the server");
                Console.ReadLine();

                server.Stop();
                Logger.WriteInformation("Server stopped");
            }
            catch (Exception e)
            {
                Logger.WriteInformation(e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// A few persons and the cars they own, one car owned by a person who is not among them;
        /// every client's engine works on these objects. The handler files and the profiles the
        /// clients name are read from the working folder. The server is returned unstarted.
        /// </summary>
        public static IServer CreateServer(string address)
        {
            Dictionary<Type, IList> data = new Dictionary<Type, IList>();
            data.Add(typeof(Person), new List<Person>
                {
                    new Person { Name = "Alice" },
                    new Person { Name = "Bob" },
                    new Person { Name = "Carol" }
                });
            data.Add(typeof(Car), new List<Car>
                {
                    new Car { Name = "Beetle", OwnedByPerson = "Alice" },
                    new Car { Name = "Golf", OwnedByPerson = "Bob" },
                    new Car { Name = "Polo", OwnedByPerson = "Carol" },
                    new Car { Name = "Mini", OwnedByPerson = "Dave" }
                });

            ObjectQueryHandler queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(data));

            return InterLinqServer.GetVelratoServerForInterLinq(queryHandler, queryHandler,
                "RequestHandlerConfiguration.Server.Internal.xml", "RequestHandlerConfiguration.Server.Application.xml",
                address);
        }
    }
}
