namespace SynoLio
{
	using System;

	/// <summary>
	/// This attribute specifies the general format of a function that can be used by any Ventity for interrogation (sign-in)
	/// and data extraction. The decorated method will have the prototype 
	/// <code>
	///     public double VFunction_XYZ(Boxer[] args).
	/// </code>
	/// The attribute defines the EXTERNAL name of the function as it should appear in Excel and in XML. Examples are "C" (for Cost)
	/// and "L" (for Label). The minimum and maximum number of expected arguments is specified. If the input parameter is an
	/// object, the type of that object is specified to aid the modeler, who will only see "xxx" in the expressions builder.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class VentityFuncSpecAttribute : Attribute
	{
		/// <summary>
		/// A short form typically used in tables and matrices, this is the shorter of the two exposed names
		/// </summary>
		public string ShortName { get; }

		/// <summary>
		/// Explanation presented to user for use of the function.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// A string that describes the length and content of the argument set. It is intended for
		/// internal development use only. No rigor is presented.
		/// </summary>
		public string Prototype { get; }

		/// <summary>
		/// An enumeration defining the nature of the object assumed as the first argument to a Ventity function.
		/// Currently this enumeration contains "entityx", "Label", "Resource", "Process", "Material", "Result",
		/// or "Function". "entityx" is an entity referenced by the module's runtime name, and "Function" is
		/// the name of a function that has been registered in the RuntimeContext
		/// </summary>
		public ObjectIdentifierType ObjectIdentifierType { get; }

		/// <summary>
		/// The minimum number of arguments needed to exercise the method.
		/// </summary>
		public int MinimumArguments { get; }

		/// <summary>
		/// The maximum number of arguments allowed to exercise the method. This is used to
		/// chain function calls (ME1.C[F=+stuff]).
		/// </summary>
		public int MaximumArguments { get; }

		/// <summary>
		/// Constructor for the attribute
		/// </summary>
		/// <param name="shortName">Short form presented to users</param>
		/// <param name="description">Longer explanation of the method's purpose</param>
		/// <param name="objectIdentifier">Category of first argument</param>
		public VentityFuncSpecAttribute(string shortName, string description = null, ObjectIdentifierType objectIdentifier = SynoLio.ObjectIdentifierType.Unknown)
		{
			this.ShortName = shortName;
			this.Description = description;
			this.ObjectIdentifierType = objectIdentifier;
		}

		/// <summary>
		/// Leaves MinimumArguments and MaximumArguments at 0.
		/// </summary>
		public VentityFuncSpecAttribute(string shortName, string description, string prototype, ObjectIdentifierType objectIdentifier = SynoLio.ObjectIdentifierType.Unknown)
		{
			this.ShortName = shortName;
			this.Description = description;
			this.Prototype = prototype;
			this.ObjectIdentifierType = objectIdentifier;
		}

		/// <summary>
		/// MaximumArguments defaults to 100 when only the minimum is given.
		/// </summary>
		public VentityFuncSpecAttribute(string shortName, string description, string prototype, ObjectIdentifierType objectIdentifier = SynoLio.ObjectIdentifierType.Unknown, int minimumArguments = 0, int maximumArguments = 100)
		{
			this.ShortName = shortName;
			this.Description = description;
			this.Prototype = prototype;
			this.ObjectIdentifierType = objectIdentifier;
			this.MinimumArguments = minimumArguments;
			this.MaximumArguments = maximumArguments;
			// If the minimum exceeds the maximum the maximum is raised to the minimum, so
			// MinimumArguments is never larger than MaximumArguments.
			if (this.MinimumArguments > this.MaximumArguments)
			{
				this.MaximumArguments = minimumArguments; // Use case not anticipated. Ensures no crash.
			}
		}
	}
}
