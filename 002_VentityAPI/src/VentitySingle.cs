using System;
using System.Collections.Generic;
using System.IO;
using VentityImpl;
using System.Linq;
using Primitives = SynoLio;
using SynoLio.Results;
using VE_RuntimeManager;
using SynoLio.ModelDescription;

namespace VentityAPI
{
    /// <summary>
    /// Ventity API methods for batch mode scripting use
    /// </summary>
	public partial class VentitySingle : IVentitySingle
	{
		//A container for Ventity sessions
		private readonly Dictionary<int, ModelSession> _sessions = new Dictionary<int, ModelSession>();

		// Ids are never reused, so an ended session's id stays unknown.
		private int _nextSessionId;

		/// <summary>
		/// This is set only by a successful LoadModel, and RunModel reads it.
		/// </summary>
		public ModelDocument MyModelDocument;

		/// <summary>
		/// This holds the message of the most recent failure. Successful calls do not clear it, so
		/// read it only after a negative or null return.
		/// </summary>
		private string _lastError;

		/// <summary>
		/// Start a new session for the VentityAPI.
		/// A session is a structure to keep all information related to one
		/// model.
        /// </summary>
        /// <returns>The sessionID >= 0 for the just started session. Negative values are errors.
        /// </returns>
        public int StartNewSession()
        {
            var session = new ModelSession { ID = _nextSessionId++ };
            _sessions.Add(session.ID, session);
            return session.ID;
        }

		/// <summary>
		/// Cancel and free resources of a started session
		/// </summary>
		/// <param name="sessionId"></param>
		public void EndSession(int sessionId)
		{
			_sessions.Remove(sessionId);
		}

		private ModelSession GetSession(int sessionId)
		{
			_sessions.TryGetValue(sessionId, out var session);
			return session;
		}

        /// <summary>
        /// Returns the last error
        /// </summary>
        /// <returns>Last error as string</returns>
        public string GetLastError()
        {
            return _lastError;
        }

        /// <summary>
        /// Load a model on a session
        /// </summary>
        /// <param name="sessionid">Id of model session</param>
        /// <param name="modelPathName">path to the model that is about to be loaded</param>
        /// <returns></returns>        
		public int LoadModel(int sessionid, string modelPathName)
		{
			ModelDocument modelDocument = ModelDocument.LoadFromModelFile(modelPathName, false, false, null, null);

			// A failed load returns 0 and keeps any previously loaded document. Success returns 1.
			if (modelDocument == null)
				return 0;

			// The document is held on this instance rather than in a session, so a later load
			// replaces it for every session id.
			MyModelDocument = modelDocument;
			var session = GetSession(sessionid);
			if (session != null)
			{
				session.ModelName = modelDocument.ModelObj.Name;
				session.ModelDir = modelDocument.ModelObj.Folder;
				session.ModelFullPath = modelDocument.ModelObj.ModelFilePath;
			}

			return 1;
		}

	    /// <summary>
	    /// Executes the loaded model, as RunModel(sessionid, null) with no parameters does.
	    /// </summary>
		public int RunModel(int sessionid)
		{
			return RunModel(sessionid, (string[])null);
		}

	    /// <summary>
	    /// Executes the model that has been loaded. SelectRunConfiguration should be called first
	    /// </summary>
	    /// <param name="sessionid">The id of the model session</param>
	    /// <param name="parameters">Reserved for future use. Should be set to NULL</param>
	    /// <returns></returns>
		public int RunModel(int sessionid, string[] parameters)
		{
			// This needs a successful LoadModel first, because MyModelDocument is null until then.
			// Only model preparation happens here, and 0 is always returned.
			MyModelDocument.ModelObj.MyModelChecker.PrepareModelForRun();

			return 0;
		}

        /// <summary>
        /// Executes the model that has been loaded. SelectRunConfiguration should be called first
        /// </summary>
        /// <param name="session">The id of the model session</param>
        /// <param name="runConfigName">The name of the run configuration to execute</param>
        /// <returns></returns>
        public int RunModel(int session, string runConfigName)
        {
            // This overload always sets the message and returns -1. Negative returns mean an
            // error, with details in GetLastError.
            _lastError = "Method is not implemented";
            return -1;
        }

        /// <summary>
        /// Executes the model that has been loaded. SelectRunConfiguration should be called first
        /// </summary>
        /// <param name="session">The id of the model session</param>
        /// <param name="runConfigName">The name of the run configuration to execute</param>
        /// <param name="datasetName">The name of a the dataset to be used in the execution. Should be consistent with that of the run configuration specified, 
        /// otherwise no results would be produced</param>
        /// <returns></returns>
        public int RunModel(int session, string runConfigName, string datasetName)
        {
            _lastError = "Method is not implemented";
            return -1;
        }

