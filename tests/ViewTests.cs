/*
 * Tests that a view built from source objects and "Name as Alias" mappings exposes each object's
 * property under its alias. Through a typed view, reads and writes pass to those objects
 * themselves. Writes throw NotSupportedException when the view is made read-only or is built over
 * a System.Net.Cookie.
 */
using System;
using System.Net;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Client;
using InterLinq.Views;
using Shared.DataObjects;

namespace Tests
{
    /// <summary>
    /// Views over objects of this process, and views made by a query's projection on the server.
    /// </summary>
    [TestClass]
    public class ViewTests
    {
        [TestMethod]
        public void ATypedViewReadsAndWritesBothObjectsOfItsView()
        {
            Car car = new Car { Name = "Golf" };
            Person person = new Person { Name = "Anna" };
            // Both aliases map to a property called Name, so CarName and PersonName must each
            // reach only their own source object.
            CarsAndtheirOwnerView view = new GenericView(new InternalData(car, "Name as CarName"), new InternalData(person, "Name as PersonName"))
                .AsTypedView<CarsAndtheirOwnerView>();

            Assert.AreEqual("Golf/Anna", view.CarName + "/" + view.PersonName);
            view.CarName = "Polo";
            view.PersonName = "Bert";
            // The new names show up on car and person themselves, so the view wrote through to the
            // originals.
            Assert.AreEqual("Polo/Bert", car.Name + "/" + person.Name);
        }

        [TestMethod]
        public void AReadOnlyViewAndAViewOverANonSolbenoObjectRefuseWrites()
        {
            GenericView readOnlyView = new GenericView(new InternalData(new Car { Name = "Golf" }, "Name as CarName")).AsReadOnly();
            // Cookie also has a Name property, so the alias resolves as it does for Car; only the
            // kind of source object differs from the writable case.
            GenericView cookieView = new GenericView(new InternalData(new Cookie("Golf", "1"), "Name as CarName"));

            Assert.ThrowsException<NotSupportedException>(() => readOnlyView.SetValue("CarName", "Polo"));
            Assert.ThrowsException<NotSupportedException>(() => cookieView.SetValue("CarName", "Polo"));
        }
    }
}
