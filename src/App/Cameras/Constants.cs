using System.IO;

namespace App.Cameras
{
    /// <summary>
    /// Names shared by the model import and the model processor
    /// </summary>
    public static class Constants
    {
        /// <summary>Name of the project's model processor, see <see cref="BoundsModelProcessor"/></summary>
        public const string ModelImporter = "BoundsModelProcessor";

        /// <summary>Path separator (a backslash on Windows)</summary>
        public static readonly string Backslash = Path.DirectorySeparatorChar.ToString();

        public const string XnbExt = ".xnb";

        /// <summary>Key of the model's bounding box in its Tag</summary>
        public const string BoundingBox = "BoundingBox";

        /// <summary>Key of the model's triangle positions in its Tag</summary>
        public const string BoundingPts = "BoundingPts";
    }
}
