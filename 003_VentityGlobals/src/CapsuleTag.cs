using System;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    /// <summary>
    /// Identifies a capsule of the model hierarchy (an entity type, a diagram...) by its type and
    /// name. Two tags with the same type and name are equal.
    /// </summary>
    public sealed class CapsuleTag : IEquatable<CapsuleTag>
    {
        public ModelTreeNodeType TargetType { get; }

        public string TargetName { get; }

        public CapsuleTag(ModelTreeNodeType targetType, string targetName)
        {
            TargetType = targetType;
            TargetName = targetName;
        }

        /// <summary>
        /// The type and the name joined by a colon, e.g. "EntityType:Soldier".
        /// </summary>
        public string ToStorableString()
        {
            return $"{TargetType}:{TargetName}";
        }

        public override string ToString()
        {
            return ToStorableString();
        }

        public override bool Equals(object other)
        {
            return Equals(other as CapsuleTag);
        }

        public bool Equals(CapsuleTag other)
        {
            return !ReferenceEquals(other, null) && TargetType == other.TargetType && TargetName == other.TargetName;
        }

        public static bool operator ==(CapsuleTag obj1, CapsuleTag obj2)
        {
            return ReferenceEquals(obj1, null) ? ReferenceEquals(obj2, null) : obj1.Equals(obj2);
        }

        public static bool operator !=(CapsuleTag obj1, CapsuleTag obj2)
        {
            return !(obj1 == obj2);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (17 * 31 + TargetType.GetHashCode()) * 31 + (TargetName?.GetHashCode() ?? 0);
            }
        }
    }
}
