/*
 * Event arguments for visibility criteria changes. The base class holds every field with protected
 * setters. Each subclass constructor fills only the fields its kind of change uses: a scenario
 * name and ignored flag, a set of entity type names, or one entity type attribute with its
 * accepted values. The clear-all kind fills none.
 */
using System.Collections.Generic;
using System.Linq;

namespace SynoLio.Results
{
    public class VisibilityCriteriaChangedEventArgs : System.EventArgs
    { 
        public bool ScenarioIgnored { get; protected set; }

        public IEnumerable<string> EntityTypeNames { get; protected set; }

        public string Attribute { get; protected set; }

        public bool Tracked { get; protected set; }
        /// <summary>
        /// Always the opposite of Tracked, so arguments that never set Tracked, such as the
        /// clear-all case, report Ignored as true.
        /// </summary>
        public bool Ignored => !Tracked;

        public IEnumerable<string> AttributeValues { get; protected set; }

        /// <summary>
        /// Both collections start empty rather than null, so kinds that do not set them can still
        /// be enumerated.
        /// </summary>
        public VisibilityCriteriaChangedEventArgs()
        {
            EntityTypeNames = Enumerable.Empty<string>();
            AttributeValues = Enumerable.Empty<string>();
        }
    }

    public class Scenario_VisibilityCriteriaChangedEventArgs : VisibilityCriteriaChangedEventArgs
    {
        public string ScenarioName { get; private set; }

        public Scenario_VisibilityCriteriaChangedEventArgs(string scenarioName, bool ignored)
        {
            ScenarioName = scenarioName;
            ScenarioIgnored = ignored;
            // Tracked is kept as the inverse of ScenarioIgnored, so Ignored matches the flag
            // passed in.
            Tracked = !ignored;
        }
    }

    public class ClearAll_VisibilityCriteriaChangedEventArgs : VisibilityCriteriaChangedEventArgs
    {
        public ClearAll_VisibilityCriteriaChangedEventArgs() { }
    }
    public class EntityType_VisibilityCriteriaChangedEventArgs : VisibilityCriteriaChangedEventArgs
    {
        public EntityType_VisibilityCriteriaChangedEventArgs(IEnumerable<string> EntityTypeName, bool tracked)
        {
            EntityTypeNames = EntityTypeName;
            Tracked = tracked;
        }

        /// <summary>
        /// Wraps the single name in a one-element array.
        /// </summary>
        public EntityType_VisibilityCriteriaChangedEventArgs(string EntityTypeName, bool tracked)
            : this(new[] {EntityTypeName }, tracked) {}
    }
    public class Attribute_VisibilityCriteriaChangedEventArgs : VisibilityCriteriaChangedEventArgs
    {
        public Attribute_VisibilityCriteriaChangedEventArgs(string lEntityTypeName, string lAttributeName,
            IEnumerable<string> lAcceptedValues, bool ltracked)
        {
            EntityTypeNames = new[] {lEntityTypeName};
            Attribute = lAttributeName;
            AttributeValues = lAcceptedValues;
            Tracked = ltracked;
        }

        public Attribute_VisibilityCriteriaChangedEventArgs(string lEntityTypeName, string lAttributeName,
            string lAcceptedValue, bool ltracked)
            : this(lEntityTypeName, lAttributeName, new[] { lAcceptedValue }, ltracked) { }

        /// <summary>
        /// Uses an empty list of accepted values and tracked false.
        /// </summary>
        public Attribute_VisibilityCriteriaChangedEventArgs(string lEntityTypeName, string lAttributeName)
            : this(lEntityTypeName, lAttributeName, new List<string>(), false) { }
    }
}
