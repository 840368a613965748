/*
 * Carries a SubjectImage together with a background, a new image name and path, a rendered flag
 * and an optional product-map string. All values are set once in the constructor and are read-only
 * outside the class.
 */
using ICSharpCode.SharpZipLib.Core;

namespace Flow.Schema.LinqModel.DataContext
{
    public class SubjectImagePlus
    {
        public SubjectImage SubjectImage { get; private set; }

        public string Background { get; private set; }

        public string NewImageName { get; private set; }

        public string NewImagePath { get; private set; }

        public bool IsRendered { get; private set; }

        public string RenderedImageProductMap { get; private set; }

        public SubjectImagePlus(SubjectImage si, string background, string newImageName, string newImagePath, bool isRendered, string renderedImageProductMap = null)
        {
            this.SubjectImage = si;
            this.Background = background;
            this.NewImageName = newImageName;
            this.NewImagePath = newImagePath;
            this.IsRendered = isRendered;
            // The product map stays null unless the caller supplies one.
            this.RenderedImageProductMap = renderedImageProductMap;
        }
    }
}
