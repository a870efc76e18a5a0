/*
 * Ties an initialization data file, and the input data built from it, to a file hash, and takes
 * its identity from that hash alone. Equality, both operators and GetHashCode read only FileHash,
 * which must be set before any of them is used.
 */
using System;
using SynoLio.Model;

namespace SynoLio.ModelInput
{
    [Serializable]
    public class FastInitializationDataSource
    {
        public IModelDataSetFile InitializationDataFile { get; set; }
        public string FileHash { get; set; }
        public IModelInputData EntityInitializationData { get; set; }

        public FastInitializationDataSource()
        {
        }

        public override int GetHashCode()
        {
            // With 31 and 1 this gives 31 plus the hash of FileHash, which stays consistent with
            // Equals comparing FileHash alone.
            int hash = 31;
            int hashCode = 1;
            hashCode = hash * hashCode + FileHash.GetHashCode();
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((FastInitializationDataSource)obj);
        }
        public bool Equals(FastInitializationDataSource other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return FileHash.Equals(other.FileHash);
        }
        public bool Equals(String other)
        {
            return FileHash.Equals(other);
        }

        /// <summary>
        /// Object.Equals returns true for two nulls and false for one, and otherwise calls the
        /// Equals(object) override.
        /// </summary>
        public static bool operator ==(FastInitializationDataSource left, FastInitializationDataSource right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(FastInitializationDataSource left, FastInitializationDataSource right)
        {
            return !Object.Equals(left, right);
        }
    }
}
