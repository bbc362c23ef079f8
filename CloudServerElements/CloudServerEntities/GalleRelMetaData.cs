namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
    public class GalleRelMetaData
    {
        public string MetaKey { get; set; }
        public string MetaValue { get; set; }

        public GalleRelMetaData(string mk1,string mv1)
        {
            MetaKey = mk1;
            MetaValue = mv1;
        }
    }
}
