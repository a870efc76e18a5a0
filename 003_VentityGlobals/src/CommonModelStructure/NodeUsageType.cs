namespace VentityGlobals.CommonModelStructure
{
    public enum NodeUsageType
    {
        /// <summary>
        /// Only named instances of nodes that are used in code generation are considered (entities without instances will therefore not be considered). 
        /// </summary>
        OnlyNodeUsedInCodeGeneration,

        /// <summary>
        /// Any instance of nodes are considered. 
        /// </summary>
        AnyUsage
    }
}
