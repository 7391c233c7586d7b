using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Client;
using InterLinq;
using InterLinq.Client;
using InterLinq.Objects;
using InterLinq.Views;
using Shared;
using Shared.DataObjects;
using Solbeno.Services.Interfaces;
using Velrato.Client.Interfaces;
using Velrato.Core.Interfaces;
using Velrato.Server;

namespace Tests
{
    /// <summary>
    /// Views over objects of this process, and views made by a query's projection on the server.
    /// </summary>
    [TestClass]
    public class ViewTests
    {
        private const string Address = "net.tcp://localhost:9883/InterLinqService";

        [TestMethod]
        public void ATypedViewReadsAndWritesBothObjectsOfItsView()
        {
            Car car = new Car { Name = "Golf" };
            Person person = new Person { Name = "Anna" };
            CarsAndtheirOwnerView view = new GenericView(new InternalData(car, "Name as CarName"), new InternalData(person, "Name as PersonName"))
                .AsTypedView<CarsAndtheirOwnerView>();

            Assert.AreEqual("Golf/Anna", view.CarName + "/" + view.PersonName);
            view.CarName = "Polo";
            view.PersonName = "Bert";
            Assert.AreEqual("Polo/Bert", car.Name + "/" + person.Name);
        }

        [TestMethod]
        public void AReadOnlyViewAndAViewOverANonSolbenoObjectRefuseWrites()
        {
            GenericView readOnlyView = new GenericView(new InternalData(new Car { Name = "Golf" }, "Name as CarName")).AsReadOnly();
            GenericView cookieView = new GenericView(new InternalData(new Cookie("Golf", "1"), "Name as CarName"));

            Assert.ThrowsException<NotSupportedException>(() => readOnlyView.SetValue("CarName", "Polo"));
            Assert.ThrowsException<NotSupportedException>(() => cookieView.SetValue("CarName", "Polo"));
        }

        /// <summary>
        /// 001's join: each car with its owner (the car without one drops out); reversing the car
        /// names through the typed views and submitting renames the server's cars.
        /// </summary>
        [TestMethod]
        public void AJoinedViewEditedAndSubmittedRenamesTheCarsOnTheServer()
        {
            var data = new Dictionary<Type, IList>
                {
                    { typeof(Person), new List<Person> { new Person { Name = "Anna" }, new Person { Name = "Bert" } } },
                    { typeof(Car), new List<Car> { new Car { Name = "Golf", OwnedByPerson = "Anna" }, new Car { Name = "Polo", OwnedByPerson = "Bert" }, new Car { Name = "Mini", OwnedByPerson = "Zoe" } } }
                };
            var queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(data));
            IServer server = InterLinqServer.GetVelratoServerForInterLinq(queryHandler, queryHandler,
                "RequestHandlerConfiguration.Server.Internal.xml", "RequestHandlerConfiguration.Server.Application.xml", Address);
            server.Start();
            try
            {
                IClient client;
                ClientContext context;
                IServiceLocatorService serviceLocator;
                InterLinqClientFactory.CreateVelratoClientForInterlinq("RequestHandlerConfiguration.Client.xml", "LINQServicesFull.Profile.Server.xml", "LINQServicesFull.Profile.Client.xml",
                    "View client " + Guid.NewGuid(), Address, out client, out context, out serviceLocator);

                IEnumerable<CarsAndtheirOwnerView> views = context.GetData<Car>().Join(context.GetData<Person>(), c => c.OwnedByPerson, p => p.Name,
                    (c, p) => new GenericView(new InternalData(c, "Name as CarName"), new InternalData(p, "Name as PersonName"))).ToArray()
                    .AsTypedCollectionOf<CarsAndtheirOwnerView>();
                CollectionAssert.AreEquivalent(new[] { "Golf/Anna", "Polo/Bert" }, views.Select(v => v.CarName + "/" + v.PersonName).ToArray());

                foreach (CarsAndtheirOwnerView view in views)
                {
                    view.CarName = new string(view.CarName.Reverse().ToArray());
                }
                serviceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

                CollectionAssert.AreEquivalent(new[] { "floG", "oloP", "Mini" }, ((List<Car>)data[typeof(Car)]).Select(c => c.Name).ToArray());
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
