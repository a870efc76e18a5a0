/*
 * Round-trips a StorableProperties through an XML file and reads each entry back with its typed
 * getter. The entries cover every scalar kind, four list kinds, a list of maps and a nested map.
 * The file is written under de-DE, where 2.5 would print as "2,5", and read under the thread's
 * original culture. The test therefore fails if doubles are written in the current culture's
 * format.
 */
using System.IO;
using System.Linq;
using JalsaRio.Storable;
using Xunit;

namespace VentityTests.JalsaRio
{
    public class StorableTests
    {
        /// <summary>
        /// A private enum is enough for the enum round trip, because GetEnum&lt;Colour&gt; supplies
        /// the type when reading.
        /// </summary>
        private enum Colour { Red, Green }

        [Fact]
        public void PropertiesWithMapsListsAndEveryValueTypeRoundTripThroughXml()
        {
            var props = new StorableProperties();
            props.PutInt("int", 42);
            props.PutDouble("double", 2.5);
            props.PutBool("bool", true);
            // Angle brackets and an ampersand check that XML escaping is applied on write and
            // undone on read.
            props.PutString("string", "text <&>");
            // A null string is accepted, and after the round trip it reads back as an empty
            // string, not null.
            props.PutString("none", null);
            props.PutEnum("enum", Colour.Green);
            // Unsorted values check that list order is kept rather than sorted.
            props.PutIntList("ints", new[] { 3, 1, 2 });
            props.PutDoubleList("doubles", new[] { 0.5 });
            props.PutBoolList("bools", new[] { false, true });
            props.PutStringList("strings", new[] { "a", "b" });
            props.PutMapList("maps", new[] { new StorableMap() });
            var inner = new StorableMap();
            inner.PutString("name", "inner");
            props.PutMap("map", inner);

            // Written under a comma-decimal culture and read under another.
            var path = Path.GetTempFileName();
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                props.WriteToXmlFile(path);
            }
            finally
            {
                // The culture is restored in finally, so a failed write cannot leave de-DE on the
                // thread for later tests.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            var read = StorableProperties.NewFromXmlFile(path);

            Assert.Equal(42, read.GetInt("int"));
            Assert.Equal(2.5, read.GetDouble("double"));
            Assert.True(read.GetBool("bool"));
            Assert.Equal("text <&>", read.GetString("string"));
            Assert.Equal("", read.GetString("none"));
            Assert.Equal(Colour.Green, read.GetEnum<Colour>("enum"));
            Assert.Equal(new[] { 3, 1, 2 }, read.GetIntList("ints").ToArray());
            Assert.Equal(new[] { 0.5 }, read.GetDoubleList("doubles").ToArray());
            Assert.Equal(new[] { false, true }, read.GetBoolList("bools").ToArray());
            Assert.Equal(new[] { "a", "b" }, read.GetStringList("strings").ToArray());
            Assert.Single(read.GetMapList("maps"));
            Assert.Equal("inner", read.GetMap("map").GetString("name"));
            // Reading a string entry with GetInt must throw InvalidCastException rather than parse
            // it or return a default.
            Assert.Throws<System.InvalidCastException>(() => read.GetInt("string"));
        }
    }
}
