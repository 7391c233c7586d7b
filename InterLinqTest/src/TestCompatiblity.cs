/*
 * Checks whether BinaryFormatter and DataContractSerializer will write two test struct types into
 * an in-memory stream. Each test creates a fresh instance, serializer and stream, and passes or
 * fails only on whether the write call throws. The tests share no state and can run in any order.
 * The written bytes are never read back or inspected.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using InterLinq.Client;
using InterLinq.Objects;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.Server;
using Velrato.Services.Interfaces;
using InterLinq.Base;
using Velrato.Diagnostics.Interfaces;
using System.Windows;
using InterLinq.Test.UI;
using System.Windows.Controls;

namespace InterLinq.Test
{
    [TestClass()]
    public partial class TestCompatiblity
    {

        /// <summary>
        /// BinaryFormatter rejects a type without the Serializable attribute, so the test passes
        /// only when Serialize throws.
        /// </summary>
        [TestMethod]
        public void TestVistaBinaryFormatterNoSerialiableObject()
        {
          TestNormalStruct testStruct = new TestNormalStruct();
          BinaryFormatter binFormatter = new BinaryFormatter();
          MemoryStream mem = new MemoryStream();
          try
          {
            // Only a SerializationException is the expected outcome; any other exception type
            // escapes this catch and fails the test with that error.
            binFormatter.Serialize(mem, testStruct);
            Assert.Fail("should need Serializable attribute");
          }
          catch (SerializationException)
          {
            // Reaching this catch is the passing case, and the assertion is always true.
            Assert.IsTrue(true);
          }
        }


        /// <summary>
        /// With the attribute set, serializing must not throw.
        /// </summary>
        [TestMethod]
        public void TestVistaBinaryFormatterSerialiableObject()
        {
          TestSerialiableStruct testStruct = new TestSerialiableStruct();
          BinaryFormatter binFormatter = new BinaryFormatter();
          MemoryStream mem = new MemoryStream();
          try
          {
            binFormatter.Serialize(mem, testStruct);
            Assert.IsTrue(true);
          }
          catch
          {
            // This catch takes every exception and turns it into a plain failed assertion, so the
            // message of the original exception is not reported.
            Assert.IsTrue(false);
          }
        }

        /// <summary>
        /// The test passes as long as WriteObject does not throw.
        /// </summary>
        [TestMethod]
        public void TestVistaDataContractSerializerSerialiableObject()
        {
          TestSerialiableStruct testStruct = new TestSerialiableStruct();
          // The serializer is built for the same type it writes, so no known-types setup is needed
          // here.
          DataContractSerializer serializer = new DataContractSerializer(typeof(TestSerialiableStruct));
          MemoryStream mem = new MemoryStream();
          try
          {
            serializer.WriteObject(mem, testStruct);
            Assert.IsTrue(true);
          }
          catch
          {
            Assert.IsTrue(false);
          }
        }

        /// <summary>
        /// DataContractSerializer can write a type that has neither the Serializable attribute nor
        /// a data contract. The assertion message notes that this depends on the operating system.
        /// </summary>
        [TestMethod]
        public void TestVistaDataContractSerializerNoSerialiableObject()
        {
          TestNormalStruct testStruct = new TestNormalStruct();
          DataContractSerializer serializer = new DataContractSerializer(typeof(TestNormalStruct));
          MemoryStream mem = new MemoryStream();
          try
          {
            // With no data contract on the type, the test expects the serializer to fall back to
            // writing the struct's public members.
            serializer.WriteObject(mem, testStruct);
            Assert.IsTrue(true);
          }
          catch
          {
            Assert.IsTrue(false,"works fine under windows vista!!! (under xp not)");
          }
        }

    }
}
