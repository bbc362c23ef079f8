/*
 * Carries one image's fields as strings plus a selection flag, and supplies the text shown in list
 * boxes and the column names ImageManager uses to read image rows.
 */
using System;

namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
    public class GallerelImage
    {
        public string ImageId { get; set; }
        public string Name { get; set; }
        public string ServerId { get; set; }
        public string Created { get; set; }
        public string Updated { get; set; }
        public string Status { get; set; }
        public string Progress { get; set; }
        public bool RowSelected { get; set; }

        //used for filling list boxes
        public string GalleRelImage2Text
        {
            // ImageId must be non-null when this is read, because ToString is called on it; a null
            // Name, Updated or Status just concatenates as empty.
            get { return "ID: " + ImageId.ToString() + " Name: " + Name + " Updated: " + Updated + " Status: " + Status; }
            set { }
        }

        #region Image Constructor
        public GallerelImage() { }
        public GallerelImage(string imageId, string name, string serverId, string updated, string created, string status)
        {
            ImageId = imageId;
            Name = name;
            ServerId = serverId;
            Created = created;
            Updated = updated;
            Status = status;
            RowSelected = false;
            GalleRelImage2Text = Name;
        }
        #endregion
        #region 'Enumerated' return values for images request
        //column names in the returned image DataTable
        public enum ImageColNames
        {
            /// <summary>
            /// Each member's name is matched against the response's column names, so renaming one
            /// changes which column is read.
            /// </summary>
            Id,
            status,
            updated,
            name,
            server_Id,
            created,
            progress
        }
        #endregion
    }
}
