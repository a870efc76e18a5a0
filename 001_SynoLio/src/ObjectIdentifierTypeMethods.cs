/*
 * Sorts each identifier type into a broad category (function, variable, model object, collection
 * or other) with one switch whose case lists fall through to a shared result. Any type not listed,
 * such as Model or Unknown, ends up as Other.
 */
namespace SynoLio
{
  public static class ObjectIdentifierTypeMethods
  {
    public static ObjectIdentifierCategory ToCategory(this ObjectIdentifierType oit)
    {
      ObjectIdentifierCategory returnValue;

      switch (oit)
      {
        // LookupFunction and LookupFunctionCall are both functions here, and so is MACRO.
        case ObjectIdentifierType.LookupFunction:
        case ObjectIdentifierType.Logarithmic:
        case ObjectIdentifierType.Comparison:
        case ObjectIdentifierType.Numerical:
        case ObjectIdentifierType.NewFunction:
        case ObjectIdentifierType.Trigonometric:
        case ObjectIdentifierType.UnknownFunction:
        case ObjectIdentifierType.FunctionAggregation:
        case ObjectIdentifierType.StringFunction:
        case ObjectIdentifierType.Random:
        case ObjectIdentifierType.MACRO:
        case ObjectIdentifierType.TimeFunction:
        case ObjectIdentifierType.DynamicFunction:
        case ObjectIdentifierType.LookupFunctionCall:
        case ObjectIdentifierType.GetCategory:
        case ObjectIdentifierType.BooleanFunction:
          returnValue = ObjectIdentifierCategory.Function;
          break;
        case ObjectIdentifierType.Constant: // includes constants
        // Attributes and references, including their model-level and referenced forms, are grouped
        // with variables.
        case ObjectIdentifierType.Variable:
        case ObjectIdentifierType.ReferencedVariable:
        case ObjectIdentifierType.Reference:
        case ObjectIdentifierType.ModelVariable:
        case ObjectIdentifierType.ModelReferencedVariable:
        case ObjectIdentifierType.ModelReference:
        case ObjectIdentifierType.NewIdentifier:
        case ObjectIdentifierType.Attribute:
        case ObjectIdentifierType.ReferencedAttribute:
          returnValue = ObjectIdentifierCategory.Variable;
          break;
        // Trigger counts as a model object here, while ToObjectIdentifierType maps the Trigger
        // node kind to Variable, so a trigger node ends up in the Variable category.
        case ObjectIdentifierType.Action:
        case ObjectIdentifierType.Entity:
        case ObjectIdentifierType.Trigger:
          returnValue = ObjectIdentifierCategory.ModelObjects;
          break;
        case ObjectIdentifierType.Collection:
        // Conditional and collection variables share the Collections category with plain and
        // referenced collections.
        case ObjectIdentifierType.Conditional:
        case ObjectIdentifierType.ReferencedCollection:
        case ObjectIdentifierType.CollectionVariable:
          returnValue = ObjectIdentifierCategory.Collections;
          break;
        default:
          returnValue = ObjectIdentifierCategory.Other;
          break;
      }
      return returnValue;
    }
  }
}
