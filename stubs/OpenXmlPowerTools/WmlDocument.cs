// Stand-in for OpenXmlPowerTools, which no registry serves for .NET Framework here: the WmlDocument
// and its SearchAndReplace that the code calls, done on DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlPowerTools
{
    public class WmlDocument
    {
        public string FileName { get; private set; }
        public byte[] DocumentByteArray { get; private set; }

        public WmlDocument(string fileName, byte[] byteArray)
        {
            FileName = fileName;
            DocumentByteArray = byteArray;
        }

        /// <summary>
        /// A copy of the document with every occurrence of search replaced, also where it spans several runs
        /// </summary>
        public WmlDocument SearchAndReplace(string search, string replace, bool matchCase)
        {
            using (MemoryStream mem = new MemoryStream())
            {
                mem.Write(DocumentByteArray, 0, DocumentByteArray.Length);
                using (WordprocessingDocument doc = WordprocessingDocument.Open(mem, true))
                {
                    MainDocumentPart main = doc.MainDocumentPart;
                    List<OpenXmlPartRootElement> roots = new List<OpenXmlPartRootElement> { main.Document };
                    roots.AddRange(main.HeaderParts.Select(p => (OpenXmlPartRootElement)p.Header));
                    roots.AddRange(main.FooterParts.Select(p => (OpenXmlPartRootElement)p.Footer));
                    if (main.FootnotesPart != null) roots.Add(main.FootnotesPart.Footnotes);
                    if (main.EndnotesPart != null) roots.Add(main.EndnotesPart.Endnotes);
                    foreach (OpenXmlPartRootElement root in roots)
                    {
                        foreach (Paragraph paragraph in root.Descendants<Paragraph>().ToList())
                            ReplaceInParagraph(paragraph, search, replace ?? "", matchCase);
                        root.Save();
                    }
                }
                return new WmlDocument(FileName, mem.ToArray());
            }
        }

        private static void ReplaceInParagraph(Paragraph paragraph, string search, string replace, bool matchCase)
        {
            StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            List<Text> texts = paragraph.Descendants<Text>().Where(t => t.Ancestors<Paragraph>().First() == paragraph).ToList();
            int from = 0;
            while (true)
            {
                string whole = string.Concat(texts.Select(t => t.Text));
                int index = whole.IndexOf(search, from, comparison);
                if (string.IsNullOrEmpty(search) || index < 0)
                    return;
                int position = 0;
                bool replaced = false;
                foreach (Text text in texts)
                {
                    int start = position, end = position + text.Text.Length;
                    position = end;
                    if (end <= index || start >= index + search.Length)
                        continue;
                    int cutFrom = Math.Max(index, start) - start;
                    int cutTo = Math.Min(index + search.Length, end) - start;
                    string value = text.Text.Substring(0, cutFrom) + (replaced ? "" : replace) + text.Text.Substring(cutTo);
                    replaced = true;
                    text.Text = value;
                    text.Space = SpaceProcessingModeValues.Preserve;
                }
                from = index + replace.Length;
            }
        }
    }
}
