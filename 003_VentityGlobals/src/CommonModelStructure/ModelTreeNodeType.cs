using System;

namespace VentityGlobals.CommonModelStructure
{
    /// <summary>
    /// Stored values follow the order of the members, so add new ones only at the end.
    /// </summary>
    public enum ModelTreeNodeType
    {
        /// <summary>
        /// The kinds of node in the model tree.
        /// </summary>
        Action,
        Aggregate,
        Attribute,
        Auxiliary,
        Collection,
        Component,
        Data,

        /// <summary>
        /// A layout onto which a model can be mapped.
        /// </summary>
        Diagram,

        EntityType,
        Flow,
        Macro,
        Model,
        Plot,
        Reference,
        Stock,
        TableFunction,
        Trigger,
        RichText,
        Button,
        Image,
        Slider,
        Container,
        MultiChart,

        /// <summary>
        /// A presentation definition of a Visualization including Diagram and Mapping. The mapping knows about Diagram. Mapping is not yet a node type.
        /// </summary>
        VisualizationDefinition,

        VisualizationMapping,

        /// <summary>
        /// Shows a visualization that has been defined and mapped.
        /// </summary>
        VisualizationViewer,
    }
}
