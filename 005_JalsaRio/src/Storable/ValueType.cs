/*
 * Tags each stored value; member names appear in the saved XML.
 */
namespace JalsaRio.Storable
{
	internal enum ValueType
	{
		Int = 0,
		Double = 1,
		Bool = 2,
		String = 3,
		List = 4,
		Map = 5,
	}
}
