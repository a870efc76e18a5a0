using System;



namespace SynoLio
{
    /// <summary>
    /// Used for looping (generally at the top-level of the model only).
    /// </summary>
    public enum CustomPeriod
    {
        /// <summary>
        /// No looping should be done, although not using this enum, you may achieve the same effect
        /// by using a boolean looping comparison variable that you define.
        /// </summary>
        None,
        /// <summary>
        /// Loop every month, usefull in economic calculations.
        /// </summary>
        Monthly,
        /// <summary>
        /// Loop every year, usefull in economic calculations.
        /// </summary>
        Annual
    }

    /// <summary>
    /// State of a model run.
    /// </summary>
    public enum ModelRunStatusCodes
    {
        /// <summary>
        /// Lifecycle order of a run, from None through Initializing, Running and Saving to
        /// Complete, or Error.
        /// </summary>
        None,
        Initializing,
        Running,
        Saving,
        Complete,
        Error
    }

    /// <summary>
    /// Broad category of an identifier found in an expression.
    /// </summary>
    public enum ObjectIdentifierCategory
    {
        /// <summary>
        /// Coarse grouping used alongside ObjectIdentifierType when classifying expression tokens.
        /// </summary>
        Function,
        Variable,
        ModelObjects,
        Collections,
        Actions,
        Other
    }

    /// <summary>
    /// Kind of an identifier found in an expression.
    /// </summary>
    public enum ObjectIdentifierType
    {
        /// <summary>
        /// Unknown is the first member, so a default-initialised field of this type reads as
        /// Unknown.
        /// </summary>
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
        Trigger,
        GetCategory,
        BooleanFunction,
        /// <summary>
        /// EOF and WhiteSpace are token kinds rather than identifiers, so a tokenizer can use this
        /// enum for every token.
        /// </summary>
        EOF,
        WhiteSpace,
        Control,
        Delay,
        randomformula,
        LookupFunctions,
        IndependentVariable,
        GeneralFunctions,
        ConditionalFunctions,
        Strings,
        ConstantElements,
        Definitions,
        mathformula
    }

    /// <summary>
    /// State of an item in a processing list.
    /// </summary>
    public enum ProcessListStatus
    {
        /// <summary>
        /// Ready is the first member and therefore the default value of an unset field.
        /// </summary>
        Ready,
        Failed,
        Used,
        Passed
    }

    /// <summary>
    /// Error severity of a model element.
    /// </summary>
    public enum VErrorStatus
    {
        /// <summary>
        /// Ordered by severity, so None is the default and Fatal is the highest value.
        /// </summary>
        None,
        Warning,
        Fatal
    }

}
