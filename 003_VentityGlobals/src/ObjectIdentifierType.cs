/*
 * Finer kinds of identifier or token in an expression, covering function families, variables,
 * references, collections, attributes, model objects, language constructs and operators.
 */
namespace VentityGlobals
{
    public enum ObjectIdentifierType
    {
        Unknown,
        Logarithmic,
        Comparison,
        Numerical,
        NewFunction,
        Variable,
        ReferencedVariable,
        Reference,
        ModelVariable,
        ModelReferencedVariable,
        ModelReference,
        NewIdentifier,
        Constant,
        Conditional,
        Trigonometric,
        Collection,
        ReferencedCollection,
        CollectionVariable, 
        LanguageConstruct, 
        UnknownFunction,  
        Action,
        Model,
        LookupFunction,
        Entity,
        FunctionAggregation,
        Attribute,
        StringFunction,
        ReferencedAttribute,
        Operator,
        Random,
        MACRO,
        TimeFunction,
        DynamicFunction,
        LookupFunctionCall,
        /// <summary>
        /// EOF and WhiteSpace are token kinds rather than named identifiers; Unknown, listed first,
        /// is the zero default.
        /// </summary>
        EOF,
        WhiteSpace
    }
}
