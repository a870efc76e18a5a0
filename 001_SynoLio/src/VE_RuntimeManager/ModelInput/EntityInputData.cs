/*
 * Carries one entity's input record: its identity, type name, times and integer-keyed fields. The
 * field map is created empty so callers can add to it directly.
 */
using System;
using System.Collections.Generic;
using SynoLio;

namespace VE_RuntimeManager.ModelInput
{
	public class EntityInputData : IEntityInputData
	{
		public double? Time { get; set; }
		public DateTime? CalendarTime { get; set; }
		public string Name { get; set; }
		public Dictionary<int, string> Fields { get; set; }
		public string TypeName { get; set; }
		public uint UId { get; set; }

		public EntityInputData()
		{
			Fields = new Dictionary<int, string>();
		}
	}
}