        /// <summary>
        /// Executes the model that has been loaded. SelectRunConfiguration should be called first
        /// </summary>
        /// <param name="session">The id of the model session</param>
        /// <param name="runConfigName">The name of the run configuration to execute</param>
        /// <param name="datasetName">The name of a the dataset to be used in the execution. Should be consistent with that of the run configuration specified, 
        /// otherwise no results would be produced</param>
        /// <param name="timeSeriesName">The name of a data timeseries</param>
        /// <returns></returns>
        public int RunModel(int session, string runConfigName, string datasetName, string timeSeriesName)
        {
            _lastError = "Method is not implemented";
            return -1;
        }

        /// <summary>
        /// Selects a run configuration for model execution.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="runname"></param>
        /// <returns></returns>
        public int SelectRunConfiguration(int session, string runname)
        {
            // There is no selection here: the call always returns -1 with the not-implemented
            // message.
            _lastError = "Method is not implemented";
            return -1;
        }


        /// <summary>
        /// Adds a run configuration for model execution
        /// </summary>
        /// <param name="session"></param>
        /// <param name="runname"></param>
        /// <returns></returns>
        public int AddNewRunConfiguration(int session, string runname)
        {
            _lastError = "Method is not implemented";
            return -1;
        }


        /// <summary>
        /// Modifies a configuration for model execution
        /// </summary>
        /// <param name="session"></param>
        /// <param name="oldrunname"></param>
        /// <param name="newrunname"></param>
        /// <returns></returns>
        public int ModifyRunConfiguration(int session, string oldrunname, string newrunname)
        {
            _lastError = "Method is not implemented";
            return -1;
        }

	    /// <summary>
	    /// Specifies the time run protocol to use during the
	    /// model execution the starttime and endtime must be
	    /// UNIX type date and based on GMT (Greenwich
	    /// Mean Time).
	    /// </summary>
	    /// <param name="session"></param>
	    /// <param name="startdate"></param>
	    /// <param name="enddate"></param>
	    /// <param name="unitoftime"></param>
	    /// <param name="timestep"></param>
	    /// <returns></returns>
		public int SetCalendar(int session, DateTime startdate, DateTime enddate, string unitoftime, double timestep)
		{
            // This always returns -1 without using the dates, so no calendar is applied to a run.
            _lastError = "Method is not implemented";
            return -1;
		}

		//input session
		//input unitoftime: a string may take one of the following values {"Days","Hours", "Minutes", "Seconds"}   
		//input starttime
		//input endtime
		//input timestep 

		/// <summary>
		/// Specifies the time run protocol to use during the
		/// model execution this method uses relative time
		/// referenced to the starting run time of the
		/// simulation.
		/// </summary>
		/// <param name="session"></param>
		/// <param name="starttime"></param>
		/// <param name="endtime"></param>
		/// <param name="unitoftime"></param>
		/// <param name="timestep"></param>
		/// <returns></returns>
		public int SetRelativeTime(int session, double starttime, double endtime, string unitoftime, double timestep)
		{
			_lastError = "Method is not implemented";
			return -1;
		}


		/// <summary>
		/// The method SetVariable allows to change the value of any of the
		/// variables that are defined in the ventity model before the model
		/// execution.
		/// </summary>
		/// <param name="session"></param>
		/// <param name="entitytypename"></param>
		/// <param name="entityname"></param>
		/// <param name="variablename"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public int SetVariableValue(int session, string entitytypename, string entityname, string variablename, double value)
		{
			// No value is changed here: the call always returns -1 and sets _lastError.
			_lastError = "Method is not implemented";
			return -1;
		}

