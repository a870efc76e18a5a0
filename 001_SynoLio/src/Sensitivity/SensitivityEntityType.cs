/*
 * Groups the entities of one type together with the parameter and field names they share; the tidy
 * CSV writer uses these sets for its header columns and iterates Entities for its rows. Identity
 * is the type name, compared case-sensitively, unlike SensitivityEntity.
 */
using System;
using System.Collections.Generic;

namespace SynoLio.Sensitivity
{
    /// <summary>
    /// As in Soldiers
    /// </summary>
    public class SensitivityEntityType : IEquatable<SensitivityEntityType>, ICloneable
    {
        public SensitivityEntityType(string entitityType)
        {
            EntityType = entitityType;

            // Parameters and Fields are sets, so a name added twice is kept once.
            Parameters = new HashSet<string>();
            Fields = new HashSet<string>();
            Entities = new Dictionary<string, SensitivityEntity>();
        }

        public string EntityType { get; set; }

        //variables at time = 0, and can be controlled
        public HashSet<string> Parameters { get; set; }
        //variables in save list, can't be controlled
        public HashSet<string> Fields { get; set; }

        public Dictionary<string, SensitivityEntity> Entities { get; set; }

        public bool Equals(SensitivityEntityType other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            // The comparison is ordinal and case-sensitive, so Soldiers and soldiers are different
            // types.
            return String.Equals(EntityType, other.EntityType);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SensitivityEntityType)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 1;
                // EntityType must be non-null when this is hashed, for example as a dictionary or
                // set key.
                hash = 31 * hash + EntityType.GetHashCode();
                return hash;
            }
        }

        public static bool operator ==(SensitivityEntityType left, SensitivityEntityType right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SensitivityEntityType left, SensitivityEntityType right)
        {
            return !Equals(left, right);
        }

        public object Clone()
        {
            var net = new SensitivityEntityType(EntityType);
            foreach (var s in Parameters)
            {
                net.Parameters.Add(s);
            }
            foreach (var s in Fields)
            {
                net.Fields.Add(s);
            }
            foreach (var s in Entities)
            {
                // Each entity is cloned through SensitivityEntity.Clone, so the entity
                // dictionaries are new while their field arrays stay shared.
                net.Entities.Add(s.Key, (SensitivityEntity)s.Value.Clone());
            }
            return net;
        }
    }
}
