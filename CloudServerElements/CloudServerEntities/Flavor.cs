namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
    /// <summary>
    /// Holds flavor values as strings, so Ram and Disk are only joined into display text here,
    /// never used in arithmetic.
    /// </summary>
    public class Flavor
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Ram { get; set; }
        public string Disk { get; set; }

        //used for filling list boxes
        public string Flavor2Text 
        {
            get { return Name + " RAM " + Ram + "MB " + Disk + "GB Storage"; }
            set { }
        }

        #region Flavor Constructor
        //flavor constructor
        public Flavor() { }
        public Flavor(string id, string name, string ram, string disk)
        {
            Id = id;
            Name = name;
            Ram = ram;
            Disk = disk;
        }
        #endregion
        #region 'Enumerated' return values for flavors request
        //To help determine if return values try to
        //access a non existant column we will use enumerations to
        //return the proper value
        public enum FlavorColNames
        {
            Id,
            name,
            disk,
            ram
        }
        #endregion
    }
}
