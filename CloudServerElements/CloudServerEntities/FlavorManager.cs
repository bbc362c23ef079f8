/*
 * Fetches flavor lists from the service and turns one DataRow of a flavor table into a Flavor
 * object. The two list methods pass a null Server to the shared connection manager and return its
 * DataSet unchanged. LoadFlavorValues builds a Flavor by calling GetSpecificFlavorValueFromRow
 * once per column. That method asks FlavorResponseColumnExists whether the row's table has the
 * column named by the enum value, and substitutes a default when it does not.
 */
using System;
using System.Linq;
using System.Data;
using Gallerel.CloudServer.Elements.Common;

namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
    public class FlavorManager
    {
        /// <summary>
        /// Created once per manager and used for every request this class makes.
        /// </summary>
        private GalleRelConnectionManager rcm;
        public FlavorManager()
        {
            rcm = new GalleRelConnectionManager();
        }

        public DataSet GetFlavorsList(Connection con)
        {
            // Null is passed as the Server because the ListFlavors path built by
            // CloudServerRequests reads no server fields.
            return rcm.DoWebRequest(
                                     con,
                                     CloudServerRequests.CloudServerRequestTypes.ListFlavors,
                                     null
                                     );
        }
        public DataSet GetFlavorsDetailList(Connection con)
        {
            return rcm.DoWebRequest(
                                     con,
                                     CloudServerRequests.CloudServerRequestTypes.ListFlavorsDetails,
                                     null
                                     );
        }


        #region Member Flavor Methods
        /// <summary>
        /// This method makes it easier to load values because we type check
        /// the returned DataTables to determine if the column in question exists
        /// This might be risky in case the DataTables returned don't fit this type model anymore.
        /// </summary>
        /// <param name="flavorRow"></param>
        /// <param name="cName"></param>
        /// <returns></returns>
        public Flavor GetSpecificFlavorValueFromRow(DataRow flavorRow, Flavor.FlavorColNames cName)
        {
            // A fresh Flavor is returned with only the property matching cName filled; the other
            // three stay null, so callers read just that one property.
            Flavor aF = new Flavor();
            // The check is against the table's columns, not the value: a present column holding
            // DBNull still takes the else branch and yields an empty string from ToString.
            bool rowExists = FlavorResponseColumnExists(flavorRow, cName);
            //we use an empty string if the property in question doesn't exist
            //and 0 for the Id

            switch (cName)
            {
                case Flavor.FlavorColNames.disk:
                    if (!rowExists)
                    {
                       aF.Disk = "";
                    }
                    else
                    {
                        aF.Disk = flavorRow["disk"].ToString(); 
                    }
                    break;
                case Flavor.FlavorColNames.Id:
                    if (!rowExists)
                    {
                        // A missing Id column yields the string "0" rather than an empty string,
                        // unlike the other three fields.
                        aF.Id= Convert.ToString(0);
                    }
                    else
                    {
                        aF.Id = flavorRow["Id"].ToString();
                    }
                    break;
                case Flavor.FlavorColNames.name:
                    if (!rowExists)
                    {
                        aF.Name = "";
                    }
                    else
                    {
                        aF.Name = flavorRow["name"].ToString();
                    }
                    break;

                case Flavor.FlavorColNames.ram:
                    if (!rowExists)
                    {
                        aF.Ram = "";
                    }
                    else
                    {
                        aF.Ram = flavorRow["ram"].ToString();
                    }
                    break;
            } //switch

            return aF;
        } //GetSpecificFlavorColValueFromRow

        /// <summary>
        /// Example: a row whose table has only name and ram columns gives Name and Ram from the
        /// row, Disk "" and Id "0". Each of the four calls allocates a throwaway Flavor.
        /// </summary>
        public Flavor LoadFlavorValues(DataRow flavorRow)
        {
            
            //Load our Flavor Class with this flavors specific attributes
            string diskSpace = GetSpecificFlavorValueFromRow(flavorRow, Flavor.FlavorColNames.disk).Disk;
            string ram =GetSpecificFlavorValueFromRow(flavorRow,Flavor.FlavorColNames.ram).Ram;
            string name =GetSpecificFlavorValueFromRow(flavorRow, Flavor.FlavorColNames.name).Name ;
            string idVal =GetSpecificFlavorValueFromRow(flavorRow, Flavor.FlavorColNames.Id).Id ;

           return new Flavor
                                  {
                                      Disk = diskSpace,
                                      Ram = ram,
                                      Name = name,
                                      Id = idVal
                                      };
        } //LoadFlavorValue
        private bool FlavorResponseColumnExists(DataRow therow, Flavor.FlavorColNames whichColumn)
        {
            // The enum value's name is the column name looked up, so the enum members must be
            // spelled as the response columns are, for example Id and disk.
            if (therow.Table.Columns.Contains(whichColumn.ToString()))
                return true;
            else
            {
                return false;
            }
        }
        #endregion


    } //class
} //namespace
