/*
 * Identifies an entity by its unique id together with an optional simulation time and calendar
 * time, and gives it value equality so keys can be compared and hashed. Equality and hashing use
 * the raw backing fields, not the Time and CalendarTime getters, and they ignore Name.
 */
using System;

namespace SynoLio
{

    [Serializable]
    public class EntityKey : IEquatable<EntityKey>
    {
        private double? _time;
        private DateTime? _calendarTime;

        public String Name { get; set; }

        public UInt32 UId { get; set; }

        public double? Time
        {
            // An unset time reads as 0.0. Equality still tells an unset time from an explicit 0.0,
            // because it compares the field.
            get { return !_time.HasValue ? (double?)0.0 : _time; }
            set { _time = value; }
        }

        public DateTime? CalendarTime
        {
            // An unset calendar time reads as DateTime.MinValue, but equality and hashing still
            // see it as unset.
            get { return !_calendarTime.HasValue ? DateTime.MinValue : _calendarTime; }
            set { _calendarTime = value; }
        }

        #region IEquatable<EntityKey>

        public bool Equals(EntityKey other)
        {
            if (other is null) return false;

            return ReferenceEquals(this, other)
                ? true
                : _time.Equals(other._time)
                 && _calendarTime.Equals(other._calendarTime)
                 && UId.Equals(other.UId);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((EntityKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unset times add 0, so keys that are equal by field get equal hashes. For
                // example, UId 5 with no times gives ((31 + 5) * 31) * 31 = 34596.
                var hashCode = 31 + UId.GetHashCode();
                hashCode = hashCode * 31 + (!_time.HasValue ? 0 : _time.GetHashCode());
                hashCode = hashCode * 31 + (!_calendarTime.HasValue ? 0 : _calendarTime.GetHashCode());
                return hashCode;
            }
        }

        public static bool operator ==(EntityKey left, EntityKey right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(EntityKey left, EntityKey right)
        {
            return !Object.Equals(left, right);
        }

        #endregion
    }
}
