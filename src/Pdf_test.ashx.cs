/*
 * HTTP handler that builds a hard-coded sample diary, renders it with iTextSharp into an A4 PDF in
 * memory and streams it back as application/pdf. ProcessRequest fills the diary field, and
 * GeneratePDF then reads it to lay out a cover page, an identification page with two tables, and a
 * body of filler text. Cell and the static fonts shape the table cells and paragraphs, and
 * PageMargins supplies the 1.5 cm margins. The nested Footer page event stamps a page number and
 * the site address on each page after the second.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;

namespace Stavebni_Denik
{
    public class Pdf_test : IHttpHandler
    {
        /// <summary>
        /// Set by ProcessRequest before GeneratePDF reads it; GeneratePDF dereferences it
        /// throughout, so it must not be null when layout starts.
        /// </summary>
        private Diary diary;

        /// <summary>
        /// Builds the diary, renders the PDF and writes its bytes straight to the response output
        /// stream, then flushes and closes that stream.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            diary = new Diary();
            diary.Name = "Novostavba bytového domu č.p. 215";
            diary.Region = "Středočeský";
            diary.Cadastral = "Smíchov";
            diary.Village = "Hlavní město Praha";
            // Twelve lines of three semicolon-terminated fields (name; address; phone), one line
            // for each of the twelve role labels in GeneratePDF, in the same order.
            diary.Contacts = @"
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;
            Příklad s.r.o.;Vzorová 1, Praha 1, 110 00;+420 555 000 000;";

            diary.Created = DateTime.Now;

            // GeneratePDF returns the stream still open and positioned at its end; only its buffer
            // and Length are used below, so the position does not matter.
            MemoryStream pdf = GeneratePDF();

            context.Response.ContentType = "application/pdf";
            // GetBuffer returns the whole backing array, which is usually larger than the data, so
            // only the first Length bytes are sent; a 30,000-byte PDF may sit in a 32,768-byte
            // array, and the trailing 2,768 bytes are left out.
            context.Response.OutputStream.Write(pdf.GetBuffer(), 0, (int)pdf.Length);
            context.Response.OutputStream.Flush();
            context.Response.OutputStream.Close();
            // The MemoryStream is closed only after its bytes have been copied to the response.
            pdf.Close();
        }

        /// <summary>
        /// Lays out the whole document from the diary field into a new MemoryStream and returns it
        /// still open; the order of the SetMargins and NewPage calls decides which margins each
        /// page gets.
        /// </summary>
        private MemoryStream GeneratePDF()
        {
            MemoryStream output = new MemoryStream();
            // The cover page uses a 200 pt top margin to push the title down; the other three
            // margins are the PageMargins value of about 42.52 pt.
            Document document = new Document(PageSize.A4, PageMargins.Left, PageMargins.Right, 200f, PageMargins.Bottom);
            // GetInstance binds the writer to the output stream and must come before document.Open
            // so the writer receives the page content.
            PdfWriter writer = PdfWriter.GetInstance(document, output);
            document.Open();

            // Registered after Open but before any page ends, so OnEndPage still runs for every
            // page, including the first.
            writer.PageEvent = new Footer();

            document.AddTitle(diary.Name);
            document.AddAuthor("TBD! Owner");
            document.AddCreator("http://construction-log.example");
            document.AddCreationDate();
            document.AddSubject("Exportovaný stavební deník");

            // Cover page: the title, the label and value of the construction name, and the site
            // address, with 100 pt gaps after the title and the name.
            Paragraph paragraphTitle = new Paragraph("STAVEBNÍ DENÍK", fontTitle);
            paragraphTitle.Alignment = Element.ALIGN_CENTER;
            paragraphTitle.SpacingAfter = 100f;
            document.Add(paragraphTitle);

            Paragraph paragraphNazevStavby = new Paragraph("název stavby:", fontNormal);
            paragraphNazevStavby.Alignment = Element.ALIGN_CENTER;
            document.Add(paragraphNazevStavby);

            Paragraph paragraphNazevStavbyValue = new Paragraph(diary.Name, fontLarger);
            paragraphNazevStavbyValue.Alignment = Element.ALIGN_CENTER;
            paragraphNazevStavbyValue.SpacingAfter = 100f;
            document.Add(paragraphNazevStavbyValue);

            Paragraph paragraphLink = new Paragraph("http://construction-log.example", fontNormal);
            paragraphLink.Alignment = Element.ALIGN_CENTER;
            document.Add(paragraphLink);

            // iText applies new margins from the next page onward, so this call must come before
            // NewPage; page 2 and later get a 42.52 pt top margin instead of 200 pt.
            document.SetMargins(PageMargins.Left, PageMargins.Right, PageMargins.Top, PageMargins.Bottom);

            // Starts page 2, the identification page, which the footer skips.
            document.NewPage();

            Paragraph paragraphId = new Paragraph("Identifikační údaje stavby", fontLarger);
            paragraphId.SpacingAfter = 24f;
            document.Add(paragraphId);

            // Two-column key/value table; SetWidths is relative, so at full width the label column
            // gets 1/4 and the value column 3/4.
            PdfPTable table = new PdfPTable(2);
            table.SetWidths(new int[] { 1, 3 });
            table.SpacingAfter = 24f;
            table.WidthPercentage = 100;

            table.AddCell(Cell("Název stavby", fontSmallBold));
            table.AddCell(Cell(diary.Name, fontSmall));

            table.AddCell(Cell("Kraj", fontSmallBold));
            table.AddCell(Cell(diary.Region, fontSmall));

            table.AddCell(Cell("Obec", fontSmallBold));
            table.AddCell(Cell(diary.Village, fontSmall));

            table.AddCell(Cell("Katastrální území", fontSmallBold));
            table.AddCell(Cell(diary.Cadastral, fontSmall));

            document.Add(table);

            Paragraph paragraphZucStrany = new Paragraph("Zúčastněné strany", fontLarger);
            paragraphZucStrany.SpacingAfter = 24f;
            document.Add(paragraphZucStrany);

            // Four equal columns: a role label, then name, address and phone; the header row
            // leaves the label column blank.
            PdfPTable table2 = new PdfPTable(4);
            table2.WidthPercentage = 100;
            table2.DefaultCell.MinimumHeight = 28;

            table2.AddCell(Cell("", fontSmallBold));
            table2.AddCell(Cell("Jméno", fontSmallBold));
            table2.AddCell(Cell("Adresa", fontSmallBold));
            table2.AddCell(Cell("Telefon", fontSmallBold));

            // Twelve role labels; the loop below takes three contact fields for each, so it uses
            // values 0 through 35.
            String[] labels = { "Investor", "Technický (stavební) dozor", "Stálý", "Občasný", "Generální dodavatel", "Dodavatel stavební části", "Dodavatel technologické části", "Poddodavatel", "Hlavní stavbyvedoucí", "Generální projektant", "Odpovědný projektant", "Autorský dozor" };

            int fieldIndex = 0;

            // Splitting the sample contacts gives 37 pieces: three per line plus an empty one
            // after the last semicolon, which is never read. The first field of each line carries
            // the preceding newline and indentation, which the Trim below removes. A Contacts
            // string with fewer than 36 pieces would make values[fieldIndex] throw
            // IndexOutOfRangeException.
            String[] values = diary.Contacts.Split(';');

            for (int i = 0; i < labels.Length; i++)
            {
                table2.AddCell(Cell(labels[i], fontSmallBold));

                // fieldIndex keeps counting across rows instead of restarting, so row i reads
                // values 3i, 3i+1 and 3i+2; the Investor row gets 0 to 2, and Autorský dozor gets
                // 33 to 35.
                for (int j = 0; j < 3; j++)
                {
                    table2.AddCell(Cell(values[fieldIndex++].Trim(), fontSmall));
                }
            }

            document.Add(table2);

            // From page 3 the bottom margin grows to 1.5 × 42.52 ≈ 63.78 pt, leaving a band below
            // the body text for the footer drawn at 1.25 × 42.52 ≈ 53.15 pt.
            document.SetMargins(PageMargins.Left, PageMargins.Right, PageMargins.Top, 1.5f * PageMargins.Bottom);

            document.NewPage();

            String sampletext =
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue. " +
                "In vel tincidunt sapien. Sed eget massa nec mi euismod molestie id a tortor. Quisque iaculis eget ex et venenatis. In ante neque, fringilla ut magna pharetra, rutrum iaculis ex. In viverra, justo sed tempus lacinia, odio enim tempus sem, vitae consectetur urna orci eu dolor. Maecenas venenatis, sapien quis lacinia sollicitudin, nibh leo rutrum lectus, nec accumsan massa libero eget lectus. Morbi placerat viverra tortor a cursus. Sed odio quam, molestie sed purus eget, molestie maximus lectus. Praesent id ex blandit, sollicitudin justo in, sagittis dolor. Ut velit lacus, vehicula ac efficitur a, sollicitudin at dui. Ut et tempus ante, id euismod mi. Nulla ullamcorper bibendum congue.";

            // iText splits this paragraph across as many pages as it needs; every one of them is
            // page 3 or later, so each gets the footer.
            document.Add(new Paragraph(sampletext, fontNormal));

            // Without this, document.Close would also close output, and ProcessRequest could no
            // longer read its Length.
            writer.CloseStream = false;
            document.Close();

            return output;
        }

        /// <summary>
        /// Wraps text in a paragraph so the given font applies, with 8 pt padding on every side and
        /// vertical centring; both identification tables build every cell through it.
        /// </summary>
        internal static PdfPCell Cell(string text, Font font)
        {
            Paragraph paragraphCell = new Paragraph(text, font);
            PdfPCell cell = new PdfPCell(paragraphCell);
            cell.Padding = 8;
            cell.VerticalAlignment = PdfPCell.ALIGN_MIDDLE;
            return cell;
        }

        /// <summary>
        /// Static fields initialise in textual order, so these two must stay above the Font fields
        /// that use them. They also call HttpContext.Current, so the class must first be touched
        /// during a request. IDENTITY_H with embedding lets the Czech diacritics render from the
        /// bundled OpenType files.
        /// </summary>
        private static BaseFont baseFont = BaseFont.CreateFont(HttpContext.Current.Server.MapPath("~/design/fonts/Titillium.otf"), BaseFont.IDENTITY_H, true);
        private static BaseFont baseFontBold = BaseFont.CreateFont(HttpContext.Current.Server.MapPath("~/design/fonts/Titillium-Bold.otf"), BaseFont.IDENTITY_H, true);

        /// <summary>
        /// The bold variants take their weight from the bold font file, so their style stays
        /// Font.NORMAL.
        /// </summary>
        internal static Font fontSmall = new Font(baseFont, 10, Font.NORMAL, BaseColor.Black);
        internal static Font fontSmallBold = new Font(baseFontBold, 10, Font.NORMAL, BaseColor.Black);
        internal static Font fontNormal = new Font(baseFont, 12, Font.NORMAL, BaseColor.Black);
        internal static Font fontNormalBold = new Font(baseFontBold, 12, Font.NORMAL, BaseColor.Black);
        internal static Font fontLarger = new Font(baseFont, 24, Font.NORMAL, BaseColor.Black);
        internal static Font fontTitle = new Font(baseFontBold, 36, Font.NORMAL, BaseColor.Black);

        /// <summary>
        /// Page event that draws a two-cell footer at a fixed position, outside the normal text
        /// flow, as each page ends.
        /// </summary>
        public class Footer : PdfPageEventHelper
        {
            public override void OnEndPage(PdfWriter writer, Document doc)
            {
                // Pages 1 and 2 (cover and identification) get no footer, and numbering starts
                // after them: page 3 shows "strana 1" and page 5 shows "strana 3".
                if (doc.PageNumber > 2)
                {
                    Paragraph paragraph = new Paragraph("strana " + (doc.PageNumber - 2).ToString(), fontSmall);
                    Paragraph paragraph2 = new Paragraph("http://construction-log.example", fontSmall);
                    PdfPTable footer = new PdfPTable(2);
                    // WriteSelectedRows needs an absolute width; A4's 595 pt minus two 42.52 pt
                    // margins gives about 510 pt, split equally between the two cells.
                    footer.TotalWidth = doc.PageSize.Width - doc.LeftMargin - doc.RightMargin;

                    PdfPCell cell = new PdfPCell(paragraph);
                    cell.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                    cell.VerticalAlignment = PdfPCell.ALIGN_TOP;
                    cell.PaddingTop = 8;
                    // Both cells draw only a 2 pt top border, giving one rule across the full
                    // width above the footer text.
                    cell.Border = PdfPCell.TOP_BORDER;
                    cell.BorderWidth = 2f;

                    PdfPCell cell2 = new PdfPCell(paragraph2);
                    cell2.HorizontalAlignment = PdfPCell.ALIGN_RIGHT;
                    cell2.VerticalAlignment = PdfPCell.ALIGN_TOP;
                    cell2.PaddingTop = 8;
                    cell2.Border = PdfPCell.TOP_BORDER;
                    cell2.BorderWidth = 2f;
                    footer.AddCell(cell);
                    footer.AddCell(cell2);
                    // Rows 0 to -1 means all rows. The y coordinate is the table's top edge
                    // measured from the page bottom, so the rule sits at about 53.15 pt and the
                    // text hangs below it, under the 63.78 pt body margin.
                    footer.WriteSelectedRows(0, -1, doc.LeftMargin, 1.25f * PageMargins.Bottom, writer.DirectContent);
                }
            }
        }

        /// <summary>
        /// Every margin is 1.5 cm converted to points: 1.5 / 2.54 inches × 72 pt ≈ 42.52 pt,
        /// recomputed on each read.
        /// </summary>
        public static class PageMargins
        {
            public static float Top { get { return 1.5f / 2.54f * 72f; } }
            public static float Right { get { return 1.5f / 2.54f * 72f; } }
            public static float Left { get { return 1.5f / 2.54f * 72f; } }
            public static float Bottom { get { return 1.5f / 2.54f * 72f; } }
        }

        /// <summary>
        /// False makes ASP.NET create a fresh handler for each request, so the diary field belongs
        /// to a single request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
