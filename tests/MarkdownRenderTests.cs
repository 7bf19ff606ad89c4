/*
 * Feeds Markdown strings to the renderer's ParseMarkdownToElements and checks the iText elements
 * that come back. The checks cover joined text, heading and body font sizes and styles, list
 * nesting and numbering, and image size, centring and skipping. Text joins an element's chunk
 * contents. ChunkOf selects the single chunk with the given content, so styling is checked per run
 * of text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text;
using QuaraNo.Common.Pdf.Markdown;
using QuaraNo.Common.Pdf.Render;
using SkiaSharp;
using Xunit;

namespace QuaraNo.Common.Tests
{
    public class MarkdownRenderTests
    {
        private readonly PdfRendererBase renderer = new PdfRendererBase();

        private static string Text(IElement element)
        {
            return string.Concat(element.Chunks.Select(c => c.Content));
        }

        private static Chunk ChunkOf(IElement element, string content)
        {
            // Single throws when no chunk or more than one chunk matches, so each checked word
            // must appear as exactly one chunk.
            return element.Chunks.Single(c => c.Content == content);
        }

        [Fact]
        public void HeadingsAndParagraphs()
        {
            var elements = renderer.ParseMarkdownToElements(
                "# One\n## Two\n### Three\n#### Four\n##### Five\n###### Six\n\nBody\n\n> Quoted\n\nSetext\n===\n")!;

            // The quoted paragraph keeps a trailing newline in its text, unlike every other
            // element here.
            Assert.Equal(new[] { "One", "Two", "Three", "Four", "Five", "Six", "Body", "Quoted\n", "Setext" },
                elements.Select(Text));
            var headings = new[] { renderer.Heading1, renderer.Heading2, renderer.Heading3, renderer.Heading4, renderer.Heading5, renderer.Heading6 };
            // The first six elements are the ATX headings, in level order, each with its heading
            // font's size and plain bold style.
            for (var i = 0; i < headings.Length; i++)
            {
                Assert.Equal(headings[i].Size, elements[i].Chunks[0].Font.Size);
                Assert.Equal(Font.BOLD, elements[i].Chunks[0].Font.Style);
            }
            var sizes = elements.Take(7).Select(e => e.Chunks[0].Font.Size).ToList();
            // Ordering descending and removing duplicates leaves the list unchanged only if sizes
            // strictly fall, as in 20, 17, 15, 13.5, 12.5, 11.5, 11 for six headings and the body.
            Assert.Equal(sizes.OrderByDescending(s => s).Distinct(), sizes);
            // Both the quote and the setext heading come out at body size with normal style, the
            // same as the "Body" paragraph.
            Assert.All(elements.Skip(7), e => Assert.Equal((sizes[6], Font.NORMAL), (e.Chunks[0].Font.Size, e.Chunks[0].Font.Style)));

            // Empty and blank-only input both give null rather than an empty list.
            Assert.Null(renderer.ParseMarkdownToElements(""));
            Assert.Null(renderer.ParseMarkdownToElements("\n\n"));
        }

        [Fact]
        public void TextStylesAndSoftBreaks()
        {
            var elements = renderer.ParseMarkdownToElements(
                "**bold** *italic* ***both*** ~~struck~~ plain\nnext\n\n- item\n  continued\n\n# Head *slanted*\n")!;

            var paragraph = elements[0];
            Assert.Equal(Font.BOLD, ChunkOf(paragraph, "bold").Font.Style);
            Assert.Equal(Font.ITALIC, ChunkOf(paragraph, "italic").Font.Style);
            Assert.Equal(Font.BOLDITALIC, ChunkOf(paragraph, "both").Font.Style);
            // Strikethrough is rendered as underline.
            Assert.Equal(Font.UNDERLINE, ChunkOf(paragraph, "struck").Font.Style);
            // A soft break inside a paragraph becomes a newline in the text.
            Assert.EndsWith(" plain\nnext", Text(paragraph));
            // A lazy continuation line of a list item also joins its item with a newline.
            Assert.Equal("item\ncontinued", Text(elements[1]));

            var slanted = ChunkOf(elements[2], "slanted");
            // GetFont leaves size undefined, so emphasis inside a heading keeps the heading size
            // and adds italic to its bold.
            Assert.Equal(renderer.Heading1.Size, slanted.Font.Size);
            Assert.Equal(Font.BOLDITALIC, slanted.Font.Style);
        }

        [Fact]
        public void NestedLists()
        {
            var elements = renderer.ParseMarkdownToElements("- one\n- two\n  1. inner\n  2. second\n\n1. top\n")!;

            var bullets = Assert.IsType<List>(elements[0]);
            Assert.False(bullets.Numbered);
            // Each top item's own text is one chunk, and the nested list sits inside the second
            // item as a List child.
            Assert.Equal(new[] { "one", "two" }, bullets.Items.Cast<ListItem>().Select(i => i.OfType<Chunk>().Single().Content));
            var nested = Assert.IsType<List>(((ListItem)bullets.Items[1]).OfType<List>().Single());
            Assert.True(nested.Numbered);
            Assert.True(nested.IndentationLeft > 0);
            Assert.Equal(new[] { "inner", "second" }, nested.Items.Select(Text));
            // After the blank line the ordered list starts a second, separate list element.
            Assert.True(Assert.IsType<List>(elements[1]).Numbered);
        }

        [Fact]
        public void ImagesAreThumbnailedAndCentredAndMissingOnesSkipped()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            string Picture(string name, int width, int height, SKEncodedImageFormat format)
            {
                using var bitmap = new SKBitmap(width, height);
                bitmap.Erase(SKColors.Teal);
                var path = Path.Combine(folder, name);
                using var stream = File.Create(path);
                bitmap.Encode(stream, format, 90);
                return path;
            }
            // The wide image is expected to shrink to 1000×500, keeping its 2:1 ratio, while the
            // small one stays 300×200 because scaling never enlarges.
            var wide = Picture("wide.png", 2400, 1200, SKEncodedImageFormat.Png);
            var small = Picture("small.jpg", 300, 200, SKEncodedImageFormat.Jpeg);

            var elements = renderer.ParseMarkdownToElements(
                $"![a picture]({wide})\n\n![small]({small})\n\n![gone]({folder}/missing.png)\n\nAfter\n")!;

            // Every element here must be a Paragraph or the cast throws, including the one for the
            // missing image, which still yields a paragraph but with no Image in it.
            var images = elements.Select(e => ((Paragraph)e).OfType<Image>().SingleOrDefault()).ToList();
            Assert.Equal((1000f, 500f), (images[0]!.Width, images[0]!.Height));
            Assert.Equal((300f, 200f), (images[1]!.Width, images[1]!.Height));
            Assert.All(images.Take(2), i =>
            {
                Assert.Equal(Element.ALIGN_CENTER, i!.Alignment);
                // Whatever its pixel size, each image is scaled to at most 15 cm wide on the page,
                // with 0.01 points of rounding slack.
                Assert.True(i.ScaledWidth <= 15f.CmToDots() + 0.01f);
            });
            Assert.Null(images[2]);
            // A missing image still takes one element slot, so the following text is the fourth
            // element.
            Assert.Equal("After", Text(elements[3]));
        }
    }
}
