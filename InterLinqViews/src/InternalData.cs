using System;
using System.Reflection;

namespace InterLinq.Views
{
	/// <summary>
	/// One source object of a GenericView and the fields the view shows of it, each under an
	/// alias: "Name as CarName" shows the source's Name property as CarName.
	/// </summary>
	[Serializable]
	public class InternalData
	{
		private object m_source;
		private string[] m_fields;
		private string[] m_aliases;

		public InternalData (object source, params string[] fieldDefinitions)
		{
			this.m_source = source;
			this.m_fields = new string[fieldDefinitions.Length];
			this.m_aliases = new string[fieldDefinitions.Length];
			for (int i = 0; i < fieldDefinitions.Length; i++) {
				string[] parts = fieldDefinitions [i].Split (new string[] { " as " }, StringSplitOptions.None);
				this.m_fields [i] = parts [0].Trim ();
				this.m_aliases [i] = parts [parts.Length - 1].Trim ();
			}
		}

		internal object Source {
			get {
				return this.m_source;
			}
		}

		internal string[] Aliases {
			get {
				return this.m_aliases;
			}
		}

		internal bool ContainsAlias (string alias)
		{
			return Array.IndexOf (this.m_aliases, alias) >= 0;
		}

		/// <summary>
		/// Reads the source's property shown under the alias.
		/// </summary>
		internal object GetValue (string alias)
		{
			return this.GetProperty (alias).GetValue (this.m_source, null);
		}

		/// <summary>
		/// Writes the source's property shown under the alias, so a Solbeno source records the change.
		/// </summary>
		internal void SetValue (string alias, object value)
		{
			this.GetProperty (alias).SetValue (this.m_source, value, null);
		}

		private PropertyInfo GetProperty (string alias)
		{
			return this.m_source.GetType ().GetProperty (this.m_fields [Array.IndexOf (this.m_aliases, alias)]);
		}
	}
}