		/// <summary>
		/// GetResultsOneVariable retrieves the complete serie of values for one
		/// variable
		/// </summary>
		/// <param name="sessionid"></param>
		/// <param name="resultname"></param>
		/// <param name="entitytypename"></param>
		/// <param name="entityname"></param>
		/// <param name="variablename"></param>
		/// <returns></returns>
		public double[] GetResultsOneVariable(int sessionid, string resultname, string entitytypename, string entityname, string variablename)
		{
            try
            {
                ScenarioResult result = GetResult(sessionid, resultname);

                // _lastError is not updated on this path, so it still holds whatever an earlier
                // failure left in it.
                if (result == null)
                {
                    return null;
                }

                PM_EntityTypeData entitytype = result.ModelData.GetEntityTypeData(entitytypename);
                if (entitytype == null)
                {
                    _lastError = "Could not get data for type '" + entitytypename + "' for session " + sessionid;
                    return null;
                }

                PM_EntityData entity = entitytype.GetEntityData(entityname);
                if (entity == null)
                {
                    _lastError = "Could not get data for entity ID '" + entityname + "' for session " + sessionid;
                    return null;
                }

                // Null means the variable name is unknown for this type. It must not be confused
                // with index 0, which is a valid first variable.
                int? variableIndex = entitytype.GetVariableIndex(variablename);

                if (variableIndex == null)
                {
                    _lastError = "Could not get variable index for '" + entitytypename + "', var " + variablename + " for session " + sessionid;
                    return null;
                }

                // ResultOffsets[i] is where variable i starts in the flat ResultValues array, and
                // the next offset marks its end. The last variable has no next offset, so it runs
                // to the end of the array. Example: offsets {0, 5, 10} and 15 values give variable
                // 2 the range 10..15, which is 5 values.
                int varstart = entity.ResultOffsets[variableIndex.Value];
                int varend = ((entity.ResultOffsets.Length > variableIndex.Value + 1)
                    ? entity.ResultOffsets[variableIndex.Value + 1]
                    : entity.ResultValues.Length);

                // If the offsets are out of order, the length is negative and allocating the array
                // throws. The catch below turns that into null.
                int varlength = varend - varstart;
                double[] result_value = new double[varlength];
                Array.Copy(entity.ResultValues, varstart, result_value, 0, varlength);

                return result_value;
            }
            catch (Exception e)
            {
                // The exception details are dropped, and only this fixed message is kept for
                // GetLastError.
                _lastError = "Exception during GetResultsOneVariable";

                return null;
            }
		}

		/// <summary>
        /// Returns the array of strings for the entity names defined for the
        /// selected entity type  
		/// </summary>
		/// <param name="sessionid"></param>
		/// <param name="resultname"></param>
		/// <param name="entitytypename"></param>
		/// <returns></returns>
		public string[] GetEntityNamesForEntityType(int sessionid, string resultname, string entitytypename)
		{
		    try
		    {
                ScenarioResult result = GetResult(sessionid, resultname);

                if (result == null)
                {
                    return null;
                }

                PM_EntityTypeData types;
                if (!result.ModelData.EntityTypes.TryGetValue(entitytypename, out types))
                {
                    _lastError = "Could not get entity type: " + entitytypename + " for session " + sessionid;
                    return null;
                }

                return types.EntityNames;
            }
            catch (Exception e)
            {
                // This catch leaves _lastError unchanged, unlike the other result getters.
                return null;
            }
		}

        /// <summary>
        /// Retrieves the results for a entity type and a selected variable.
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="resultname"></param>
        /// <param name="entitytypename"></param>
        /// <param name="variablename"></param>
        /// <returns></returns>
		public double[][] GetResultsForVariableAllEntities(int sessionid, string resultname, string entitytypename, string variablename)
		{
            try
            {
                ScenarioResult result = GetResult(sessionid, resultname);

                if (result == null)
                {
                    return null;
                }

                PM_EntityTypeData data = result.ModelData.GetEntityTypeData(entitytypename);
                if (data == null)
                {
                    _lastError = "Could not get data for type '" + entitytypename + "' for session " + sessionid;
                    return null;
                }

                int? variableIndex = data.GetVariableIndex(variablename);
                if (variableIndex == null)
                {
                    _lastError = "Could not get variable index for '" + entitytypename + "', var " + variablename + " for session " + sessionid;
                    return null;
                }
                // There is one row per entity, in the order of data.Entities. Rows can differ in
                // length when entities are active over different spans.
                double[][] results = new double[data.Entities.Length][];
                for (int i = 0; i < data.Entities.Length; i++)
                {
                    PM_EntityData edata = data.Entities[i];
                    // ActiveStart and ActiveEnd are both inclusive, so ActiveStart 3 and ActiveEnd
                    // 7 give 5 values. The copy starts at the variable's offset and takes that
                    // many values, without looking at the next variable's offset.
                    int entityTimeLength = edata.ActiveEnd - edata.ActiveStart + 1;
                    results[i] = new double[entityTimeLength];

                    Array.Copy(edata.ResultValues,
                        edata.ResultOffsets[variableIndex.Value],
                        results[i], 0, entityTimeLength);
                }

                return results;
            }
            catch (Exception e)
            {
                _lastError = "Exception during GetResultsForVariableAllEntities";

                return null;
            }
		}


