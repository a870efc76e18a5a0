namespace SynoLio
{
	using System;

	/// <summary>
	/// Serves as a parent to the cloned SynoLio, allowing them
	/// to exchange static data that describe the schedule of the model.
	/// These variable are available to all RuntimeProcess and
	/// RuntimeResource instances. If the model has the same Metronome
	/// rate for both underlying calendar changes and operational output,
	/// the CurrentSimTimeSlice property would be a useful gauge of
	/// elapsed time; otherwise, CurrentSimTimeStamp is the better
	/// indicator.
	/// </summary>
	public class VE_PrimitiveBase
	{
		/// <summary>
		/// Shared static state: every instance sees the same schedule, so only one model's values
		/// are held at a time.
		/// </summary>
		public static int RTModel_CurrentTimeSlice { get; set; }
		public static int RTModel_NumberOfTimeSlices { get; set; }
		public static double RTModel_CurrentTimeStamp { get; set; }
		public static DateTime RTModel_CurrentSimDateTime { get; set; }
	}
}
