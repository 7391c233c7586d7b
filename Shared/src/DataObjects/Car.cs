/*
 * Serializable object whose Name and OwnedByPerson strings are read and written through the base
 * class's GetValue and SetValue under keys equal to the property names, so it keeps no fields of
 * its own.
 */
using System;
using Solbeno.Services.Interfaces;

namespace Shared.DataObjects
{
    /// <summary>
    /// Class: Car
    /// </summary>
    [Serializable()]
    public class Car : SolbenoApplicationObject
    {
        #region [ public properties ]

        public string Name
        {
            get
            {
                return GetValue<String>("Name");
            }
            set
            {
                SetValue("Name", value);
            }
        }

        public string OwnedByPerson
        {
            get
            {
                return GetValue<String>("OwnedByPerson");
            }
            set
            {
                SetValue("OwnedByPerson", value);
            }
        }

        #endregion
    }
}
