/*
 * Holds one entity's values for a sensitivity run: parameter values by name, save-list field
 * series by name, and index maps for both. The report's tidy CSV writer reads Parameters, writing
 * NaN for a missing name, and indexes each Fields array by save-time position. Identity is the
 * entity name alone, compared without regard to case, so equality, hashing and the == operators
 * agree.
 */
using System;
using System.Collections.Generic;

namespace SynoLio.Sensitivity
{
    /// <summary>
    /// Specific Id, e.g. SmallBlast1.Soldiers.Fatalities
    /// </summary>
    public class SensitivityEntity : IEquatable<SensitivityEntity>, ICloneable
    {
        public string EntityName { get; set; } //entity id
        /// <summary>
        /// Parameters should be stored, too.
        /// </summary>
        public Dictionary<string, double> Parameters { get; set; }

        public Dictionary<string, double[]> Fields { get; set; }

        /// <summary>
        /// Must keep
        /// </summary>
        public Dictionary<string, int> ParameterIndexes { get; set; }


        public Dictionary<string, int> FieldIndexes { get; set; }

        public SensitivityEntity(string entityName)
        {
            EntityName = entityName;
            Parameters = new Dictionary<string, double>();
            Fields = new Dictionary<string, double[]>();
            ParameterIndexes = new Dictionary<string, int>();
            FieldIndexes = new Dictionary<string, int>();
        }

        public bool Equals(SensitivityEntity other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Names that differ only in case, e.g. Tank1 and TANK1, count as the same entity.
            return String.Equals(EntityName, other.EntityName, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The types must match exactly, so an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != GetType())
                return false;
            return Equals((SensitivityEntity)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 1;
                // Uses the same case-insensitive comparer as Equals, so equal entities hash alike.
                hash = 31 * hash + StringComparer.OrdinalIgnoreCase.GetHashCode(EntityName);
                return hash;
            }
        }

        public static bool operator ==(SensitivityEntity left, SensitivityEntity right)
        {
            // The static object.Equals handles null on either side before calling the overridden
            // Equals.
            return Equals(left, right);
        }

        public static bool operator !=(SensitivityEntity left, SensitivityEntity right)
        {
            return !Equals(left, right);
        }

        public object Clone()
        {
            var se = new SensitivityEntity(EntityName);
            foreach (var p in Parameters)
            {
                se.Parameters.Add(p.Key, p.Value);
            }
            foreach (var f in Fields)
            {
                // The dictionaries are new, but each field's double array is added by reference,
                // so the clone shares its series arrays with the original.
                se.Fields.Add(f.Key, f.Value);
            }
            foreach (var f in ParameterIndexes)
            {
                se.ParameterIndexes.Add(f.Key, f.Value);
            }
            foreach (var f in FieldIndexes)
            {
                se.FieldIndexes.Add(f.Key, f.Value);
            }
            return se;
        }
    }
}
