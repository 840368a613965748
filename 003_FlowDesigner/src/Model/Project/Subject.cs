/*
 * Data for one subject: named field values and a list of images. Images exposes the
 * full-resolution paths of SubjectImages, and setting it rebuilds that list from plain paths, with
 * null giving an empty list. Field and image lookups throw ArgumentException for an unknown field
 * name or an index outside 0 to Count-1.
 */
using System;
using System.Collections.Generic;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Designer.Model.Project
{
    public class Subject
    {
        /// <summary>
        /// Field name to field value
        /// </summary>
        public Dictionary<string, string> Fields { get; set; }

        /// <summary>
        /// List of subject images
        /// </summary>
        public List<SubjectImage> SubjectImages { get; set; }

        public Subject()
        {
            SubjectImages = new List<SubjectImage>();
            Fields = new Dictionary<string, string>();
        }

        /// <summary>
        /// List of full resolution image paths of the subject images
        /// </summary>
        public List<string> Images
        {
            get
            {
                var imagePaths = new List<string>();
                // A new list is built on each read, so adding to the returned list does not change
                // SubjectImages.
                foreach (var item in SubjectImages) imagePaths.Add(item.ImagePathFullRes);
                return imagePaths;
            }
            set
            {
                SubjectImages = new List<SubjectImage>();
                if(value != null)
                {
                    // Each path is stored as ImagePath on a new SubjectImage.
                    foreach (var item in value) SubjectImages.Add(new SubjectImage() { ImagePath = item });
                }
            }
        }

        public string GetFieldValue(string fieldname)
        {
            if (!Fields.ContainsKey(fieldname))
            {
                throw new System.ArgumentException("Subject does not contain field: " + fieldname);
            }
            return Fields[fieldname];
        }

        public string GetImageFilename(int ndx)
        {
            // For example, with 3 images, indexes 0 to 2 are valid and 3 throws.
            if (ndx < 0 || ndx >= SubjectImages.Count)
            {
                throw new System.ArgumentException("Image index out of bounds: " + ndx.ToString());
            }
            return SubjectImages[ndx].ImagePathFullRes;
        }

    }
}
