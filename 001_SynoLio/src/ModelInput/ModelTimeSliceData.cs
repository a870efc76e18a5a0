/*
 * Holds one time slice: its index and the entity type data placed in it; the parameterless
 * constructor leaves the index 0.
 */
using System.Collections.Generic;

namespace SynoLio.ModelInput
{
	public class ModelTimeSliceData:IModelTimeSliceData
	{
		public int TimeIndex { get; set; }
		public List<IEntityTypeData> TimeSliceData { get; set; }

		public ModelTimeSliceData()
		{
			TimeSliceData = new List<IEntityTypeData>();
		}

		public ModelTimeSliceData(int timeIndex)
		{
			TimeIndex = timeIndex;
			TimeSliceData = new List<IEntityTypeData>();
		}
	}
}
