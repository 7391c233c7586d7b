using System;

namespace Solbeno.Services.Impl.DataHandlingStrategies {
	/// <summary>
	/// AccessDeniedValue
	/// </summary>
    [Serializable]
	public class AccessDeniedValue {
		/// <summary>
		/// Initializes a new instance of the <see cref="AccessDeniedValue"/> class.
		/// </summary>
		public AccessDeniedValue() { }
	}
}
