using System;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    /// <summary>
    /// A unique locator for a leaf node. This uniquely identifies a locatable item which does not get a separate capsule tag within the DML model hierarchy.
    /// </summary>
    public sealed class ModelItemLocator : IEquatable<ModelItemLocator>
    {
        /// <summary> The immediate parent locator
        /// </summary>
        public CapsuleTag ParentTag { get; }

        /// <summary>
        /// The type of every locatable item.
        /// </summary>
        public ModelTreeNodeType ItemType { get; }

        /// <summary> The name of the item or null in case the item is unnamed.
        /// </summary>
        public string ItemName { get; }

        /// <summary>
        /// A unique locator for a leaf node. This uniquely identifies a locatable item which does not get a separate capsule tag within the DML model hierarchy.
        /// </summary>
        /// <param name="parentTag">Specifies the parent locator {object type, object name}, which may be null in case the item is as root model child.</param>
        /// <param name="itemType">Specifies the used model tree node type.</param>
        /// <param name="itemName">Specifies the name of the model item.</param>
        public ModelItemLocator(CapsuleTag parentTag, ModelTreeNodeType itemType, string itemName)
        {
            // No argument is checked, so a null parent marks an item directly under the root model
            // and a null name marks an unnamed item.
            ParentTag = parentTag;
            ItemType = itemType;
            ItemName = itemName;
        }

        /// <summary>
        /// Prints the object.
        /// </summary>
        /// <remarks>
        /// This method is typically overridden for debugging purposes.
        /// It is the preferred way to print information about an object using the console.
        /// </remarks>
        public override string ToString()
        {
            // A null ItemName formats as empty text, so an unnamed item prints as "".
            var info = $"{this.GetType().Name} : {ItemType} \"{ItemName}\"";
            // Root model children have no parent, so the " in ..." suffix is left out for them.
            if (ParentTag != null)
                info += $" in {ParentTag.TargetType} \"{ParentTag.TargetName}\"";
            return info;
        }

        /// <summary>
        /// Compares whether this object is equal to another given object.
        /// </summary>
        /// <param name="other">The object to compare with.</param>
        /// <returns><c>True</c> in case the compared objects are equal, <c>false</c> otherwise.</returns>
        public override bool Equals(object other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // An exact type check keeps equality symmetric with other types passed as object.
            if (this.GetType() != other.GetType())
                return false;

            return this.Equals((ModelItemLocator)other);
        }

        /// <summary>
        /// Compares whether this object is equal to another given object.
        /// </summary>
        /// <param name="other">The object to compare with.</param>
        /// <returns><c>True</c> in case the compared objects are equal, <c>false</c> otherwise.</returns>
        public bool Equals(ModelItemLocator other)
        {
            if (ReferenceEquals(this, other))
                return true;

            // The comparison of other with null uses the overloaded operator, which ends in a
            // reference check, so it does not recurse. Names compare ordinally and
            // case-sensitively, and two null names are equal.
            return (other != null)
                && (ItemType == other.ItemType)
                && (ItemName == other.ItemName)
                && (ParentTag == other.ParentTag);
        }

        /// <summary>
        /// Compares whether two objects are equal.
        /// </summary>
        /// <param name="obj1">Object one.</param>
        /// <param name="obj2">Object two.</param>
        /// <returns><c>True</c> in case the compared objects are equal, <c>false</c> otherwise.</returns>
        public static bool operator ==(ModelItemLocator obj1, ModelItemLocator obj2)
        {
            // A null left operand cannot call Equals, so it is equal only to another null.
            if (ReferenceEquals(obj1, null))
                return ReferenceEquals(obj2, null);
            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Compares if two objects are not equal.
        /// </summary>
        /// <param name="obj1">Object one.</param>
        /// <param name="obj2">Object two.</param>
        /// <returns><c>True</c> in case the compared objects are equal, <c>false</c> otherwise.</returns>
        public static bool operator !=(ModelItemLocator obj1, ModelItemLocator obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Gets the hash code for this key.
        /// </summary>
        /// <returns>The hash code for this key.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Null parts add 0. With all three parts hashing to 0 the result is (527 * 31) *
                // 31 = 506447. This must stay consistent with the ParentTag comparison in Equals.
                return ((17 * 31 + (ParentTag?.GetHashCode() ?? 0)) * 31 + ItemType.GetHashCode()) * 31 + (ItemName?.GetHashCode() ?? 0);
            }
        }
    }
}
