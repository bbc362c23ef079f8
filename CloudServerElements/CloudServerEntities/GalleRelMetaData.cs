/*
 * Holds one metadata key/value pair as two strings, set by the constructor and changeable
 * afterward.
 */
namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
    public class GalleRelMetaData
    {
        public string MetaKey { get; set; }
        public string MetaValue { get; set; }

        public GalleRelMetaData(string metaKey,string metaValue)
        {
            MetaKey = metaKey;
            MetaValue = metaValue;
        }
    }
}
