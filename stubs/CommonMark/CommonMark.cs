// Stand-in for the part of CommonMark.NET that src/ calls, over Markdig: Markdig parses the text,
// and this file only walks Markdig's tree and maps it to CommonMark.NET's blocks, inlines and entries.
using System.Collections.Generic;
using CommonMark.Syntax;
using Markdig;
using Markdig.Extensions.EmphasisExtras;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using MarkdigBlock = Markdig.Syntax.Block;
using MarkdigInline = Markdig.Syntax.Inlines.Inline;

namespace CommonMark
{
    public static class CommonMarkConverter
    {
        private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder()
            .UseEmphasisExtras(EmphasisExtraOptions.Strikethrough)
            .Build();

        /// <summary>
        /// Tilde strikethrough is always on and no settings are taken here, unlike CommonMark.NET,
        /// whose Parse accepts settings and needs strikethrough enabled in them.
        /// </summary>
        public static Syntax.Block Parse(string source)
        {
            return new Syntax.Block(BlockTag.Document, Markdown.Parse(source, Pipeline));
        }
    }
}

namespace CommonMark.Syntax
{
    public enum BlockTag { Document, HtmlBlock, List, ListItem, AtxHeading, SetextHeading, BlockQuote, Paragraph }

    public enum InlineTag { Strong, Emphasis, Strikethrough, SoftBreak, String, Image }

    public enum ListType { Bullet, Ordered }

    public class ListData
    {
        public ListType ListType { get; set; }
    }

    public class HeadingData
    {
        public int Level { get; set; }
    }

    public class Block
    {
        private readonly MarkdigBlock source;

        public Block(BlockTag tag, MarkdigBlock source)
        {
            Tag = tag;
            this.source = source;
            ListData = new ListData
                { ListType = source is ListBlock { IsOrdered: true } ? ListType.Ordered : ListType.Bullet };
            Heading = new HeadingData { Level = (source as HeadingBlock)?.Level ?? 0 };
        }

        public BlockTag Tag { get; }
        public ListData ListData { get; }
        public HeadingData Heading { get; }

        public IEnumerable<EnumeratorEntry> AsEnumerable()
        {
            if (Tag == BlockTag.HtmlBlock)
            {
                yield return new EnumeratorEntry(true, true, this, null);
                yield break;
            }

            yield return new EnumeratorEntry(true, false, this, null);
            if (source is ContainerBlock container)
            {
                foreach (var child in container)
                {
                    // Fenced and indented code blocks and thematic breaks are dropped here
                    // together with their content, whereas CommonMark.NET reports them as blocks
                    // of their own.
                    BlockTag? tag = child switch
                    {
                        ListBlock => BlockTag.List,
                        ListItemBlock => BlockTag.ListItem,
                        QuoteBlock => BlockTag.BlockQuote,
                        HeadingBlock heading => heading.IsSetext ? BlockTag.SetextHeading : BlockTag.AtxHeading,
                        ParagraphBlock => BlockTag.Paragraph,
                        HtmlBlock => BlockTag.HtmlBlock,
                        _ => null
                    };
                    if (tag == null)
                    {
                        continue;
                    }

                    foreach (var entry in new Block(tag.Value, child).AsEnumerable())
                    {
                        yield return entry;
                    }
                }
            }
            else if (source is LeafBlock { Inline: not null } leaf)
            {
                foreach (var entry in Inline.Walk(leaf.Inline))
                {
                    yield return entry;
                }
            }

            yield return new EnumeratorEntry(false, true, this, null);
        }
    }

    public class Inline
    {
        public InlineTag Tag { get; set; }
        public string? LiteralContent { get; set; }
        public string? TargetUrl { get; set; }

        internal static IEnumerable<EnumeratorEntry> Walk(MarkdigInline source)
        {
            // Code spans, raw inline HTML and hard line breaks yield nothing here, and an autolink
            // becomes a bare string of its URL, where CommonMark.NET gives Code, RawHtml,
            // LineBreak and Link inlines.
            Inline? inline = source switch
            {
                LiteralInline literal => new Inline { Tag = InlineTag.String, LiteralContent = literal.Content.ToString() },
                HtmlEntityInline entity => new Inline { Tag = InlineTag.String, LiteralContent = entity.Transcoded.ToString() },
                AutolinkInline autolink => new Inline { Tag = InlineTag.String, LiteralContent = autolink.Url },
                LineBreakInline { IsHard: false } => new Inline { Tag = InlineTag.SoftBreak },
                EmphasisInline { DelimiterChar: '~' } => new Inline { Tag = InlineTag.Strikethrough },
                EmphasisInline { DelimiterCount: 2 } => new Inline { Tag = InlineTag.Strong },
                EmphasisInline => new Inline { Tag = InlineTag.Emphasis },
                LinkInline { IsImage: true } link => new Inline { Tag = InlineTag.Image, TargetUrl = link.Url },
                _ => null
            };

            if (source is not ContainerInline container)
            {
                if (inline != null)
                {
                    yield return new EnumeratorEntry(true, true, null, inline);
                }
                yield break;
            }

            if (inline != null)
            {
                yield return new EnumeratorEntry(true, false, null, inline);
            }
            foreach (var child in container)
            {
                foreach (var entry in Walk(child))
                {
                    yield return entry;
                }
            }
            if (inline != null)
            {
                yield return new EnumeratorEntry(false, true, null, inline);
            }
        }
    }

    public class EnumeratorEntry
    {
        public EnumeratorEntry(bool isOpening, bool isClosing, Block? block, Inline? inline)
        {
            IsOpening = isOpening;
            IsClosing = isClosing;
            Block = block;
            Inline = inline;
        }

        public bool IsOpening { get; }
        public bool IsClosing { get; }
        public Block? Block { get; }
        public Inline? Inline { get; }
    }
}
