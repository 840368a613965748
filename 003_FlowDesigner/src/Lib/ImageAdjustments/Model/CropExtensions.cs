/*
 * Builds a Crop from the four crop fractions stored on a subject image, so that its ToInt32Rect
 * can turn them into a pixel rectangle of that image.
 */
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Designer.Lib.ImageAdjustments.Model
{
    public static class CropExtensions
    {
        /// <summary>
        /// The crop stored on a subject image.
        /// </summary>
        public static Crop GetCrop(this SubjectImage subjectImage)
        {
            return new Crop
            {
                CropL = subjectImage.CropL,
                CropT = subjectImage.CropT,
                CropW = subjectImage.CropW,
                CropH = subjectImage.CropH
            };
        }
    }
}
