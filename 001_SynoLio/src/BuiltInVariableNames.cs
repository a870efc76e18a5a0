/*
 * Holds the names of the built-in simulation variables, such as count, time and noise seed, as
 * shared string constants.
 */
using System;

namespace SynoLio
{
	public class BuiltInVariableNames
	{
		public const String BI_COUNT_NAME = "Count";
		public const String BI_TIME_NAME = "Time";
		public const String BI_TIMESTEP_NAME = "Time Step";
		public const String BI_INITIALTIME_NAME = "Initial Time";
		public const String BI_FINALTIME_NAME = "Final Time";
		public const String BI_NOISESEED_NAME = "Noise Seed";
	}
}
