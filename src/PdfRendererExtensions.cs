/*
 * Lets a PdfRendererBase parse Markdown directly by forwarding to a new PdfMarkdownRenderer and
 * returning its result, null included, unchanged.
 */
using QuaraNo.Common.Pdf.Render;
using System.Collections.Generic;
using iTextSharp.text;
using CommonMark;
using QuaraNo.Common.Pdf.Markdown;

namespace QuaraNo.Common.Pdf.Markdown;

public static class PdfRendererExtensions
{
    public static List<IElement>? ParseMarkdownToElements(this PdfRendererBase pdfRenderer, string markdownText)
    {
        return new PdfMarkdownRenderer().ParseMarkdownToElements(pdfRenderer, markdownText);
    }
}
