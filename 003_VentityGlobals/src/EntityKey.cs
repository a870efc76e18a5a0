using System;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    /// <summary>
    /// Provides a complete unique key for the structure <see cref="Entity"/>
    /// </summary>
    [Serializable]
    public class EntityKey : IEntityKey, IEquatable<EntityKey>
    {
        /// <summary>
        /// Structure unique name inside the "Workspace.NodeMemmory.Structures(Workspace.NodeMemmory.Structures.Count - 1)"
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Structure unique numeric id.
        /// </summary>
        public uint UId { get; set; }

        /// <summary>
        /// Time.
        /// </summary>
        private double? _time;  
        /// <summary>
        /// Strucutre scope time.
        /// </summary>
        public double? Time
        {
            get
            {
                // An unset time reads as 0.0, but equality and hashing use the backing field. A
                // key whose time was never set therefore differs from one set to 0.0.
                if (!_time.HasValue)
                    return 0.0;
                else
                    return _time;
            }
            set
            {
                _time = value;
            }
        }

        /// <summary>
        /// CalendarTime.
        /// </summary>
        private DateTime? _calendarTime;
        /// <summary>
        /// Structure scope calendar time.
        /// </summary>
        public DateTime? CalendarTime
        {
            get
            {
                // An unset calendar time reads as DateTime.MinValue, while equality still tells it
                // apart from an explicit MinValue.
                if (!_calendarTime.HasValue)
                    return DateTime.MinValue;
                else
                    return _calendarTime;
            }
            set
            {
                _calendarTime = value;
            }
        }

        /// <summary>
        /// Tests for equality.
        /// </summary>
        /// <param name="other">The to be compared object.</param>
        /// <returns>True is the objects are equal.</returns>
        public bool Equals(EntityKey other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Name is not part of the key, so keys that differ only by name are equal.
            return this._time.Equals(other._time)
                && this._calendarTime.Equals(other._calendarTime)
                && this.UId.Equals(other.UId);               
        }

        /// <summary>
        /// Tests for reference and value equality.
        /// </summary>
        /// <param name="obj">The object to check.</param>
        /// <returns>True if the objcet is the same as the current instance.</returns>
        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The class is not sealed, so a derived instance never equals a base instance.
            if (obj.GetType() != this.GetType())
                return false;

            return Equals((EntityKey)obj);
        }

        /// <summary>
        ///  Used to generate an integer which is a representation of combined fields.
        /// </summary>
        /// <returns>The has code.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                int multiplier = 31; //Prime number
                int hash = 1;
                hash = (multiplier * hash) + UId.GetHashCode();
                // Unset values add 0. For example, UId 5 with both times unset gives 1 * 31 + 5 =
                // 36, then 36 * 31 = 1116, then 1116 * 31 = 34596.
                hash = (multiplier * hash) + (!_time.HasValue ? 0 : _time.GetHashCode());
                hash = (multiplier * hash) + (!_calendarTime.HasValue ? 0 : _calendarTime.GetHashCode());
                return hash;
            }
        }

        /// <summary>
        /// Defines the left operator.
        /// </summary>
        /// <param name="left">The left object.</param>
        /// <param name="right">The right object.</param>
        /// <returns>True if the given objects are equal.</returns>
        public static bool operator ==(EntityKey left, EntityKey right)
        {
            // The static object.Equals handles null operands and identical references before
            // calling the virtual Equals.
            return Equals(left, right);
        }

        /// <summary>
        /// Defines the left operator.
        /// </summary>
        /// <param name="left">The left object.</param>
        /// <param name="right">The right object.</param>
        /// <returns>True if the given objects are NOT equal.</returns>
        public static bool operator !=(EntityKey left, EntityKey right)
        {
            return !Equals(left, right);
        }
    }
}
