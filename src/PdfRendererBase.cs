/*
 * Supplies the fonts, paragraphs, lists and image thumbnails that Markdown rendering builds PDF
 * content from, and subclasses can restyle output through the virtual members. Every font and
 * element is a new instance on each call, so a caller may change what it gets without affecting
 * later calls. GetThumbnail decodes an image, shrinks it to fit a box and writes the result to a
 * new temporary file.
 */
using iTextSharp.text;
using QuaraNo.Common.Imaging;
using SkiaSharp;
using System;
using System.IO;
using Font = iTextSharp.text.Font;

namespace QuaraNo.Common.Pdf.Render
{
    public class PdfRendererBase
    {
        public virtual Font Heading1 => new Font(Font.HELVETICA, 20f, Font.BOLD);
        public virtual Font Heading2 => new Font(Font.HELVETICA, 17f, Font.BOLD);
        public virtual Font Heading3 => new Font(Font.HELVETICA, 15f, Font.BOLD);
        public virtual Font Heading4 => new Font(Font.HELVETICA, 13.5f, Font.BOLD);
        public virtual Font Heading5 => new Font(Font.HELVETICA, 12.5f, Font.BOLD);
        public virtual Font Heading6 => new Font(Font.HELVETICA, 11.5f, Font.BOLD);

        private static Font BodyFont()
        {
            return new Font(Font.HELVETICA, 11f, Font.NORMAL);
        }

        // size and family stay undefined, so that a chunk takes them from its paragraph's font
        public virtual Font GetFont(bool bold, bool italic, bool underline)
        {
            // The flags combine bitwise: bold and italic give BOLD | ITALIC, which equals
            // Font.BOLDITALIC, and all three false give 0, plain text.
            var style = (bold ? Font.BOLD : 0) | (italic ? Font.ITALIC : 0) | (underline ? Font.UNDERLINE : 0);
            return new Font(Font.UNDEFINED, Font.UNDEFINED, style);
        }

        public virtual Paragraph CreateParagraph()
        {
            return CreateParagraph(BodyFont());
        }

        public virtual Paragraph CreateParagraph(Font font)
        {
            return new Paragraph(string.Empty, font);
        }

        public virtual List CreateList(bool ordered)
        {
            // 12 is the symbol indent, the room kept for each bullet or number.
            return new List(ordered, 12f);
        }

        public virtual ListItem CreateListItem(int indentLevel)
        {
            // Indentation grows 12 points per nesting level, starting at 12: level 0 gives 12 and
            // level 2 gives 36.
            return new ListItem(string.Empty, BodyFont()) { IndentationLeft = (indentLevel + 1) * 12f };
        }

        public virtual FileInfo? GetThumbnail(FileInfo image, ThumbnailScaling scaling, int maxWidth, int maxHeight)
        {
            using var codec = SKCodec.Create(image.FullName);
            // A file that SkiaSharp cannot read as an image gives null here, and the caller gets
            // no thumbnail.
            if (codec == null)
            {
                return null;
            }

            using var original = SKBitmap.Decode(codec);
            // The scale is capped at 1, so images are only ever shrunk; for example, 2400×1200 in
            // a 1000×1000 box gives min(1, 0.4167, 0.8333) = 0.4167 and 1000×500, while 300×200
            // keeps scale 1.
            var scale = Math.Min(1f, Math.Min((float)maxWidth / original.Width, (float)maxHeight / original.Height));
            // Max(1, …) stops a very thin image from rounding to zero pixels: 5000×1 at scale 0.1
            // would round to 0 high and is held at 1.
            var width = Math.Max(1, (int)Math.Round(original.Width * scale));
            var height = Math.Max(1, (int)Math.Round(original.Height * scale));
            using var thumbnail = original.Resize(original.Info.WithSize(width, height),
                new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));

            // JPEG stays JPEG and any other format is written as PNG, and the lowercased enum name
            // becomes the extension, "jpeg" or "png".
            var format = codec.EncodedFormat == SKEncodedImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png;
            var target = new FileInfo(Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.{format.ToString().ToLowerInvariant()}"));
            // The stream is closed before the path is returned so the file can be reopened at
            // once, and this method never deletes it.
            using (var stream = File.Create(target.FullName))
            {
                thumbnail.Encode(stream, format, 90);
            }

            return target;
        }
    }
}
