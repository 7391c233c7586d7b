/*
 * Integration tests of client-side change tracking against one server. They cover submits that
 * other clients see after a refresh, inserts and deletes, edits to loaded lists, field-level
 * changes on plain objects, version conflicts and their handler, the new-version check, changes
 * deposited by id, and two metadata stores. Clients come from Connect, which gives each one its
 * own session, and results are read through a fresh connection or a refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using InterLinq;
using InterLinq.Client;
using InterLinq.Objects;
using Shared;
using Solbeno.Services.Interfaces;
using Velrato.Client.Interfaces;
using Velrato.Core.Interfaces;
using Velrato.Server;

namespace Solbeno.Test
{
    /// <summary>
    /// Reads and writes its properties through the base class's named values. The tests expect each
    /// set to be tracked as a change and the values to reach the server.
    /// </summary>
    [Serializable]
    public class TrackedOrder : SolbenoApplicationObject
    {
        public string Name
        {
            get { return GetValue<string>("Name"); }
            set { SetValue("Name", value); }
        }

        public IList<TrackedPosition> Positions
        {
            get { return GetValue<IList<TrackedPosition>>("Positions"); }
            set { SetValue("Positions", value); }
        }
    }

    [Serializable]
    public class TrackedPosition : SolbenoApplicationObject
    {
        /// <summary>
        /// A position whose Count was never set reads and persists as 0, which the list test relies
        /// on.
        /// </summary>
        public int Count
        {
            get { return GetValue<int>("Count"); }
            set { SetValue("Count", value); }
        }
    }

    /// <summary>A plain object with an identity, whose changes are found by its original field values.</summary>
    [Serializable]
    public class Note : Utils.IIdentifiable
    {
        /// <summary>
        /// A delete finds the stored note by this Id.
        /// </summary>
        public string Id { get; set; }
        public string Title;
        public string Text;
        public List<string> Tags;
    }

    /// <summary>
    /// Two clients against one server over two orders ("First" with positions 1 and 2, "Second"),
    /// kept under the interface and queried by their class; every test gets a fresh server.
    /// </summary>
    [TestClass]
    public class SolbenoTests
    {
        private const string Address = "net.tcp://localhost:9883/SolbenoTests";
        /// <summary>
        /// The message a submit made over a newer server version fails with, as it arrives from the
        /// server's fault.
        /// </summary>
        private const string VersionConflict = "Version Conflict! Can not update object.";

        private IServer m_server;
        /// <summary>
        /// Kept so that tests can use its Id and version directly, and so the metadata stores have
        /// an object to key on.
        /// </summary>
        private TrackedOrder m_first;

        [TestInitialize]
        public void StartServer()
        {
            // New objects for each test, so changes made by one test never reach another.
            m_first = new TrackedOrder { Name = "First", Positions = new List<TrackedPosition> { new TrackedPosition { Count = 1 }, new TrackedPosition { Count = 2 } } };
            var data = new Dictionary<Type, IList>
                {
                    { typeof(ISolbenoApplicationObject), new List<ISolbenoApplicationObject> { m_first, new TrackedOrder { Name = "Second", Positions = new List<TrackedPosition>() } } },
                    { typeof(Note), new List<Note> { new Note { Id = "Note", Title = "Title", Text = "Text" } } }
                };
            var queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(data));
            m_server = InterLinqServer.GetVelratoServerForInterLinq(queryHandler, queryHandler,
                "RequestHandlerConfiguration.Server.Internal.xml", "RequestHandlerConfiguration.Server.Application.xml", Address);
            m_server.Start();
        }

        [TestCleanup]
        public void StopServer()
        {
            m_server.Stop();
        }

        /// <summary>
        /// Every call makes a client id with a new Guid, so each context gets its own server
        /// session and change tracking.
        /// </summary>
        private static ClientContext Connect(out IServiceLocatorService serviceLocator)
        {
            IClient client;
            ClientContext context;
            InterLinqClientFactory.CreateVelratoClientForInterlinq("RequestHandlerConfiguration.Client.xml", "LINQServicesFull.Profile.Server.xml", "LINQServicesFull.Profile.Client.xml",
                "Solbeno client " + Guid.NewGuid(), Address, out client, out context, out serviceLocator);
            return context;
        }

        /// <summary>
        /// Like the overload above, but it hands back only the change handler.
        /// </summary>
        private static ClientContext Connect(out IChangeHandlerService changeHandler)
        {
            IServiceLocatorService serviceLocator;
            ClientContext context = Connect(out serviceLocator);
            changeHandler = serviceLocator.GetRegisteredService<IChangeHandlerService>();
            return context;
        }

        [TestMethod]
        public void ASubmittedChangeIsSeenByTheOtherClientAfterRefresh()
        {
            IChangeHandlerService changes1, changes2;
            TrackedOrder order1 = Connect(out changes1).GetData<TrackedOrder>().First();
            TrackedOrder order2 = Connect(out changes2).GetData<TrackedOrder>().First();

            order1.Name = "Changed";
            changes1.SubmitChanges();
            // Client 2 still holds the value it loaded; a submit by another client does not push
            // into that object.
            Assert.AreEqual("First", order2.Name);

            // Refresh reloads the object from the server and picks up the submitted name.
            changes2.Refresh(order2);
            Assert.AreEqual("Changed", order2.Name);
        }

        [TestMethod]
        public void InsertAndDeleteOnSubmitChangeWhatTheOtherClientLoads()
        {
            IChangeHandlerService changes1, changes2;
            ClientContext context1 = Connect(out changes1);
            ClientContext context2 = Connect(out changes2);

            // A query by the derived type, as a refresh makes, before the insert and the delete.
            TrackedOrder first = context1.GetData<TrackedOrder>().First();
            changes1.Refresh(first);
            // The insert and the delete are queued and go in one submit: First is removed and
            // Third ends up after Second.
            changes1.InsertOnSubmit(new TrackedOrder { Name = "Third", Positions = new List<TrackedPosition>() });
            changes1.DeleteOnSubmit(first);
            changes1.SubmitChanges();

            // AreEqual checks order, so the remaining order must come first and the new one after
            // it.
            CollectionAssert.AreEqual(new[] { "Second", "Third" }, context2.GetData<TrackedOrder>().ToArray().Select(o => o.Name).ToArray());
            // The list registered under the interface changed too.
            CollectionAssert.AreEqual(new[] { "Second", "Third" }, context2.GetData<ISolbenoApplicationObject>().ToArray().Select(o => ((TrackedOrder)o).Name).ToArray());
        }

        [TestMethod]
        public void AnElementAddedToAndOneRemovedFromALoadedListArePersisted()
        {
            IChangeHandlerService changes1, changes2;
            TrackedOrder order = Connect(out changes1).GetData<TrackedOrder>().First();

            // Worked from [1, 2]: Add gives [1, 2, 3], RemoveAt(0) gives [2, 3], Insert gives [4,
            // 2, 3] and the indexer gives [4, 5, 3]. The empty position then adds a 0, which
            // matches the expected [4, 5, 3, 0].
            order.Positions.Add(new TrackedPosition { Count = 3 });
            order.Positions.RemoveAt(0);
            order.Positions.Insert(0, new TrackedPosition { Count = 4 });
            order.Positions[1] = new TrackedPosition { Count = 5 };
            // A new element is pending once, also when it holds no values.
            var empty = new TrackedPosition();
            order.Positions.Add(empty);
            // The storage interface exposes the pending objects, and the empty position must
            // already be among them before the submit.
            CollectionAssert.Contains(((IChangeTrackingStorageService)changes1).CurrentDepositedObjectsHaveChanges.ToArray(), empty);
            changes1.SubmitChanges();

            CollectionAssert.AreEqual(new[] { 4, 5, 3, 0 }, Connect(out changes2).GetData<TrackedOrder>().First().Positions.Select(p => p.Count).ToArray());

            // Clearing the whole list is persisted too, so a new client loads zero positions.
            order.Positions.Clear();
            changes1.SubmitChanges();
            Assert.AreEqual(0, Connect(out changes2).GetData<TrackedOrder>().First().Positions.Count);
        }

        [TestMethod]
        public void APlainObjectSendsOnlyTheFieldsChangedOnItAndIsDeletedByItsMappedId()
        {
            IChangeHandlerService changes1, changes2, changes3;
            // ToArray loads the notes, so Single then runs on the client over the loaded array.
            Note note1 = Connect(out changes1).GetData<Note>().ToArray().Single();
            Note note2 = Connect(out changes2).GetData<Note>().ToArray().Single();

            note1.Title = "By client 1";
            changes1.SubmitChanges();
            // Client 2's unchanged Title does not overwrite client 1's, and the new list, which has
            // no identity, travels as the value of its field.
            note2.Text = "By client 2";
            note2.Tags = new List<string> { "Tag" };
            changes2.SubmitChanges();
            // Client 2's Text, once sent, is not sent again over client 1's later one.
            note1.Text = "By client 1";
            changes1.SubmitChanges();
            // Client 2 submits again with nothing new to send, which leaves client 1's Text in
            // place.
            changes2.SubmitChanges();

            // Expected end state: Title from client 1's first submit, Text from its later one, and
            // Tags from client 2.
            Note stored = Connect(out changes3).GetData<Note>().ToArray().Single();
            Assert.AreEqual("By client 1", stored.Title);
            Assert.AreEqual("By client 1", stored.Text);
            CollectionAssert.AreEqual(new[] { "Tag" }, stored.Tags);

            // Deleting the note just loaded leaves none, as Count on a new connection shows.
            changes3.DeleteOnSubmit(stored);
            changes3.SubmitChanges();
            Assert.AreEqual(0, Connect(out changes3).GetData<Note>().Count());
        }

        [TestMethod]
        public void AStaleSubmitThrowsAndTheConflictHandlerResolvesItAtSubmitAndAtRefresh()
        {
            IChangeHandlerService changes1, changes2;
            TrackedOrder order1 = Connect(out changes1).GetData<TrackedOrder>().First();
            TrackedOrder order2 = Connect(out changes2).GetData<TrackedOrder>().First();

            order1.Name = "By client 1";
            changes1.SubmitChanges();
            // Client 1 committed first, so client 2's object is a version behind and its submit
            // has to fail with the conflict message.
            order2.Name = "By client 2";
            try
            {
                changes2.SubmitChanges();
                Assert.Fail("a stale submit must fail");
            }
            catch (Exception ex)
            {
                Assert.AreEqual(VersionConflict, ex.Message);
            }

            // At submit the handler keeps the client's object, so its change goes through.
            var actions = new List<EAction>();
            // The handler receives the action and both versions and picks one: the client's for an
            // update, the server's otherwise. The list records the order in which the actions are
            // raised.
            changes2.ConflictDetectionHandler += delegate(EAction action, object clientVersion, object serverVersion, out object resolvedObject)
            {
                actions.Add(action);
                resolvedObject = action == EAction.Update ? clientVersion : serverVersion;
            };
            changes2.SubmitChanges();
            // After a refresh client 1 sees client 2's name, so the resolved update reached the
            // server.
            changes1.Refresh(order1);
            Assert.AreEqual("By client 2", order1.Name);

            // At a refresh over a local change it takes the server's object.
            order2.Name = "Not submitted";
            changes2.Refresh(order2);
            Assert.AreEqual("By client 2", order2.Name);
            // One call for each conflict: first the update at submit, then the refresh.
            CollectionAssert.AreEqual(new[] { EAction.Update, EAction.Refresh }, actions);
        }

        [TestMethod]
        public void TheNewVersionCheckAnswersBothWays()
        {
            IChangeHandlerService changes1, changes2;
            TrackedOrder order1 = Connect(out changes1).GetData<TrackedOrder>().First();
            TrackedOrder order2 = Connect(out changes2).GetData<TrackedOrder>().First();

            // False while both clients hold the current version; true once the other client's
            // submit has made a newer one.
            Assert.IsFalse(changes2.IsThereaNewVersionAvailableForThisObject(order2));
            order1.Name = "Changed";
            changes1.SubmitChanges();
            Assert.IsTrue(changes2.IsThereaNewVersionAvailableForThisObject(order2));
        }

        [TestMethod]
        public void AChangeDepositedByIdShowsOnTheObjectAsItLoads()
        {
            IServiceLocatorService serviceLocator;
            ClientContext context = Connect(out serviceLocator);

            // The change is deposited under m_first's Id, type and current version, and it shows
            // on the object as this client loads it.
            serviceLocator.GetRegisteredService<IAppliedChangesOnObjectsCollectorService>()
                .DepositeValueChangedByObjectIdEntry("Name", "Deposited", m_first.Id, typeof(TrackedOrder), m_first.GetVersion());

            Assert.AreEqual("Deposited", context.GetData<TrackedOrder>().First().Name);
        }

        [TestMethod]
        public void MetadataStoresMapReadObjectsBackAndStayWritableAfterAWrongTypeRead()
        {
            // Runs the same checks on the transport container's metadata and on a
            // MetadataLocatorRegisterService, which are expected to behave alike.
            foreach (var store in new[] { new Serialisation.ObjectTransportContainer(null, 0, null).TransferedMetadata, new Services.Impl.MetadataLocatorRegisterService("Test") })
            {
                // A read creates the object's entry; the context still maps it back to the object.
                Assert.AreEqual(0, store.GetMetadata<int>(m_first, "Count"));
                // The read returned the default 0 and created an entry for m_first, which the
                // context finds by the object and which holds no values.
                Assert.AreEqual(0, store.GetMetadataContext()[m_first].Count);

                store.SetMetadata(m_first, "Count", 1);
                // Reading the int stored under Count as long throws InvalidCastException, with or
                // without a default, instead of converting the value.
                Assert.ThrowsExactly<InvalidCastException>(() => store.GetMetadata<long>(m_first, "Count"));
                Assert.ThrowsExactly<InvalidCastException>(() => store.GetMetadata<long>(m_first, "Count", 0L));
                // After the failed reads the store still takes a new value, and a read with a
                // default returns it: 2.
                store.SetMetadata(m_first, "Count", 2);
                Assert.AreEqual(2, store.GetMetadata(m_first, "Count", 0));
            }
        }
    }
}
