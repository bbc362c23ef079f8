/*
 * Lists, pages, creates and deletes images through the shared connection manager, and maps a row
 * of an image table onto a GallerelImage. GetImageDetailList hands off to
 * GetPagedImageListDetails, which repeats the paged request with a growing offset on one Server
 * object and merges every page into the first DataSet. LoadImageValues calls
 * GetSpecificImageValueFromRow once per column. That method relies on ImageResponseColumnExists to
 * choose between the row's value and a default.
 */
using System;
using System.Linq;
using System.Data;
using Gallerel.CloudServer.Elements.Common;

namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
    public class ImageManager
    {
        /// <summary>
        /// One connection manager per ImageManager, shared by all its request methods.
        /// </summary>
        private GalleRelConnectionManager rcm;

        public ImageManager() 
        {
            rcm = new GalleRelConnectionManager();
        }

        #region Member Image Methods

        /// <summary>
        /// This method makes it easier to load values because we type check
        /// the returned DataTables to determine if the column in question exists
        /// This might be risky in case the DataTables returned don't fit this type model anymore.
        /// </summary>
        /// <param name="imageRow"></param>
        /// <param name="cName"></param>
        /// <returns></returns>
        public GallerelImage GetSpecificImageValueFromRow(DataRow imageRow, GallerelImage.ImageColNames cName)
        {
            // Only the property named by cName is filled on this new image; the rest stay at their
            // defaults.
            GallerelImage theImage= new GallerelImage();
            // A column that exists but holds DBNull still reads as an empty string through
            // ToString.
            bool rowExists = ImageResponseColumnExists(imageRow, cName);
            //we use an empty string if the property in question doesn't exist
            //and 0 for the numeric values

            switch (cName)
            {
                case GallerelImage.ImageColNames.created:
                    if (!rowExists)
                    {
                        theImage.Created = ""; }
                    else
                    {
                        theImage.Created = imageRow["created"].ToString(); }
                    break;
                case GallerelImage.ImageColNames.Id:
                    if (!rowExists)
                    {
                        theImage.ImageId = Convert.ToString(0); }
                    else
                    {
                        theImage.ImageId = imageRow["Id"].ToString(); }
                    break;    
                case GallerelImage.ImageColNames.name:
                    if (!rowExists)
                    {
                        theImage.Name = ""; }
                    else
                    {
                        theImage.Name = imageRow["name"].ToString(); }
                    break;
                case GallerelImage.ImageColNames.progress:
                    if (!rowExists)
                    {
                        // Progress and ServerId default to "0" when their column is absent, while
                        // the text fields default to an empty string.
                        theImage.Progress = Convert.ToString(0); }
                    else
                    {
                        theImage.Progress = imageRow["progress"].ToString(); }
                    break;
                case GallerelImage.ImageColNames.server_Id:
                    if (!rowExists)
                    {
                        theImage.ServerId = Convert.ToString(0); }
                    else
                    {
                        theImage.ServerId = imageRow["server_Id"].ToString(); }
                    break;
                case GallerelImage.ImageColNames.status:
                    if (!rowExists)
                    {
                        theImage.Status = ""; }
                    else
                    {
                        theImage.Status = imageRow["status"].ToString(); }
                    break;
                case GallerelImage.ImageColNames.updated:
                    if (!rowExists)
                    {
                        theImage.Updated = ""; }
                    else {
                        theImage.Updated = imageRow["updated"].ToString(); }
                    break;

            } //switch
            return theImage;
        } //GetSpecificImageValueFromRow

        /// <summary>
        /// Makes seven lookups, each creating a throwaway image. RowSelected is not set here and
        /// stays false. A row lacking every column gives ImageId, Progress and ServerId "0" and
        /// leaves the rest empty.
        /// </summary>
        public GallerelImage LoadImageValues(DataRow imageRow)
        {
            //Load our Image Class with this images specific attributes
            
           return new GallerelImage
                                        {
                                            Created = GetSpecificImageValueFromRow(imageRow,GallerelImage.ImageColNames.created).Created,
                                            ImageId = GetSpecificImageValueFromRow(imageRow,GallerelImage.ImageColNames.Id).ImageId,
                                            Name = GetSpecificImageValueFromRow(imageRow,GallerelImage.ImageColNames.name).Name ,
                                           Progress = GetSpecificImageValueFromRow(imageRow,GallerelImage.ImageColNames.progress).Progress ,
                                            ServerId = GetSpecificImageValueFromRow(imageRow,GallerelImage.ImageColNames.server_Id).ServerId ,
                                            Status = GetSpecificImageValueFromRow(imageRow,GallerelImage.ImageColNames.status).Status ,
                                            Updated = GetSpecificImageValueFromRow(imageRow,GallerelImage.ImageColNames.updated).Updated };
        }
 
        public DataSet GetImageList(Connection con)
        {
            return rcm.DoWebRequest( 
                                     con,
                                  CloudServerRequests.CloudServerRequestTypes.ListImages,
                                  null
                                 );
        }
        /// <summary>
        /// A page size of 1000 is also the limit CloudServerRequests substitutes when ServerLimit
        /// is 0.
        /// </summary>
        public DataSet GetImageDetailList(Connection con)
        {
            return GetPagedImageListDetails(con, 1000);
        }
        /// <summary>
        /// Example with pageLimits 1000 and 2500 images: offset 0 returns 1000 rows, so paging
        /// starts. Offset 1000 returns 1000 rows, which are merged. Offset 2000 returns 500, which
        /// is under the limit, so those rows are merged and the loop stops with 2500 rows. With
        /// exactly 2000 images, a third request at offset 2000 is still needed to find a short or
        /// empty page.
        /// </summary>
        public DataSet GetPagedImageListDetails(Connection con, int pageLimits)
        {
            //When the return set exceeds 1000 records we use this overload to page back results
            //This call will return all records past 1000

            //create our server
           Server pagedRequest = new Server();
          // For paged image requests the request builder reads only ServerLimit and ServerOffset
          // from this Server, turning them into the limit and offset query values.
          pagedRequest.ServerLimit = pageLimits;
          pagedRequest.ServerOffset = 0;

          pagedRequest.Id = 0;
          pagedRequest.Name = "PagedRequest"; //just to differentiate paged requests and none 

          // Stays 0 when the response has no image table, which makes the first page count as
          // short and returns it as is.
          int r_Count = 0;
          DataSet ds = null;
             
          //request our image list by Paged Requests          
          DataSet retDataSet = rcm.DoWebRequest(
                                     con,
                                     CloudServerRequests.CloudServerRequestTypes.ListPagedImagesDetails,
                                     pagedRequest    //we need the ServerLimit and ServerInfo
                                        );
          // A failed first request returns null rather than an empty DataSet.
          if (retDataSet == null)
              return null;

          if (retDataSet.Tables.Contains("image"))
              r_Count = retDataSet.Tables["image"].Rows.Count;
          
          if (r_Count < pageLimits)
              return retDataSet;
          else
          {
              //There are mor rows so we have to work for this bad boy
              int counter = 1;
              pagedRequest.ServerLimit = pageLimits;
              bool iDone = false;
              do
              {

                  //Let's increment our offset
                  pagedRequest.ServerOffset = pageLimits * counter;

                  // Reuses the same Server, so the offset just set is what the builder puts in the
                  // query.
                  ds = rcm.DoWebRequest(
                                     con,
                                     CloudServerRequests.CloudServerRequestTypes.ListPagedImagesDetails,
                                     pagedRequest    //we need the ServerLimit and ServerInfo
                                        );
                  // A failed page, or one without an image table, ends paging and keeps the rows
                  // gathered so far.
                  if (ds != null && ds.Tables.Contains("image"))
                  {
                      r_Count = ds.Tables["image"].Rows.Count;
                      if (r_Count < pageLimits)
                      {
                          iDone = true;
                      }
                      // Now we have to merge and accept changes
                      retDataSet.Merge(ds);
                      // The Merge above matches tables by name and adds the page's rows to
                      // retDataSet; AcceptChanges then marks them unchanged, so the result carries
                      // no pending row states.
                      retDataSet.AcceptChanges();
                   }
                  else
                  {
                      iDone = true;
                  }
                  // Keeps the next offset at pageLimits times the number of pages already fetched.
                  counter++;

              }while (!iDone);

              retDataSet.AcceptChanges();
              return retDataSet;
          } //else

        }//GetPagedImageListDetails
        
        /// <summary>
        /// The builder takes the image id from aServer.ImageId, not Id. An ImageId of 0 puts
        /// "Missing ID" in place of the images path.
        /// </summary>
        public DataSet DeleteImage(Connection con, Server aServer)
        {
            return rcm.DoWebRequest( 
                                     con,
                                  CloudServerRequests.CloudServerRequestTypes.DeleteImage, 
                                  aServer);
        }

        /// <summary>
        /// Uses the same /images.xml path as ListImages; only the request type passed to
        /// DoWebRequest differs.
        /// </summary>
        public DataSet CreateNewImage(Connection con, Server aServer)
        {
            return rcm.DoWebRequest( 
                                     con,
                                  CloudServerRequests.CloudServerRequestTypes.CreateImage, 
                                  aServer);
        }

        private bool ImageResponseColumnExists(DataRow therow, GallerelImage.ImageColNames whichColumn)
        {
            // The enum value's name is the column name checked, so server_Id must match the
            // response's column spelling.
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
