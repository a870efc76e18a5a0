// Stand-in for the CRC part of System.Data.HashFunction, which no registry here serves. It holds
// only what JalsaRio.FileUtils.GetCrcHash calls and hands the CRC-32 work on to the served
// Crc32.NET package.
namespace System.Data.HashFunction.CRC {
    using System.Data.HashFunction.Core.Utilities;
    using System.IO;
    using Force.Crc32;

    public interface ICRC {
        IHashValue ComputeHash(Stream data);
    }

    public sealed class CRCFactory {
        public static CRCFactory Instance { get; } = new CRCFactory();

        /// <summary>A CRC-32 (IEEE 802.3) hash function.</summary>
        public ICRC Create() {
            return new Crc32();
        }

        private sealed class Crc32 : ICRC {
            public IHashValue ComputeHash(Stream data) {
                using (var crc = new Crc32Algorithm()) {
                    return new HashValue(crc.ComputeHash(data), 32);
                }
            }
        }
    }
}