		/// <summary>
        /// Returns the array of strings for the variablenames defined for the selected entity type  
		/// </summary>
		/// <param name="sessionid"></param>
		/// <param name="resultname"></param>
		/// <param name="entitytypename"></param>
		/// <returns></returns>
		public string[] GetVariableNamesForEntityType(int sessionid, string resultname, string entitytypename)
		{
            try
            {
                ScenarioResult result = GetResult(sessionid, resultname);

                if (result == null)
                {
                    return null;
                }

                PM_EntityTypeData types;
                if (!result.ModelData.EntityTypes.TryGetValue(entitytypename, out types))
                {
                    _lastError = "Could not get entity type: " + entitytypename + " for session " + sessionid;
                    return null;
                }

                return types.VariableNames;                
            }
            catch (Exception e)
            {
                _lastError = "Exception during GetVariableNamesForEntityType";
                return null;
            }
		}

		/// <summary>
		/// Returns the entity type names of a result of the session defined by sessionid 
		/// </summary>
		/// <param name="sessionid"></param>
		/// <param name="resultname"></param>
		/// <returns></returns>
		public string[] GetEntityTypeNames(int sessionid, string resultname)
		{
            try
            {
                ScenarioResult result = GetResult(sessionid, resultname);

                // The null-conditional check covers both a missing result and a result without
                // model data.
                if (result?.ModelData == null)
                {
                    return null;
                }

                return result.ModelData.EntityTypeNames;
            }
            catch (Exception e)
            {
                _lastError = "Exception during GetEntityTypeNames";

                return null;
            }
		}

		/// <summary>
		/// Returns the result names for the session defined by sessionid 
		/// </summary>
		/// <param name="sessionid"></param>
		/// <returns></returns>
		public string[] GetResultNames(int sessionid)
		{
			// The results of a loaded model are the result files in its folder.
			ModelSession session = GetSession(sessionid);
			if (session?.ModelDir == null)
			{
				return null;
			}
			return Directory.GetFiles(session.ModelDir, "*." + ScenarioResultSerializer.FileExtension)
				.Select(Path.GetFileNameWithoutExtension).OrderBy(name => name).ToArray();
        }


        /// <summary>
        /// Save the result as
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="resultname"></param>
        /// <param name="filepath"></param>
        /// <returns>0 on success, error if non-zero</returns>
        public int SaveResultAs(int sessionid, string resultname, string filepath)
        {
            try
            {
                ScenarioResult result = GetResult(sessionid, resultname);

                if (result == null)
                {
                    return -1;
                }

                ScenarioResultSerializer.SaveToFileBinary(result, filepath, true);

            }
            catch (Exception e)
            {
                _lastError = "Exception while saving result to disk";
                // The exception is rethrown after _lastError is set, so callers see the exception
                // instead of a non-zero return.
                throw;
            }

            return 0;
        }

        /// <summary>
        /// Export the result as
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="resultname"></param>
        /// <param name="filepath"></param>
        /// <param name="outputformat"></param>
        /// <returns>0 on success, error if non-zero</returns>
        public int ExportResultAs(int sessionid, string resultname, string filepath, string outputformat)
        {
            try
            {
                ScenarioResult result = GetResult(sessionid, resultname);

                if (result == null)
                {
                    return -1;
                }

                // The match is exact and case-sensitive, so "CSV" or ".csv" is rejected. A null
                // format is also rejected with -1.
                if (new[] { "csv", "xlsx" }.Contains(outputformat) == false)
                {
                    _lastError = "Exported format not supported";
                    return -1;
                }

                TabularFileReporter.CreateReport(result, filepath, null, null, outputformat, default(ReportingStyle), true);
            }
            catch (Exception e)
            {
                _lastError = "Exception while exporting result to disk";
                // The exception is rethrown as in SaveResultAs, so only a missing result or an
                // unsupported format returns -1.
                throw;
            }

            return 0;
        }

		/// <summary>
		/// Every result getter goes through here. A null return makes them return null, or -1 for
		/// SaveResultAs and ExportResultAs.
		/// </summary>
		private ScenarioResult GetResult(int sessionid, string resultname)
		{
			ModelSession session = GetSession(sessionid);
			if (session?.ModelDir == null || resultname == null)
			{
				return null;
			}
			string path = Path.Combine(session.ModelDir, resultname + "." + ScenarioResultSerializer.FileExtension);
			return File.Exists(path) ? ScenarioResultSerializer.LoadFromFileBinary(path, true) : null;
		}
	}

}
