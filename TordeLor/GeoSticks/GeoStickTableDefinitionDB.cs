/*
 * Empty type with only a parameterless constructor and no state.
 */
namespace TordeLor.GeoSticks
{
    public class GeoStickTableDefinitionDB
    {
        public GeoStickTableDefinitionDB() { }
    }
}
