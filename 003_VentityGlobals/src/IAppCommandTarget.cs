using System;
using System.Collections.Generic;
using System.Drawing;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals {

    #region IAppCommandTarget

    /// <summary>
    /// The target of app command interface; the application object implements this interface and 
    /// provides the implementation of the commands it exposes.
    /// </summary>
    public interface IAppCommandTarget
    {        
        /// <summary>
        /// Wraps the performance of an operation that can be undone; pushes it on the undo/redo stack.
        /// This should always be called to perform models modifications.
        /// </summary>
        /// <param name="operation">The operation. Must not be null.</param>
        void DoUndoableOperation(IUndoable operation);

        /// <summary>
        /// Shows the Add Button form and proceeds with creation of a new button if user has requested
        /// it and has specified a nonempty button name. Called by the buttons of the user interface.
        /// </summary>
        /// <param name="action">What the button means.</param>
        /// <param name="varName">The name of the variable for the button.</param>
        void DoEditButtonCmd(CapsuleTag parentTag, string varName, string action, CapsuleTag tag, string diagName);
        /// <summary>
        /// Colour overload. Unlike the overload above, it takes no action, tag or diagram name.
        /// </summary>
        void DoEditButtonCmd(CapsuleTag parentTag, string varName, Color ButtonClr, bool backclr);
        /// <summary>
        /// Show New Model dialog and proceeds cartoony to OpenNewModel if user has specified a nonempty
        /// model name. Called by the New Model button of the user interface.
        /// </summary>
        bool DoNewModelCmd(String parentDirPath = null, String modelName = null);
        /// <summary>
        /// Brings up the model open dialog, asking the user for a model file, and then opens that model.
        /// Called, for instance, by any open model buttons of the user interface.
        /// </summary>
        void DoOpenModelCmd();
        /// <summary>
        /// Opens the model project.xml file at the specified directory path. No dialogs or user interface 
        /// are involved in this process.
        /// </summary>
        /// <param name="modelDirPath">The model dir path. Must not be null.</param>
        void DoOpenModelAtDirCmd(String modelDirPath);
        /// <summary>
        /// Closes the currently open model, giving the user the choice of saving their work if need be. 
        /// No closing is done if no model is open.
        /// </summary>
        void DoCloseModelCmd();
        /// <summary>
        /// Run model cmd, and perform all actions that must happen during the model run. 
        /// </summary>
        void DoRunModelCmd();
        /// <summary>
        /// Aborts the current model run, if there is one.
        /// </summary>
        void DoAbortModelCmd();
        /// <summary>
        /// Bring up a modal form to configur run, and perform operations accordingly. 
        /// </summary>
        void DoConfigureRunCmd();       
        /// <summary>
        /// Shows a help topic appropriate to the current state of the app.
        /// </summary>
        void DoViewHelpCmd();
        /// <summary>
        /// Shows the Add New Entity Type form and proceeds with creation of a new entity type
        /// if user has requested it and has specified a nonempty entity type name.
        /// </summary>
        void DoNewEntityTypeCmd();
        /// <summary>
        /// Shows the Add New Data Entity Type form and proceeds with creation of a new data entity type
        /// if user has requested it and has specified a nonempty data entity type name.
        /// </summary>
        void DoNewDataEntityTypeCmd();
        void DoImportEntityTypesCmd();
        /// <summary>
        /// Entity types are addressed by name here, not by CapsuleTag.
        /// </summary>
        void DoDeleteEntityTypeCmd(String enttypeName);
        /// <summary>
        /// Takes both the current and the new name, so the caller must pass the name as it stands
        /// before the rename.
        /// </summary>
        void DoRenameEntityTypeCmd(String oldName, String newName);
        void DoMakeEntityTypeSingular(String enttypeName);
        void DoMakeEntityTypeNonSingular(String enttypeName);
        void DoImportMacrosCmd();
        void DoNewComponentCmd();
        void DoImportComponentsCmd();
        void DoDeleteComponentCmd(String compName);
        void DoUpdateComponentUsesCmd(String compName);
        void DoNewMacroCmd();
        void DoDeleteMacroCmd(String macroName);
        /// <summary>
        /// Shows the Capsule Inspector form and proceeds with display of the Capsule Inspector if the
        /// tag does indeed identify an entity type. Called, for instance, by any user interface items 
        /// like buttons or menu items requesting the inspector for the entity type.
        /// </summary>
        /// <param name="tag">The tag. Must identify the Entity that agent.</param>
        void DoInspectCapsuleCmd(CapsuleTag tag, bool showDiagram = true);        
        /// <summary>
        /// Like DoInspectCapsuleCmd, but itemType also chooses which tab is shown.
        /// </summary>
        void DoInspectAndShowTypeTab(CapsuleTag tag, ModelTreeNodeType itemType);
        void DoNewDiagramCmd(CapsuleTag parentTag);
        void DoRenameDiagramCmd(CapsuleTag parentTag, String diagramName);
        void DoOpenDiagram(CapsuleTag parentTag, String diagramName);
        IDiagramForm DoGetDiagramForm(CapsuleTag parentTag, String diagramName);
        void DoSelectItemInDiagram(ModelItemLocator itemLoc, ModelItemLocator diagramLoc = null);
        /// <summary>
        /// The name parameters that default to null are optional, so callers may leave naming to
        /// the implementation.
        /// </summary>
        void DoNewAttributeCmd(CapsuleTag parentTag, String attrName = null);
        void DoEditAttributeCmd(CapsuleTag parentTag, String attrName);
        void DoChangeAttributeBaseType(CapsuleTag parentTag, String attrName, String newBaseTypeName);
        void DoDeleteAttributeCmd(CapsuleTag parentTag, String attrName);
        void DoNewAggregateVarCmd(CapsuleTag parentTag, String aggName = null);
        void DoNewAuxiliaryVarCmd(CapsuleTag parentTag, String auxName = null);
        void DoNewStockVarCmd(CapsuleTag parentTag, String stockName = null);
        /// <summary>
        /// Unlike the stock and auxiliary commands, flows take no name argument.
        /// </summary>
        void DoNewFlowVarCmd(CapsuleTag parentTag);
        void DoNewTableFunctionCmd(CapsuleTag parentTag, String varName = null);
        void DoNewDataVarCmd(CapsuleTag parentTag, String varName = null);
        void DoEditVariableCmd(CapsuleTag parentTag, String varName);
        void DoDeleteVariableCmd(CapsuleTag parentTag, String varName);
        void DoDeleteMultiChartNodeCmd(CapsuleTag parentTag, String varName);
        void DoNewCollectionCmd(CapsuleTag parentTag);
        void DoDeleteCollectionCmd(CapsuleTag parentTag, string collName);
        void DoNewActionCmd(CapsuleTag parentTag);
        void DoDeleteActionCmd(CapsuleTag parentTag, String actionName);
        void DoNewReferenceCmd(CapsuleTag parentTag);
        void DoEditReferenceCmd(CapsuleTag parentTag, String refName);
        /// <summary>
        /// The new base type is given as a CapsuleTag, whereas DoChangeAttributeBaseType takes a
        /// type name string.
        /// </summary>
        void DoChangeReferenceBaseType(CapsuleTag parentTag, String refName, CapsuleTag newBaseTypeTag);
        void DoDeleteReferenceCmd(CapsuleTag parentTag, String refName);
        void DoNewTriggerCmd(CapsuleTag parentTag, String triggerName = null);        
        void DoEditTriggerCmd(CapsuleTag parentTag, String triggerName);
        /// <summary>
        /// allocCfgIndex selects one of the action's allocation configurations by position.
        /// </summary>
        void DoEditActionAllocateConfig(CapsuleTag actionTag, int allocCfgIndex);
        void DoEditActionMarketConfig(CapsuleTag actionTag);      
        void DoEditModelItem(ModelItemLocator itemLoc);        
        void DoCommitAllEditorChanges();
        void DoLoadScenarioResult();
        /// <summary>
        /// Returns whether loading succeeded. scenarioResult comes back as Object, so callers must
        /// cast it.
        /// </summary>
        bool DoLoadScenarioResult(String filePath, String scenarioName, out Object scenarioResult, bool isRosterDeserialization = false);
        void DoShowErrorList();        
        void DoShowTaskProgressPane(bool onlyActivate);       
        void DoApplyModelStyleSheet(String styleSheetName);
        void DoLinePlotCmd(IModelTreeNode item, CapsuleTag ownerTag);
        void DoOverviewResults();       
        void DoNewChartManagerCmd();
        void DoViewChartManager(String chartMgrName);
        void DoFloatDiagramChart(CapsuleTag ownerTag, String chartName);
        void DoIncludeComponentCmd(CapsuleTag targetTag);
        void DoRemoveComponentInclusionCmd(CapsuleTag includerTag, String compInclId);
        void DoUpdateComponentInclusionCmd(CapsuleTag includerTag, String compInclId);
        void ActivateOrCloseControlByGuid(Type controlType, String guid, bool activate, bool close);        
        void ShowModelConfigControl();
        /// <summary>
        /// Create new Data tabel by passing isr name
        /// </summary>
        /// <param name="isrName">Its IRS name </param>
        void DoDataTableCmd(String isrName, IModelTreeNode item, bool isAdjacentView);
        void RegisterNewDockablePanel(IDockableControl panel);
        /// <summary>
        /// This overload also reports, through new_dock_panel_created, whether registering made a
        /// new dock panel.
        /// </summary>
        void RegisterNewDockablePanel(IDockableControl panel, out bool new_dock_panel_created);        
        /// <summary>
        /// The generic constraint returns the panel's own type, so callers need no cast. activate
        /// defaults to false.
        /// </summary>
        T FindRegisterDockablePanelOfType<T>(T panel, bool activate = false) where T : IDockableControl;
        void CreatePanelGrouping(IEnumerable<IDockableControl> list, String title);
        void DoPivotViewModelRun(String isr);
        void DoViewModelRun(String isr);
        void DoViewModelRunInSpreadsheet(String isrUid);
        /// <summary>
        /// format is a plain string and style defaults to Horizontal.
        /// </summary>
        void DoExportModelRun(String isr, String format, ReportingStyle style = ReportingStyle.Horizontal);
        String DoSaveModelRunToDisk(String isr);
        void DoModelRunDiff(String isr1, String isr2);
        /// <summary>
        /// removeFromDisk decides whether stored results are deleted as well as unloaded.
        /// </summary>
        void DoUnloadModelRun(String isr, bool removeFromDisk);
        void DoUnloadAllModelRun(bool removeFromDisk);
        void DoRenameModelRun(String isr);
        void DoUpdateResultsMenu();
        void DoExportActionLogRun(String isrUid);
        void DoViewActionLogRun(String isrUid);
        /// <summary>
        /// Looks up the run by name and the variable by node.
        /// </summary>
        void DoViewCausalTracingTableRun(string isrName, IModelTreeNode variable, bool selectedEntities);
        /// <summary>
        /// This overload takes already loaded scenario results and element names instead of a run
        /// name and node.
        /// </summary>
        void DoViewCausalTracingTableRun(List<Object> scenarioResultList, string componentName, bool isCollectionComponentType, string elementName, string entityId);
        void DoEditSaveList(String rc);
        void DoDeleteSaveList(String rc);
        void DoCreateSaveList(String rc);
        void DoRenameSaveList(String guid);      
        void DoCreateDataEntityTypesOfMapping(IModelDataFileMapping mapping);
        IEnumerable<IVLineChart> GetDockableVLineCharts();
        IEntityCriteriaSelectorManager GetEntityCriteriaSelectorManager();
        void DoShowDataSourceMappingControl(IModelDataFileMapping mapping);
        void DoShowDataSourceMappingControl(IModelDataSetFile timeSeriesFile);
        void DoOpenSpreadsheet(String filename);
        /// <summary>
        /// The last parameter is an int, not a bool, despite its name.
        /// </summary>
        void DoScenarioResultDiffDataTable(List<Object> scenarioResultList, string componentName, string elementName, string elementType, string entityId, int hasDataOnlyOneResult);
        void DoViewOptimizations();
        void DoViewSensitivities();
        bool IsModelRun();
        Object GetModelDocument();
        void ResetAllSliders(bool isResetForAllSliders);
        void DoViewReport(String uniqueId);
        void DoSaveReportToDisk(String uniqueId);
        void DoRenameReport(String uniqueId);
        void DoUnloadReport(String uniqueId, bool b);
        void DoLoadReport();
        void DoShowScenarioRoster();
        List<Object> DoScenarioView(string isrUid);
        void DoShowElementInDiagram(string elementName, ModelTreeNodeType elementType, IModelTreeNode capsule);
        void DoGetElementEditor(string elementName, ModelTreeNodeType elementType, IModelTreeNode capsule);
        List<IModelTreeNode> DoGetVariablesOfCauses(IModelTreeNode variable);
        List<IModelTreeNode> DoGetVariablesOfUses(IModelTreeNode variable);
        void DoPlotVariable(IModelTreeNode variable, List<Object> scenarioResultList, IModelTreeNode capsule, string entityId);
        void DoPlotCauses(IModelTreeNode variable, List<Object> scenarioResultList, IModelTreeNode capsule, string entityId);
        void DoPlotUses(IModelTreeNode variable, List<Object> scenarioResultList, IModelTreeNode capsule, string entityId);
        void DoCausalTree(IModelTreeNode variable, bool isCausalTree);
        void DoCausalTreeDiagram(IModelTreeNode variable, int diagramType);
        void DoCausalTreeMenuItem(IModelTreeNode variableOfCausalTracing, Object contextMenu);
        void DoUpdateDataTableMenuItem(IModelTreeNode variable, Object element);
        void DoUpdateCausalTracingTableContextMenuItem(IModelTreeNode variableOfCausalTracing, Object contextMenu);
        void DoPlotMenuItem(IModelTreeNode variable, Object contextMenu);
        /// <summary>
        /// Progress hooks for background runtime tasks. The task and result are untyped, so
        /// implementations cast them.
        /// </summary>
        void RuntimeTaskFinished(Object task, Object result);
        void RuntimeTaskCreated(Object task);
        void IterationStarted();
        void DoExportBuiltinFileToExcel(IModelDataSetFile builtinDataSetFile);
        /// <summary>
        /// Returns a Task, so callers must await or observe it. The argument and the result are
        /// both untyped.
        /// </summary>
        System.Threading.Tasks.Task<Object> DoCreateInitializationDataTemplate(Object initializationDataAdapter);
        void DoUpdateTidyExcel(Object dataReader, String fileName);
        void DoExportGridViewToExcel(Object gridView);
        void DoExportEquationsViewToExcel();
        void DoExportSensitivityReportToTidyFormat(Object runtimeTaskReportSensitivity, Object chartControl, Object parentForm);
        void DoExportSensitivityReportToCsv(Object runtimeTaskReportSensitivity, Object parentControl, Object parentForm);
        void DoExportOptimizationReportToCsv(Object runtimeTaskReportOptimization, Object parentControl, Object parentForm);
        void DoShowDataStyleWizard();
        string DoGetModelStorageDirPath();
        bool DoIsOverWriteResults();       
    }

    #endregion IAppCommandTarget

    /// <summary>
    /// Handlers receive only the sender. No event data is carried.
    /// </summary>
    public delegate void CriteriaChangedEventHandler(Object sender);
}
