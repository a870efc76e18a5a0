/*
 * Sorts identifier kinds into five broad categories through one stateless extension method, so
 * code holding an ObjectIdentifierType can call value.ToCategory() instead of repeating the
 * grouping. Each call is a single switch that falls through stacked case labels to one assignment
 * per group.
 */
using System;

namespace VentityGlobals
{
    public static class ObjectIdentifierTypeMethods
    {
        /// <summary>
        /// Each stacked case label shares the assignment below it. For example, both Random and
        /// MACRO land in the Function group, and both Constant and Attribute land in Variable.
        /// </summary>
        public static ObjectIdentifierCategory ToCategory(this ObjectIdentifierType oit)
        {
            ObjectIdentifierCategory category;
            switch (oit)
            {
                case ObjectIdentifierType.Logarithmic:
                case ObjectIdentifierType.Comparison:
                case ObjectIdentifierType.Numerical:
                case ObjectIdentifierType.NewFunction:
                case ObjectIdentifierType.Trigonometric:
                case ObjectIdentifierType.UnknownFunction:
                case ObjectIdentifierType.LookupFunction:
                case ObjectIdentifierType.FunctionAggregation:
                case ObjectIdentifierType.StringFunction:
                case ObjectIdentifierType.Random:
                case ObjectIdentifierType.MACRO:
                case ObjectIdentifierType.TimeFunction:
                case ObjectIdentifierType.DynamicFunction:
                case ObjectIdentifierType.LookupFunctionCall:
                    {
                        category = ObjectIdentifierCategory.Function;
                    }
                    break;
                case ObjectIdentifierType.Variable:
                case ObjectIdentifierType.ReferencedVariable:
                case ObjectIdentifierType.Reference:
                case ObjectIdentifierType.ModelVariable:
                case ObjectIdentifierType.ModelReferencedVariable:
                case ObjectIdentifierType.ModelReference:
                case ObjectIdentifierType.NewIdentifier:
                case ObjectIdentifierType.Constant:
                case ObjectIdentifierType.Attribute:
                case ObjectIdentifierType.ReferencedAttribute:
                    {
                        category = ObjectIdentifierCategory.Variable;
                    }
                    break;
                // Action and Entity are the only two kinds that map to ModelObjects.
                case ObjectIdentifierType.Action:
                case ObjectIdentifierType.Entity:
                    {
                        category = ObjectIdentifierCategory.ModelObjects;
                    }
                    break;
                case ObjectIdentifierType.Conditional:
                case ObjectIdentifierType.Collection:
                case ObjectIdentifierType.ReferencedCollection:
                case ObjectIdentifierType.CollectionVariable:
                    {
                        category = ObjectIdentifierCategory.Collections;
                    }
                    break;
                // Unknown is listed only for clarity, since default already catches it. Any enum
                // member not named above, and any integer cast to the enum that has no named
                // member, also yields Other. An enum member added later without a case here is
                // therefore reported as Other.
                case ObjectIdentifierType.Unknown:
                default:
                    {
                        category = ObjectIdentifierCategory.Other;
                    }
                    break;
            }
            return category;
        }
    }
}
