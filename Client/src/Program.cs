/*
 * Runs a console client demo. One factory call builds the request client, the query context and
 * the service locator, and then the client authenticates. It queries cars and persons and logs
 * them. It joins them into typed car-owner views, edits the views and submits the changes. A
 * multiply request then goes to the server, and the same request is handled again locally after a
 * client-side handler is added. Any exception is logged with its stack trace, and the console
 * waits for input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velrato.Client.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Shared;
using Shared.DataObjects;
using Shared.Handler;
using Velrato.Core;
using Velrato.Core.Interfaces;
using InterLinq.Views;
using Solbeno.Services.Interfaces;
using Velrato.Security.UserPassword.Interfaces;
using InterLinq.Client;

namespace Client
{
    internal class Program
    {
        [STAThread]
        private static void Main()
        {
            Logger.WriteInformation("Start client");

            try
            {
                IClient client;
                ClientContext interLinqContext;
                IServiceLocatorService serviceLocatorService;

                // The three out values feed every later step. The random GUID gives each run a
                // different client name.
                InterLinqClientFactory.CreateVelratoClientForInterlinq("RequestHandlerConfiguration.Client.xml",
                    "LINQServicesFull.Profile.Server.xml", "LINQServicesFull.Profile.Client.xml",
                    "Client with id:" + Guid.NewGuid(),
                    "net.tcp://localhost:9876/InterLinqService", out client, out interLinqContext, out serviceLocatorService);

                // autheticate Client Side
                serviceLocatorService.GetRegisteredService<IUsernamePasswordAuthenticationService>().
                   Authenticate("Administrator", "<password>");


                IQueryable<Person> personsEx1 = from person in interLinqContext.GetData<Person>() select person;
                IQueryable<Car> carsEx1 = from car in interLinqContext.GetData<Car>() select car;
                foreach (Person person in personsEx1)
                {
                    Logger.WriteInformation(person.Name);
                }
                foreach (Car car in carsEx1)
                {
                    Logger.WriteInformation(car.Name);
                }

                // The join matches Car.OwnedByPerson against Person.Name, so a car whose owner
                // string names no person yields no view. Both Name fields are aliased to CarName
                // and PersonName, the keys the typed view's properties read. ToArray runs the
                // query once before wrapping, so both loops below walk the same views.
                IEnumerable<CarsAndtheirOwnerView> carsAndOwnersEx1 = interLinqContext.GetData<Car>().
                                                                                 Join(interLinqContext.GetData<Person>(),
                                                                                   c => c.OwnedByPerson,
                                                                                   p => p.Name, (c, p) => new GenericView(new InternalData(c, "Name as CarName"), new InternalData(p, "Name as PersonName"))).ToArray()
                            .AsTypedCollectionOf<CarsAndtheirOwnerView>();

                foreach (CarsAndtheirOwnerView view in carsAndOwnersEx1)
                {
                    Logger.WriteInformation(view.CarName + " is owned by " + view.PersonName);
                }

                foreach (CarsAndtheirOwnerView view in carsAndOwnersEx1)
                {
                    // Reversing each name, for example "Golf" to "floG", writes through the view's
                    // setter before SubmitChanges is called.
                    view.CarName = new string(view.CarName.ToCharArray().Reverse().ToArray());
                }

                // go through service
                serviceLocatorService.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

                MultiplyRequest request = new MultiplyRequest() { Number1 = 100, Number2 = 200 };

                double result = Convert.ToDouble(client.Process(request));

                Console.WriteLine("result of the server for: 100 * 200 is :" + result);


                // Add additional handler on client -> handles the same request locally
                serviceLocatorService.GetRegisteredService<IAddRequestHandlerService>().AddAddionalHandler(new MultiplyRequestHandler());

                MultiplyRequest request2 = new MultiplyRequest() { Number1 = 100, Number2 = 200 };

                // This call comes after the local handler is added, so the same request type is
                // processed on the client instead of the server.
                double result2 = Convert.ToDouble(client.ProcessLocal(request2));

                Console.WriteLine("result of the client for: 100 * 200 is also: " + result2);

                new CloseDialog("Client").ShowDialog();

            }
            catch (Exception e)
            {
                Logger.WriteDebug(e.Message + " " + e.StackTrace);
                // Blocks until Enter so the logged failure can be read before the process exits.
                Console.ReadLine();
            }
        }
    }
}
