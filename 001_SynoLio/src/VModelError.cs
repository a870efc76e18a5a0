namespace SynoLio
{
	/// <summary>
	/// Represents an identified issue/error with an entity in the model. Every entity must have its own collection of errors.
	/// </summary>
	public abstract class VModelError
	{
		/// <summary>
		/// Level of severity of the error (Severe is an error, Normal is a warning, Mild is a suggestion)
		/// </summary>
		public VErrorStatus Severity { get; private set; }

		/// <summary>
		/// If contructed with a source object reference, the property will provide the full name of that object.
		/// </summary>
		public abstract string SourceDescription { get; }

		/// <summary>
		/// The detail specific to the one error.
		/// </summary>

		public abstract string ErrorDescription { get; }

		/// <summary>
		/// Sets the severity of the error.
		/// </summary>
		public VModelError(VErrorStatus severity)
		{
			Severity = severity;
		}

		/// <summary>
		/// Uses a string.Format to provide debugging support
		/// </summary>
		/// <returns>Easily readable description of state of the error.</returns>
		public override string ToString()
		{
			return string.Format("{0}: \"{1}\"", Severity, ErrorDescription);
		}
	}

	public class VModelRuntimeError : VModelError
	{
		#region Data Members -- The only difference between RunTimeError and BuildTimeError

		private string _errorDescription;
		private string _sourceDescription;
		public object SourceObject { get; private set; }

		#endregion


		#region "Constructors" used to subscribe errors

		public VModelRuntimeError(VErrorStatus severity, string  errorMessage, object sourceObj)
			: base(severity)
		{
			_errorDescription = errorMessage;
			SourceObject = sourceObj;
			_sourceDescription = (sourceObj as Entity.VE_EntityTypeBase)?.FullyQualifiedName;
		}

		public VModelRuntimeError(VErrorStatus severity, string errorMessage, string fullName) : base(severity)
		{
			_errorDescription = errorMessage;
			// The name string doubles as the source object when no object is given.
			SourceObject = fullName;
			_sourceDescription = fullName;
		}
		#endregion

		/// <summary>
		/// Describes the problem's entity, including its type description and specific
		/// Name or ID attribute in the model
		/// </summary>
		public override string SourceDescription
		{
			get
			{
				// With the object constructor this is the entity's full name, and nothing for any
				// other object.
				return "Runtime " + _sourceDescription;
			}
		}

		/// <summary>
		/// Describes the error in a mis-named way. References the description object 
		/// given at the time the VError was constructed.
		/// </summary>
		public override string ErrorDescription
		{
			get
			{
				return _errorDescription;
			}
		}
	}

	/// <summary>
	/// The goal of this class is to provide a container of VError objects with convenient, global access to summary information.
	/// </summary>
	public class VModelRunTimeErrorCollection
	{
		public System.Collections.Generic.List<VModelRuntimeError> ErrorsOrWarnings = new System.Collections.Generic.List<VModelRuntimeError>();

		/// <summary>
		///		Summary of the number of errors and warnings
		/// </summary>
		public int Count { get; private set; }

		/// <summary>
		/// Add a new error or warning to it
		/// </summary>
		public bool Add(VModelRuntimeError vError )
		{
			// Add the error to the collection
			this.ErrorsOrWarnings.Add(vError);
			// Count rises with every Add and is not changed by editing ErrorsOrWarnings directly,
			// so the two can drift apart.
			this.Count++;
			return true;
		}

	}
}
