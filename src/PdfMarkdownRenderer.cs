/*
 * Converts Markdown text into iTextSharp elements through a PdfRendererBase. CommonMark parses the
 * text, and its syntax tree is flattened into a list of opening and closing entries.
 * ParseNodesRecursive consumes that list, going down one level per container block and returning
 * at the matching closing entry, so all recursive calls share one position in the list. Each level
 * records its element in a MarkdownElementContainer tree, and RecursiveFillAndGetElements then
 * folds that tree bottom-up into the returned elements. Inline text, line breaks and images are
 * written straight into the nearest enclosing paragraph as they are met.
 */
using CommonMark;
using CommonMark.Syntax;
using iTextSharp.text;
using iTextSharp.text.pdf;
using QuaraNo.Common.Pdf.Render;
using QuaraNo.Common.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Font = iTextSharp.text.Font;

namespace QuaraNo.Common.Pdf.Markdown
{
    public class PdfMarkdownRenderer
    {
        /// <summary>
        /// Node of a temporary tree that mirrors the Markdown nesting. The root holds no Element
        /// and only collects the top-level blocks, and the Parent links let a list item count how
        /// deeply it is nested.
        /// </summary>
        public class MarkdownElementContainer
        {
            public IElement Element { get; set; }
            public List<MarkdownElementContainer>? Children { get; set; }

            public MarkdownElementContainer? Parent { get; set; }
            
            /// <summary>
            /// Creates the child list on first use, so a node built without Children can still
            /// receive one.
            /// </summary>
            public void AddChild(MarkdownElementContainer element)
            {
                (Children ?? (Children = new List<MarkdownElementContainer>())).Add(element);
            }
        }

        /// <summary>
        /// Returns the top-level elements in document order, with their nested content already
        /// added into them.
        /// </summary>
        public virtual List<IElement> ParseMarkdownToElements(PdfRendererBase pdfRenderer, string markdownText)
        {
            // AsEnumerable yields the tree in document order as entries marking the start and end
            // of each block or inline, which lets the parser rebuild the nesting from a flat list.
            var nodes = CommonMarkConverter.Parse(markdownText).AsEnumerable().ToList();
            var rootElement = new MarkdownElementContainer();
            ParseNodesRecursive(pdfRenderer, nodes, rootElement);

            // Empty input, or Markdown with no supported block, yields null rather than an empty
            // list.
            if (rootElement.Children?.Any() != true)
            {
                return null;
            }
            
            return RecursiveFillAndGetElements(rootElement.Children);
        }

        /// <summary>
        /// Works bottom-up: a node's children are filled before they are added, so an element
        /// already holds its own content when it joins its parent. Only elements that implement
        /// ITextElementArray accept children; children of any other element are not added anywhere.
        /// Returns the non-null elements of this level in their original order.
        /// </summary>
        protected virtual List<IElement> RecursiveFillAndGetElements(List<MarkdownElementContainer> elements)
        {
            foreach (var element in elements)
            {
                if (element != null && (element.Children?.Any() == true))
                {
                    var elementsChildren = RecursiveFillAndGetElements(element.Children);
                    if (elementsChildren?.Any() == true)
                    {
                        foreach (var child in elementsChildren)
                        {
                            (element.Element as ITextElementArray)?.Add(child);
                        }
                    }
                }
            }

            return elements.Where(e => e?.Element != null).Select(e => e.Element).ToList();
        }

