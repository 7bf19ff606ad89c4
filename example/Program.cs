/*
 * Reads the Markdown file named by the first argument, turns it into iText elements and writes
 * them in order to a new A4 PDF at the second path. A wrong argument count exits with 1. Input
 * that yields no elements exits with 0 and writes no file.
 */
using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using QuaraNo.Common.Pdf.Markdown;
using QuaraNo.Common.Pdf.Render;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <notes.md> <notes.pdf>");
    return 1;
}

var elements = new PdfRendererBase().ParseMarkdownToElements(File.ReadAllText(args[0]));
if (elements == null)
{
    Console.WriteLine($"{args[0]} holds no Markdown to render; no PDF written.");
    return 0;
}

using (var output = File.Create(args[1]))
{
    var document = new Document(PageSize.A4);
    // The writer has to be attached to the document before Open, or nothing reaches the stream.
    PdfWriter.GetInstance(document, output);
    document.Open();
    foreach (var element in elements)
    {
        document.Add(element);
    }
    document.Close();
}

Console.WriteLine($"Wrote {args[1]}");
return 0;
