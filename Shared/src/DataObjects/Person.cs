/*
 * Serializable object with one Name string, read and written through the base class's GetValue and
 * SetValue under the key "Name" instead of a field.
 */
using System;
using Solbeno.Services.Interfaces;

namespace Shared.DataObjects
{
    /// <summary>
    /// Class: Person
    /// </summary>
    [Serializable()]
    public class Person : SolbenoApplicationObject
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

        #endregion
    }
}