        /// <summary>
        /// Consumes entries until the closing entry of the block that opened this level, or until
        /// the list runs out. Opening a List, ListItem, heading, paragraph or block quote adds a
        /// child container under root and recurses into it. The child call returns at the matching
        /// closing entry, and this loop continues with the entry after it. Block tags not handled
        /// in the switch are ignored.
        /// </summary>
        protected virtual void ParseNodesRecursive(PdfRendererBase pdfRenderer, List<EnumeratorEntry> nodes,
            MarkdownElementContainer root)
        {
            // The formatting flags are local to this level, so they are set and read within the
            // paragraph whose inline entries they describe.
            var currentBold = false;
            var currentItalic = false;
            var currentUnderline = false;
            while (true)
            {
                // The list is shared with every recursive call, so entries taken by a child call
                // are not seen again here.
                var node = nodes.PopFirstOrDefault();
                if (node == null)
                {
                    break;
                }

                var state = node.IsOpening ? "opening" : (node.IsClosing ? "Closing" : "");
                var nodeType = node.Block != null ? "Block" : "Inline";
                Console.WriteLine($"Markdown node {nodeType}.{state}: {node.Block?.Tag}{node.Inline?.Tag}");

                if (node.Block != null)
                {
                    switch (node.Block.Tag)
                    {
                        case BlockTag.Document:
                        case BlockTag.HtmlBlock:
                            // Only the closing entry ends this level; for the top-level call, the
                            // Document closing entry is the normal exit.
                            if (!node.IsOpening && node.IsClosing)
                            {
                                return;
                            }
                            break;

                        case BlockTag.List:
                            if (node.IsOpening)
                            {
                                // Any list type other than Bullet is passed as ordered.
                                var isOrderedList = node.Block.ListData.ListType != ListType.Bullet;
                                var list = pdfRenderer.CreateList(isOrderedList);
                                var current = new MarkdownElementContainer
                                {
                                    Element = list,
                                    Parent = root,
                                    Children = new List<MarkdownElementContainer>()
                                };
                                root.AddChild(current);
                                ParseNodesRecursive(pdfRenderer, nodes, current);
                            }
                            else if (node.IsClosing)
                            {
                                return;
                            }
                            break;

                        case BlockTag.ListItem:
                            if (node.IsOpening)
                            {
                                // Counting starts above root, which is the list holding this item,
                                // so that list itself is not counted. Example: an item of a
                                // top-level list has the tree root (no element) as root.Parent and
                                // gets 0. An item of a list nested inside another list's item
                                // finds the outer List once and gets 1.
                                var parentIndent = 0;
                                for (var par = root.Parent; par != null; par = par.Parent)
                                {
                                    if (par.Element is List)
                                    {
                                        parentIndent++;
                                    }
                                }
                                var listItem = pdfRenderer.CreateListItem(parentIndent);
                                var current = new MarkdownElementContainer
                                {
                                    Element = listItem,
                                    Parent = root,
                                    Children = new List<MarkdownElementContainer>()
                                };
                                root.AddChild(current);
                                ParseNodesRecursive(pdfRenderer, nodes, current);
                            }
                            else if (node.IsClosing)
                            {
                                return;
                            }
                            break;

                        case BlockTag.AtxHeading:
                            if (node.IsOpening)
                            {
                                // Only ATX levels 1 to 6 are mapped to the renderer's heading
                                // fonts; any other level throws.
                                Font font = node.Block.Heading.Level switch
                                {
                                    6 => pdfRenderer.Heading6,
                                    5 => pdfRenderer.Heading5,
                                    4 => pdfRenderer.Heading4,
                                    3 => pdfRenderer.Heading3,
                                    2 => pdfRenderer.Heading2,
                                    1 => pdfRenderer.Heading1,
                                    _ => throw new Exception("Unsupported heading level")
                                };
                                var current = new MarkdownElementContainer
                                {
                                    Element = pdfRenderer.CreateParagraph(font),
                                    Parent = root,
                                    Children = new List<MarkdownElementContainer>()
                                };
                                root.AddChild(current);
                                ParseNodesRecursive(pdfRenderer, nodes, current);
                            }
                            else if (node.IsClosing)
                            {
                                return;
                            }
                            break;

                        case BlockTag.BlockQuote:
                        case BlockTag.Paragraph:
                        // Setext headings and block quotes get an ordinary paragraph, not a
                        // heading font.
                        case BlockTag.SetextHeading:
                            if (node.IsOpening)
                            {
                                // The first paragraph inside a list item is parsed with the item
                                // itself as root, so its text chunks go straight into the item. A
                                // later paragraph in the same item, met when the item already has
                                // chunks, becomes a separate child Paragraph.
                                if (root.Element is ListItem listItem)
                                {
                                    if (!listItem.Chunks.Any())
                                    {
                                        // copy in parent element because ListItem only accepts chunks and no elements
                                        ParseNodesRecursive(pdfRenderer, nodes, root);
                                        // The recursive call has already consumed this paragraph's
                                        // closing entry, so the loop moves on to the item's next
                                        // entry.
                                        break;
                                    }
                                }
                                
                                var paragraph = pdfRenderer.CreateParagraph();
                                var current = new MarkdownElementContainer
                                {
                                    Element = paragraph,
                                    Parent = root,
                                    Children = new List<MarkdownElementContainer>()
                                };
                                root.AddChild(current);
                                ParseNodesRecursive(pdfRenderer, nodes, current);
                            }
                            else if (node.IsClosing)
                            {
                                return;
                            }
                            break;
                    }
                }
                else if (node.Inline != null)
                {
                    Console.WriteLine($"Markdown inline tag: {node.Inline.Tag}, content={node.Inline.LiteralContent}");

                    switch (node.Inline.Tag)
                    {
                        // An opening entry sets the flag and the matching closing entry clears it,
                        // so the font follows the open span. Strikethrough drives the third flag
                        // passed to GetFont.
                        case InlineTag.Strong:
                            currentBold = node.IsOpening;
                            break;

                        case InlineTag.Emphasis:
                            currentItalic = node.IsOpening;
                            break;

                        case InlineTag.Strikethrough:
                            currentUnderline = node.IsOpening;
                            break;

                        // Soft breaks become explicit newlines. ListItem derives from Paragraph in
                        // iTextSharp, so this also applies when the item itself is root.
                        case InlineTag.SoftBreak:
                            if (root.Element is Paragraph paragraph)
                            {
                                paragraph.Add(new Chunk("\n"));
                            }

                            break;

                        // Text under an element that is not a Paragraph, for example directly
                        // under a List, is not added.
                        case InlineTag.String:
                            if (root.Element is Paragraph p)
                            {
                                p.Add(new Chunk(node.Inline.LiteralContent,
                                    pdfRenderer.GetFont(currentBold, currentItalic, currentUnderline)));
                            }

                            break;

                        case InlineTag.Image:
                            // Image entries have opening and closing parts; acting only on the
                            // opening one adds each image once.
                            if (!node.IsOpening)
                            {
                                // wait for opening
                                break;
                            }

                            if (string.IsNullOrEmpty(node.Inline.TargetUrl))
                            {
                                break;
                            }

                            // The image target is read as a local file path, and a missing file
                            // leaves the image out without an error.
                            var originalImage = new FileInfo(node.Inline.TargetUrl);
                            if (!originalImage.Exists)
                            {
                                break;
                            }

                            // A thumbnail bounded by 1000 by 1000 is used instead of the original
                            // file, and only if the returned file exists.
                            var image = pdfRenderer.GetThumbnail(originalImage, ThumbnailScaling.ScaleFitByLimit, 1000, 1000);
                            if (image is not { Exists: true })
                            {
                                break;
                            }

                            var itextImage = Image.GetInstance(image.FullName);
                            // ScaleToFit keeps the aspect ratio while bounding the image to a 15
                            // cm square; it is then centered with 10 units of spacing before and 1
                            // after.
                            itextImage.ScaleToFit(15f.CmToDots(), 15f.CmToDots());
                            itextImage.SpacingBefore = 10f;
                            itextImage.SpacingAfter = 1f;
                            itextImage.Alignment = Element.ALIGN_CENTER;
                            // Images are placed only inside Paragraph roots; anywhere else they
                            // are dropped.
                            if (root.Element is Paragraph p2)
                            {
                                p2.Add(itextImage);
                            }
                            break;

                        default:
                            Console.WriteLine($"Unsupported inline tag: {node.Inline.Tag}");
                            break;
                    }
                }
            }
        }
    }
}
