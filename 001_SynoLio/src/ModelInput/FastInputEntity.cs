/*
 * Holds the input values of one entity identified by an EntityKey: attribute values as index
 * pairs, variable values as index-to-double pairs, and table functions as lookup tables built from
 * x and y arrays. Two entities are equal when their EntityKeys are equal, while EqualsByUID
 * compares only the UID. GetHashCode mixes the UID, Time and CalendarTime.
 */
using System;
using System.Collections.Generic;
using SynoLio.Model;
using SynoLio.ModelInput;
using SynoLio.Variables;

namespace SynoLio.ModelInput
{
    [Serializable]
    public class FastInputEntity : IFastInputEntity, IEquatable<FastInputEntity>
    {
        public uint EntityUID { get; set; }
        public double? Time { get; set; }
        public DateTime? CalendarTime { get; set; }
        public string EntityTypeName { get; set; }
        public int EntityTypeIndex { get; set; }
        public EntityKey EntityKey { get; set; }

        public bool used { get; set; }
        public List<Tuple<int, int>> AttributeValues { get; set; }
        public List<Tuple<int, double>> VariableValues { get; set; }
        public List<Tuple<int, IProcessedLookupTable>> TableFunctionValues { get; set; }

        /// <summary>
        /// Leaves the lists null, so the Add methods throw until the lists are assigned.
        /// </summary>
        public FastInputEntity()
        {
        }

        public FastInputEntity(EntityKey entityKey, string entityTypeName, int entityTypeIndex)
        {
            // UID, Time and CalendarTime repeat the key's values, and later changes to these
            // properties do not update EntityKey.
            EntityUID = entityKey.UId;
            Time = entityKey.Time;
            CalendarTime = entityKey.CalendarTime;
            EntityKey = entityKey;
            EntityTypeName = entityTypeName;
            EntityTypeIndex = entityTypeIndex;
            AttributeValues = new List<System.Tuple<int, int>>();
            VariableValues = new List<Tuple<int, double>>();
            TableFunctionValues = new List<Tuple<int, IProcessedLookupTable>>();
        }

        public FastInputEntity(IFastInputEntity FIE)
        {
            EntityUID = FIE.EntityUID;
            Time = FIE.Time;
            CalendarTime = FIE.CalendarTime;
            EntityKey = FIE.EntityKey;
            EntityTypeName = FIE.EntityTypeName;
            EntityTypeIndex = FIE.EntityTypeIndex;
            // The lists are new, but the tuples and lookup tables in them are shared with the
            // source; used is not copied and stays false.
            AttributeValues = new List<Tuple<int, int>>();
            AttributeValues.AddRange(FIE.AttributeValues);
            VariableValues = new List<Tuple<int, double>>();
            VariableValues.AddRange(FIE.VariableValues);  
            TableFunctionValues = new List<Tuple<int, IProcessedLookupTable>>();
            TableFunctionValues.AddRange(FIE.TableFunctionValues);
        }

        public void AddAttribute(int index, int stringIndex)
        {
            // Appends without checking for an earlier entry with the same index, so duplicates are
            // kept.
            AttributeValues.Add(new Tuple<int, int>(index, stringIndex));
        }

        public void AddVariableValue(int index, double value)
        {
            VariableValues.Add(new Tuple<int, double>(index, value));
        }

        public void AddLookUpTableValue(int index, double[] valuesX, double[] valuesY)
        {
            ProcessedLookupTable LUT = new ProcessedLookupTable(valuesX, valuesY);
            TableFunctionValues.Add(new Tuple<int, IProcessedLookupTable>(index, LUT));
        }

        public override int GetHashCode()
        {
            // The int arithmetic is unchecked. UID 5 with no times gives 31*1+5 = 36, then 31*36 =
            // 1116, then 31*1116 = 34596; a null Time or CalendarTime adds 0.
            int hash = 31;
            int hashCode = 1;
            hashCode = hash * hashCode + EntityUID.GetHashCode();
            hashCode = hash * hashCode + (Time.HasValue ? Time.GetHashCode() : 0);
            hashCode = hash * hashCode + (CalendarTime.HasValue ? CalendarTime.GetHashCode() : 0);
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((FastInputEntity)obj);
        }
        public bool Equals(FastInputEntity other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Identity rests on EntityKey alone, so entities with different values but equal keys
            // are equal.
            return EntityKey.Equals(other.EntityKey);
        }
        /// <summary>
        /// Compares by UID only, so entries with the same UID but different Time or CalendarTime
        /// are equal here.
        /// </summary>
        public bool EqualsByUID(FastInputEntity other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return EntityUID.Equals(other.EntityUID);
        }

        public static bool operator ==(FastInputEntity left, FastInputEntity right)
        {
            // Object.Equals handles nulls before it calls the Equals(object) override.
            return Object.Equals(left, right);
        }
        public static bool operator !=(FastInputEntity left, FastInputEntity right)
        {
            return !Object.Equals(left, right);
        }
    }
}
