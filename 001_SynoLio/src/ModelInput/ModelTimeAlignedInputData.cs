/*
 * Groups the entries of an IModelInputData into consecutive time slices set by a TimeControl, and
 * keeps the entries of singular entity types apart in one slice that has no time. AlignInputData
 * picks the calendar or the relative variant. Each variant walks the input's ascending sorted keys
 * once, with a cursor shared across slices. Every key goes to the first slice whose timestamp is
 * at or after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SynoLio.Model;

namespace SynoLio.ModelInput
{
	public class ModelTimeAlignedInputData
	{
		/// <summary>
		/// One slice per time index from 0 to NumberOfTimeSlices inclusive, in order.
		/// </summary>
		public List<IModelTimeSliceData> AlignedData { get; set; }
		/// <summary>
		/// Holds only the entity types listed in SingularEntityTypes, which are left out of every
		/// slice in AlignedData.
		/// </summary>
		public IModelTimeSliceData SingletonData { get; set; }

		public ModelTimeAlignedInputData()
		{
			AlignedData = new List<IModelTimeSliceData>();
			SingletonData = new ModelTimeSliceData();
		}

		public static ModelTimeAlignedInputData AlignInputData(IModelInputData inputData, TimeControl timeControl)
		{
			ModelTimeAlignedInputData modelTimeAlignedInputData;
			if (timeControl.IsRelativeTime)
			{
				modelTimeAlignedInputData = AlignRelativeTimeData(inputData, timeControl);
			}
			else
			{
				modelTimeAlignedInputData = AlignCalendarTimeData(inputData, timeControl);
			}
			return modelTimeAlignedInputData;
		}

		static ModelTimeAlignedInputData AlignCalendarTimeData(IModelInputData inputData, TimeControl timeControl)
		{
			var modelTimeAlignedInputData = new ModelTimeAlignedInputData();
			modelTimeAlignedInputData.SingletonData = GetSingletonData(inputData);
			var timeStamps = timeControl.TimeSliceDates;
			var numberOfSlices = timeControl.NumberOfTimeSlices;
			// run through the collection checking whether each time index fits the data
			var allValues = inputData.SortedKeysOfMapEntitiesByCalendarTime;
			var sliceIndex = 0;
			// The bound is inclusive, so it reads NumberOfTimeSlices + 1 timestamps, and
			// TimeSliceDates must have at least that many.
			for (int timeIndex = 0; timeIndex <= numberOfSlices; timeIndex++)
			{
				var currentTimeStamp = timeStamps[timeIndex];
				var timeSliceData = new ModelTimeSliceData(timeIndex);
				// Example: timestamps [0,10,20] and keys [5,10,15] give slice 0 nothing, slice 1
				// the keys 5 and 10, and slice 2 the key 15. Keys later than the last timestamp
				// are never placed.
				for (var i = sliceIndex; i < allValues.Length; i++)
				{
					var value = allValues[i];
					if (value > currentTimeStamp)
					{
						break;
					}
					foreach (var entityTypeData in inputData.MapEntitiesByCalendarTime[value])
					{
						if (inputData.SingularEntityTypes.Contains(entityTypeData.Key))
						{
							continue;
						}
						timeSliceData.TimeSliceData.Add(entityTypeData.Value);
					}
					// Moving the cursor keeps a key from being counted again by a later slice, and
					// it relies on the keys being sorted in ascending order.
					sliceIndex++;
				}
				modelTimeAlignedInputData.AlignedData.Add(timeSliceData);
			}

			return modelTimeAlignedInputData;
		}

		static ModelTimeAlignedInputData AlignRelativeTimeData(IModelInputData inputData, TimeControl timeControl)
		{
			var modelTimeAlignedInputData = new ModelTimeAlignedInputData();
			modelTimeAlignedInputData.SingletonData = GetSingletonData(inputData);
			var timeStamps = timeControl.TimeStamps;
			var numberOfSlices = timeControl.NumberOfTimeSlices;
			// run through the collection checking whether each time index fits the data
			var allValues = inputData.SortedKeysOfMapEntitiesByTime;
			var sliceIndex = 0;
			for (int timeIndex = 0; timeIndex <= numberOfSlices; timeIndex++)
			{
				var currentTimeStamp = timeStamps[timeIndex];
				var timeSliceData = new ModelTimeSliceData(timeIndex);
				for (var i = sliceIndex; i < allValues.Length; i++)
				{
					var value = allValues[i];
					if (!(value <= currentTimeStamp))
					{
						break;
					}
					foreach (var entityTypeData in inputData.MapEntitiesByTime[value])
					{
						if (inputData.SingularEntityTypes.Contains(entityTypeData.Key))
						{
							continue;
						}
						timeSliceData.TimeSliceData.Add(entityTypeData.Value);
					}
					sliceIndex++;
				}
				modelTimeAlignedInputData.AlignedData.Add(timeSliceData);
			}

			return modelTimeAlignedInputData;
		}

		/// <summary>
		/// Takes from MapEntitiesByEntityTypeName only the entries whose type is in
		/// SingularEntityTypes, which is the opposite of the filter used in the slice loops.
		/// </summary>
		static IModelTimeSliceData GetSingletonData(IModelInputData inputData)
		{
			var result = new ModelTimeSliceData(0);
			foreach (var entityTypeData in inputData.MapEntitiesByEntityTypeName)
			{
				if (!inputData.SingularEntityTypes.Contains(entityTypeData.Key))
				{
					continue;
				}
				result.TimeSliceData.Add(entityTypeData.Value);
			}
			return result;
		}
	}
}
