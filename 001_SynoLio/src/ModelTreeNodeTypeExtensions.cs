/*
 * Classifies model tree node kinds. It maps each kind to the identifier type used in expressions,
 * gives a spaced display name, and groups kinds into capsules, variables and controls. The groups
 * do not match the identifier mapping exactly: TableFunction counts as a variable kind but maps to
 * LookupFunction, and Trigger maps to Variable but belongs to no group.
 */
using System;
using System.Text.RegularExpressions;

namespace SynoLio
{
  public static class ModelTreeNodeTypeExtensions
  {
    public static ObjectIdentifierType ToObjectIdentifierType(this ModelTreeNodeType type)
    {
      // ActionCause has no case, so it throws ArgumentOutOfRangeException, as does any value
      // outside the enum.
      switch (type)
      {
        case ModelTreeNodeType.Model: return ObjectIdentifierType.Model;
        case ModelTreeNodeType.EntityType: return ObjectIdentifierType.Entity;
        // Diagrams, model maps, components, controls and visualization kinds all map to Unknown.
        case ModelTreeNodeType.Diagram: return ObjectIdentifierType.Unknown;
        case ModelTreeNodeType.ModelMap: return ObjectIdentifierType.Unknown;
        case ModelTreeNodeType.Component: return ObjectIdentifierType.Unknown;
        case ModelTreeNodeType.Action: return ObjectIdentifierType.Action;
        case ModelTreeNodeType.Collection: return ObjectIdentifierType.Collection;
        case ModelTreeNodeType.Reference: return ObjectIdentifierType.Reference;
        case ModelTreeNodeType.Attribute:  return ObjectIdentifierType.Attribute;
        // Var Types Below
        case ModelTreeNodeType.Aggregate: return ObjectIdentifierType.Variable;
        case ModelTreeNodeType.Auxiliary: return ObjectIdentifierType.Variable;
        case ModelTreeNodeType.Stock: return ObjectIdentifierType.Variable;
        case ModelTreeNodeType.Flow: return ObjectIdentifierType.Variable;
        case ModelTreeNodeType.Data: return ObjectIdentifierType.Variable;
        case ModelTreeNodeType.Conveyor: return ObjectIdentifierType.Variable;
        // Control Types
        case ModelTreeNodeType.Plot: return ObjectIdentifierType.Unknown;
        case ModelTreeNodeType.RichText: return ObjectIdentifierType.Unknown;
        case ModelTreeNodeType.Button: return ObjectIdentifierType.Unknown;
        case ModelTreeNodeType.Slider: return ObjectIdentifierType.Unknown;
        case ModelTreeNodeType.MultiSlider: return ObjectIdentifierType.Unknown;
        case ModelTreeNodeType.MultiChart: return ObjectIdentifierType.Unknown;
        case ModelTreeNodeType.Image: return ObjectIdentifierType.Unknown;
        // Function Types
        case ModelTreeNodeType.TableFunction: return ObjectIdentifierType.LookupFunction;
        // Other Types
        case ModelTreeNodeType.Trigger: return ObjectIdentifierType.Variable;
        case ModelTreeNodeType.VisualizationDefinition: return ObjectIdentifierType.Unknown;
        case ModelTreeNodeType.VisualizationMapping: return ObjectIdentifierType.Unknown;
        case ModelTreeNodeType.VisualizationViewer: return ObjectIdentifierType.Unknown;
        // V2
        case ModelTreeNodeType.Macro: return ObjectIdentifierType.MACRO;
        default: throw new ArgumentOutOfRangeException("type");
      }
    }
    
    public static string GetDisplayName(this ModelTreeNodeType type)
    {
      switch (type)
      {
        case ModelTreeNodeType.Plot: return "Chart";
        case ModelTreeNodeType.MultiSlider: return "Multi-Slider";
        case ModelTreeNodeType.MultiChart: return "Multi-Chart";
        case ModelTreeNodeType.Component: return "Component";
        case ModelTreeNodeType.RichText: return "Text";
        // The regex splits before each capital letter that is not at the start. For example,
        // TableFunction becomes "Table Function" and VisualizationViewer becomes "Visualization
        // Viewer". The cases above replace the spaced names for the kinds they list.
        default: return string.Join(" ", Regex.Split(type.ToString(), @"(?<=\S)(?=[A-Z])"));
      }
    }

    public static bool IsACapsuleType(this ModelTreeNodeType type)
    {
      return type == ModelTreeNodeType.EntityType ||
             type == ModelTreeNodeType.Model ||
             type == ModelTreeNodeType.Collection ||
             type == ModelTreeNodeType.Component ||
             type == ModelTreeNodeType.Macro;
       
    }
    public static bool IsAVariableType(this ModelTreeNodeType type)
    {
      // Trigger and Attribute are not counted as variable kinds here.
      return type == ModelTreeNodeType.Aggregate  || 
             type == ModelTreeNodeType.Auxiliary  ||
             type == ModelTreeNodeType.Conveyor   ||
             type == ModelTreeNodeType.Data       ||
             type == ModelTreeNodeType.Flow       ||
             type == ModelTreeNodeType.Stock      ||
             type == ModelTreeNodeType.TableFunction;
    }
    public static bool IsAControlType(this ModelTreeNodeType type)
    {
      // These are exactly the kinds that ToObjectIdentifierType lists under its control comment;
      // the visualization kinds are left out.
      return type == ModelTreeNodeType.Button      ||
             type == ModelTreeNodeType.MultiSlider ||
             type == ModelTreeNodeType.Image       ||
             type == ModelTreeNodeType.MultiChart  ||
             type == ModelTreeNodeType.Plot        ||
             type == ModelTreeNodeType.RichText    ||
             type == ModelTreeNodeType.Slider;
    }
  }
}
