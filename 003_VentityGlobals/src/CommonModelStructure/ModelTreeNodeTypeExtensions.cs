/*
 * Classifies model tree node types. Each type maps to an object identifier category and a
 * user-facing name, and can be tested for membership in the capsule, variable and control groups.
 * The groups do not line up exactly with the identifier mapping, so adding or moving a type may
 * need matching edits in several switches.
 */
using System;

namespace VentityGlobals.CommonModelStructure
{
    public static class ModelTreeNodeTypeExtensions
    {
        /// <summary>
        /// Five variable kinds collapse to Variable, while diagram, component and UI kinds become
        /// Unknown; for example, Stock gives Variable and Plot gives Unknown.
        /// </summary>
        public static ObjectIdentifierType ToObjectIdentifierType(this ModelTreeNodeType type)
        {
            switch (type)
            {
                case ModelTreeNodeType.Model: return ObjectIdentifierType.Model;
                case ModelTreeNodeType.EntityType: return ObjectIdentifierType.Entity;
                case ModelTreeNodeType.Diagram: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.Component: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.Action: return ObjectIdentifierType.Action;
                case ModelTreeNodeType.Collection: return ObjectIdentifierType.Collection;
                case ModelTreeNodeType.Reference: return ObjectIdentifierType.Reference;
                case ModelTreeNodeType.Attribute: return ObjectIdentifierType.Attribute;
                case ModelTreeNodeType.Aggregate: return ObjectIdentifierType.Variable;
                case ModelTreeNodeType.Auxiliary: return ObjectIdentifierType.Variable;
                case ModelTreeNodeType.Stock: return ObjectIdentifierType.Variable;
                case ModelTreeNodeType.Flow: return ObjectIdentifierType.Variable;
                case ModelTreeNodeType.Data: return ObjectIdentifierType.Variable;
                case ModelTreeNodeType.Plot: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.RichText: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.Button: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.Slider: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.Container: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.MultiChart: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.Image: return ObjectIdentifierType.Unknown;
                // TableFunction is kept apart from Variable here, although IsAVariableType counts
                // it as a variable.
                case ModelTreeNodeType.TableFunction: return ObjectIdentifierType.LookupFunction;
                case ModelTreeNodeType.Trigger: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.VisualizationDefinition: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.VisualizationMapping: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.VisualizationViewer: return ObjectIdentifierType.Unknown;
                case ModelTreeNodeType.Macro: return ObjectIdentifierType.MACRO;
                // Any value not listed throws rather than returning Unknown, so every new
                // ModelTreeNodeType member must be added to this switch.
                default: throw new ArgumentOutOfRangeException("type");
            }
        }
        /// <summary>
        /// Four types get fixed names; every other member name, such as TableFunction, is passed
        /// through JalsaRio.StringUtils.CamelCaseToPhrase.
        /// </summary>
        public static string GetDisplayName(this ModelTreeNodeType type)
        {
            switch (type)
            {
                case ModelTreeNodeType.Plot: return "Chart";
                // Container is shown as Multi-Slider instead of a phrase built from its member
                // name.
                case ModelTreeNodeType.Container: return "Multi-Slider";
                case ModelTreeNodeType.MultiChart: return "Multi-Chart";
                case ModelTreeNodeType.Component: return "Component";
                default: return JalsaRio.StringUtils.CamelCaseToPhrase(type.ToString());
            }
        }
        public static bool IsACapsuleType(this ModelTreeNodeType type)
        {
            // True for exactly five kinds: EntityType, Model, Collection, Component and Macro.
            return type == ModelTreeNodeType.EntityType ||
                   type == ModelTreeNodeType.Model ||
                   type == ModelTreeNodeType.Collection ||
                   type == ModelTreeNodeType.Component ||
                   type == ModelTreeNodeType.Macro;
        }

        /// <summary>
        /// Unlike ToObjectIdentifierType, this counts TableFunction alongside the five kinds that
        /// map to Variable.
        /// </summary>
        public static bool IsAVariableType(this ModelTreeNodeType type)
        {
            switch (type)
            {
                case ModelTreeNodeType.Aggregate:
                case ModelTreeNodeType.Auxiliary:
                case ModelTreeNodeType.Data:
                case ModelTreeNodeType.Flow:
                case ModelTreeNodeType.Stock:
                case ModelTreeNodeType.TableFunction:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Seven control kinds; Trigger and the visualization kinds also map to Unknown but are
        /// excluded here.
        /// </summary>
        public static bool IsAControlType(this ModelTreeNodeType type)
        {
            switch (type)
            {
                case ModelTreeNodeType.Button:
                case ModelTreeNodeType.Container:
                case ModelTreeNodeType.Image:
                case ModelTreeNodeType.MultiChart:
                case ModelTreeNodeType.Plot:
                case ModelTreeNodeType.RichText:
                case ModelTreeNodeType.Slider:
                    return true;
                default:
                    return false;
            }
        }
    }
}
