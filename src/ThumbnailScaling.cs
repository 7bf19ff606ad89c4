/*
 * Thumbnail scaling modes, of which ScaleFitByLimit is the only one.
 */
namespace QuaraNo.Common.Imaging
{
    public enum ThumbnailScaling
    {
        ScaleFitByLimit
    }
}
