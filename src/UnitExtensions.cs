/*
 * Converts centimetres to PDF points, 72 per 2.54 cm: 15 cm gives about 425.2.
 */
namespace QuaraNo.Common.Pdf.Render
{
    public static class UnitExtensions
    {
        public static float CmToDots(this float centimetres)
        {
            return centimetres / 2.54f * 72f;
        }
    }
}
