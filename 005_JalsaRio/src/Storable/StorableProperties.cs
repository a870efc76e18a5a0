/*
 * Treats a whole XML file as a root map. Loading passes the root element's children to the map
 * decoder. Saving wraps the encoded properties in a properties root element.
 */
using System.Linq;
using System.Xml.Linq;

namespace JalsaRio.Storable
{
	public class StorableProperties : StorableMap
	{
		#region Constructors

		public static StorableProperties NewFromXmlFile(string filePath)
		{
			return new StorableProperties(XElement.Load(filePath));
		}

		public StorableProperties() { }

		/// <summary>
		/// The root's own name isn't checked; only its child property elements are read.
		/// </summary>
		private StorableProperties(XElement mapElement)
			: base(mapElement.Elements().ToArray())
		{ }

		#endregion

		public void WriteToXmlFile(string filePath)
		{
			XElement doc = new XElement(PROPERTIES_XTAG, this.XmlEncode());
			doc.Save(filePath);
		}
	}
}
