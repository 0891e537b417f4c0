/*
 * Runs engagement letters and invoices end to end over HTTP, on a shared set of masters that is
 * created once through the master endpoints. Each test saves a letter or an invoice, or uses the
 * shared letter, and then asks a download route for a file name. It fetches that file and inspects
 * its contents: Word text or an embedded HTML part through OpenXml, cells through ClosedXML, or
 * the PDF header bytes. Small helpers wrap the get, getEdit and download routes. The last test
 * writes rows straight into the database to check that saveDataToDisk copies stored letter files.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorneDex.Tests
{
    /// <summary>
    /// Engagement letters and invoices with their documents (api/transaction, account/authenticates), on masters made through the API
    /// </summary>
    public class TransactionTests
    {
        /// <summary>
        /// Lazy builds the masters, and the first letter, once on the first Value read. Every test
        /// in the class then shares the same client, partner, currency, type, user and letter ids.
        /// </summary>
        static readonly Lazy<Masters> data = new Lazy<Masters>(() => new Masters());

        /// <summary>
        /// A client, partner, currency, invoice type and user of their own, and a letter of three installments (two due) with a team and files
        /// </summary>
        class Masters
        {
            /// <summary>
            /// The partner code is upper-cased, and invoice numbers must start with exactly this
            /// text.
            /// </summary>
            public string client = Api.Unique("trClient"), code = Api.Unique("P").ToUpper(), user = Api.Unique("trUser");
            /// <summary>
            /// The Word and PDF files are data URLs. Tests compare the bytes after the comma with
            /// what the download routes return.
            /// </summary>
            public string word = "data:application/octet-stream;base64," + Api.B64("the letter's Word file");
            public string pdf = "data:application/pdf;base64," + Api.B64("%PDF the letter's PDF file");
            public long clientId, partnerId, currencyId, typeId, userId, elID;

            /// <summary>
            /// Every master is saved before any id is looked up, and the letter is created last
            /// because it needs all five ids.
            /// </summary>
            public Masters()
            {
                Save("client", new { names = client, addresss = "12 Hill Road,\nMumbai 400001", emailIds = client + "@client.example", giftCityAddress = "GIFT City, Gandhinagar" });
                Save("partner", new { names = "Partner " + code, code, designation = "Partner", displayDesignation = "Senior Partner", displayDesignationPrefix = "CA ", emailIds = "p@firm.example" });
                string currency = Api.Unique("C").ToUpper(), type = Api.Unique("trType");
                Save("currency", new { names = currency, code = currency, symbol = "Rs" });
                Save("invoiceType", new { names = type, typeFor = "EL" });
                Save("user", new { fullName = user, username = user, emailId = user + "@user.example", passwords = "pw1", roleId = 2, loginActive = true, loginDetailsAdded = true, gender = "Male", teamType = "Audit Team", dobDate = "1990-01-01" });
                clientId = Id("client", "names", client);
                partnerId = Id("partner", "code", code);
                currencyId = Id("currency", "code", currency);
                typeId = Id("invoiceType", "names", type);
                userId = Id("user", "username", user, "userId");
                elID = NewLetter(client);
            }

            static void Save(string master, object body)
            {
                Assert.Equal("Saved Successfully", Api.Post("api/masters/" + master + "/Save", body).displayMsg);
            }

            public static long Id(string master, string col, string value, string idCol = "id")
            {
                // The id is read back by filtering on a unique column. Single throws unless
                // exactly one row matches, and the value is cast to long.
                return (long)Api.GetTracked("api/masters/" + master + "/get", JsonConvert.SerializeObject(new { orderBy = idCol, whereClause = " where " + col + "='" + value + "'" })).Json.Single()[idCol];
            }

            public static object[] Installments()
            {
                // Three installments of 100000 each, dated 20 and 10 days before today and 30 days
                // after. When the invoice is built from the letter, only the first two count as
                // due.
                return new object[] { new { installMentDate = DateTime.Today.AddDays(-20), installMentAmt = 100000, installmentText = "On signing" },
                    new { installMentDate = DateTime.Today.AddDays(-10), installMentAmt = 100000, installmentText = "On the draft report" },
                    new { installMentDate = DateTime.Today.AddDays(30), installMentAmt = 100000, installmentText = "On the final report" } };
            }

            public object Letter(long id, string name, decimal fees, object installments, bool files)
            {
                // With id 0 the save adds a new letter, and any other id updates it. The date of
                // 10 May 2024 sets the 2024-25 year in the letter number. isFileModified decides
                // whether the Word and PDF files sent here replace the stored ones.
                return new { elID = id, elDate = "2024-05-10", clientID = clientId, partnerID = partnerId, elPatternID = typeId, elInvoicePatternID = typeId,
                    currencyId, totalFees = fees, noOfInstallments = 3, ccMembers = "cc@client.example", teamIds = userId.ToString(),
                    installMentJson = JsonConvert.SerializeObject(installments), clientName = name, clientEmail = client + "@client.example",
                    clientAddress = "12 Hill Road, Mumbai 400001", isFileModified = files, elWordFileName = name + ".docx", elWordFile = word,
                    elPDFFileName = name + ".pdf", elPDFFile = pdf };
            }

            /// <summary>
            /// el/Save of a new letter with its files, found by its name through el/get
            /// </summary>
            public long NewLetter(string name)
            {
                Assert.Equal("Saved Successfully", Api.Post("api/transaction/el/Save", Letter(0, name, 300000, Installments(), true)).displayMsg);
                return (long)List("el", " where clientName='" + name + "'").Single()["elID"];
            }

            /// <summary>
            /// invoice/Save of a manual document of two items, dated 15 March 2025, found by its client name through invoice/get
            /// </summary>
            public JToken Invoice(string name, string type, string address = "5 Lane\nPune", long currency = 0, decimal tds = 0)
            {
                // The two items sum to invoiceAmt, 75000 + 50000 = 125000, and the final amount
                // subtracts tds. A currency of 0 falls back to the shared currency. The newline in
                // the address is what later shows as separate 5 Lane and Pune texts.
                Assert.Equal("Saved Successfully", Api.Post("api/transaction/invoice/Save", new { invoiceID = 0, invoiceDate = "2025-03-15", invoiceAmt = 125000,
                    partnerID = partnerId, clientID = clientId, currencyID = currency > 0 ? currency : currencyId, invoicePatternID = typeId, gstNo = "27AAAPL1234C1Z5",
                    narration = "Advisory", tdsAmt = tds, invoiceFinalAmt = 125000 - tds, invoiceOutStandingAmt = 125000, teamIds = userId.ToString(),
                    clientName = name, clientAddress = address, kindAttnName = "Mr Rao", documentType = type, recieptList = "[]",
                    installMentDetailsList = JsonConvert.SerializeObject(new[] { new { installMentAmt = 75000, installmentText = "Tax review" },
                        new { installMentAmt = 50000, installmentText = "Filing" } }) }).displayMsg);
                return List("invoice", " where clientName='" + name + "'").Single();
            }
        }

        static JArray List(string tran, string where)
        {
            return (JArray)Api.GetTracked("api/transaction/" + tran + "/get", JsonConvert.SerializeObject(new { orderBy = "", whereClause = where })).Json;
        }

        static JToken Edit(string tran, long id)
        {
            return Api.GetTracked("api/transaction/" + tran + "/getEdit", id.ToString()).Json;
        }

        static string FileOf(string route, string plain)
        {
            // The download routes answer with a JSON object, and only its fileName, a path under
            // /DownloadFiles/, is kept.
            return (string)Api.GetTracked("api/transaction/" + route, plain).Json["fileName"];
        }

        static byte[] Download(string path)
        {
            // The stored paths start with a slash, which is trimmed so the path is joined to the
            // base address.
            HttpResponseMessage response = Api.Send(HttpMethod.Get, path.TrimStart('/'), null, null);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsByteArrayAsync().Result;
        }

        static T Word<T>(byte[] file, Func<WordprocessingDocument, T> read)
        {
            // The document is opened read-only from the downloaded bytes.
            using (WordprocessingDocument doc = WordprocessingDocument.Open(new MemoryStream(file), false))
                return read(doc);
        }

        /// <summary>
        /// The texts of a document's body and footnotes, each between bars
        /// </summary>
        static string Text(byte[] file)
        {
            // Each Text element is a separate run, so the bars show where runs break; "|5
            // Lane|Pune|" means two runs. A document without footnotes adds nothing from them.
            return Word(file, doc => "|" + string.Join("|", doc.MainDocumentPart.Document.Descendants<Text>()
                .Concat(doc.MainDocumentPart.FootnotesPart?.Footnotes.Descendants<Text>() ?? Enumerable.Empty<Text>()).Select(t => t.Text)) + "|");
        }

        static string FinancialYear(DateTime d)
        {
            // The year starts in April. 15 March 2025 gives y = 2024 and "2024-25", while 10 May
            // 2024 also gives "2024-25".
            int y = d.Month < 4 ? d.Year - 1 : d.Year;
            return y + "-" + ((y + 1) % 100).ToString("00");
        }

        [Fact]
        public void LetterIsAddedWithTeamAndFilesChangedListedAndEdited()
        {
            Masters d = data.Value;
            string name = Api.Unique("trEl");
            long id = d.NewLetter(name);
            JToken row = List("el", " where elID=" + id).Single();
            // The letter number ends with the financial year of elDate, 2024-25.
            Assert.Matches("^LOE/\\d+/2024-25$", (string)row["elTextNo"]);
            Assert.Equal(d.userId.ToString(), (string)row["teamIds"]);
            Assert.Equal("Partner " + d.code, (string)row["partnerName"]);
            Assert.True((bool)row["isWordFilePresent"] && (bool)row["isPDFFilePresent"]);

            JToken edit = Edit("el", id);
            Assert.Equal(d.word, (string)edit["elWordFile"]);
            Assert.Equal(d.pdf, (string)edit["elPDFFile"]);
            JArray installments = JArray.Parse((string)edit["installMentJson"]);
            Assert.Equal(new[] { 100000m, 100000m, 100000m }, installments.Select(x => (decimal)x["installMentAmt"]));

            // changed: fees, the second installment's text, the third dropped; files kept
            installments[1]["installmentText"] = "Changed";
            installments.RemoveAt(2);
            // The files flag is false here, so the save must keep the stored Word and PDF files
            // even though the same data is sent again.
            Assert.Equal("Saved Successfully", Api.Post("api/transaction/el/Save", d.Letter(id, name, 200000, installments, false)).displayMsg);
            edit = Edit("el", id);
            Assert.Equal(200000m, (decimal)edit["totalFees"]);
            // Editing keeps the letter's number.
            Assert.Equal((string)row["elTextNo"], (string)edit["elTextNo"]);
            JArray changed = JArray.Parse((string)edit["installMentJson"]);
            // The installments sent back carry the ids read from getEdit. The saved rows keep
            // those ids, so the first two are updated in place and the third is gone.
            Assert.Equal(installments.Select(x => (long)x["elInstallMentID"]), changed.Select(x => (long)x["elInstallMentID"]));
            Assert.Equal(new[] { "On signing", "Changed" }, changed.Select(x => (string)x["installmentText"]));
            Assert.Equal(d.word, (string)edit["elWordFile"]);
        }

        [Fact]
        public void LetterWordHasClientFeesInFiguresAndWordsAndInstallmentsAndStoredFilesComeBack()
        {
            Masters d = data.Value;
            string file = FileOf("el/downloadWord", d.elID.ToString());
            // The file name is made of the letter number, the client name and the letter date
            // written as May 10 2024.
            Assert.Matches("^/DownloadFiles/IC_RegFin LOE_LOE\\d+_" + d.client + "_May 10 2024\\.docx$", file);
            // The letter's content is HTML carried in the document's single alternative-format
            // import part, so it is read as text rather than as Word runs.
            string html = Word(Download(file), doc => new StreamReader(doc.MainDocumentPart.AlternativeFormatImportParts.Single().GetStream()).ReadToEnd());
            Assert.Contains("May 10, 2024", html);
            Assert.Contains(d.client, html);
            Assert.Contains("12 Hill Road", html);
            // The fee is written with Indian digit grouping (3,00,000) but in words as Three
            // Hundred Thousand. The installment count is given both as a figure and in words.
            Assert.Contains("Rs. 3,00,000/- (Rupees Three Hundred Thousand Only), payable in 3 (Three) installments", html);
            Assert.Contains("On the draft report", html);

            // Adding "elWord" or "elPDF" to the id makes the same route return the stored file
            // instead of building a new one. Those bytes must match the Base64 data that was
            // saved.
            Assert.Equal(Convert.FromBase64String(d.word.Split(',')[1]), Download(FileOf("el/downloadWord", d.elID + "elWord")));
            string pdf = FileOf("el/downloadWord", d.elID + "elPDF");
            Assert.Equal("/DownloadFiles/" + d.client + ".pdf", pdf);
            Assert.Equal(Convert.FromBase64String(d.pdf.Split(',')[1]), Download(pdf));

            // a stored file name with a folder part is written under its own name in the download folder
            string named = Api.Unique("trElDir");
            // The client name "letters/"+named becomes the stored file name, and the download
            // keeps only the part after the folder.
            Assert.Equal("/DownloadFiles/" + named + ".docx", FileOf("el/downloadWord", d.NewLetter("letters/" + named) + "elWord"));
        }

        [Fact]
        public void AuthenticatesAnswersTheLetterWithoutToken()
        {
            Masters d = data.Value;
            // The empty third argument sends no token, yet the route returns the letter's details.
            Reply reply = Api.GetTracked("api/account/authenticates", d.elID.ToString(), "");
            Assert.Equal(d.elID, (long)reply.Json["elID"]);
            Assert.Equal(d.client, (string)reply.Json["clientName"]);
        }

        [Fact]
        public void InvoiceFromLetterTakesTheDueInstallmentsOnce()
        {
            Masters d = data.Value;
            Assert.Equal(200, Api.GetTracked("api/transaction/invoice/generateInvFromEL", d.elID.ToString()).statusCode);
            JToken invoice = List("invoice", " where elID=" + d.elID).Single();
            // Only the two installments that are due are billed, 2 × 100000 = 200000. The number
            // uses the partner code and the financial year of today, not the letter's date.
            Assert.Equal(200000m, (decimal)invoice["invoiceAmt"]);
            Assert.Equal("FromEL", (string)invoice["invoiceCreatedFrom"]);
            Assert.Matches("^" + d.code + "/\\d+/" + FinancialYear(DateTime.Today) + "$", (string)invoice["invoiceTextNo"]);
            JArray installments = JArray.Parse((string)Edit("el", d.elID)["installMentJson"]);
            // The flags show which installments were billed, and each billed one records the new
            // invoice number.
            Assert.Equal(new[] { true, true, false }, installments.Select(x => (bool)x["isInvoiceCreated"]));
            Assert.Equal((string)invoice["invoiceTextNo"], (string)installments[1]["invoiceNo"]);
            Assert.Equal("Unpaid", (string)installments[0]["installMentStatus"]);

            // Calling it a second time must not add another invoice, because Single below requires
            // exactly one.
            Api.GetTracked("api/transaction/invoice/generateInvFromEL", d.elID.ToString());
            Assert.Single(List("invoice", " where elID=" + d.elID));
        }

        [Fact]
        public void ManualInvoiceWordHasNumberDateClientAddressItemsAmountsAndPartner()
        {
            Masters d = data.Value;
            string name = Api.Unique("trInv");
            JToken row = d.Invoice(name, "Invoice");
            string no = (string)row["invoiceTextNo"];
            // The invoice date of 15 March 2025 falls in the 2024-25 year.
            Assert.Matches("^" + d.code + "/\\d+/2024-25$", no);
            JToken edit = Edit("invoice", (long)row["invoiceID"]);
            Assert.Equal(name, (string)edit["clientName"]);
            // Saving an id that does not exist is answered with the general error message.
            Assert.Equal("Something Went Wrong", Api.Post("api/transaction/invoice/Save", new { invoiceID = 999999999, invoiceDate = "2025-03-15", invoiceAmt = 1 }).displayMsg);
            Assert.Equal(2, JArray.Parse((string)edit["installMentDetailsList"]).Count);

            // the file is named by the number without its financial year
            string file = FileOf("invoice/downloadWord", (string)row["invoiceID"]);
            // no.Split('/')[1] is the serial between the code and the year, so the name uses code
            // and serial and drops the year.
            Assert.Equal("/DownloadFiles/Northwind_Docs Invoice_" + d.code + " " + no.Split('/')[1] + " _" + name + "_March 15 2025.docx", file);
            string text = Text(Download(file));
            foreach (string part in new[] { "|INVOICE|", "|Invoice No: " + no + "|", "|Date: March 15, 2025|", "|" + name + "|", "|5 Lane|Pune|",
                "|Kind Attn: Mr Rao|", "|GST NO :- 27AAAPL1234C1Z5|", "|Professional fees| Advisory|", "|2|Tax review|75,000|", "|3|Filing|50,000|",
                "|Total|1,25,000|", "|Rupees One Hundred Twenty Five Thousand Only|Rs. 1,25,000/-|", "|Senior Partner|", " CA Partner " + d.code + ", Senior Partner|" })
                Assert.Contains(part, text);

            // asked for at the same time, each request gives the whole document
            var asked = Enumerable.Range(0, 20).Select(i => System.Threading.Tasks.Task.Run(() => Api.GetTracked("api/transaction/invoice/downloadWord", (string)row["invoiceID"]))).ToArray();
            // All twenty parallel requests must name the same file, and the file read afterwards
            // must still be a whole document.
            Assert.All(asked, a => Assert.Equal(file, (string)a.Result.Json["fileName"]));
            Assert.Contains("|INVOICE|", Text(Download(file)));

            // a dollar invoice names its TDS in dollars
            Api.Post("api/masters/currency/Save", new { names = "United States Dollar", code = "USD", symbol = "$" });
            string usd = Api.Unique("trUsd");
            // TDS of 12500 is 10% of 125000. With the USD currency, the deduction text is written
            // with the $ symbol. The result of the USD save is not checked, since the currency may
            // already exist.
            text = Text(Download(FileOf("invoice/downloadWord", (string)d.Invoice(usd, "Invoice", currency: Masters.Id("currency", "code", "USD"), tds: 12500)["invoiceID"])));
            Assert.Contains("(after deducting TDS @ 10% of $ 12,500/-)", text);
        }

        [Fact]
        public void DebitNoteInterimAndGiftCityInvoicesShapeTheirDocuments()
        {
            Masters d = data.Value;
            string debit = Api.Unique("trDn"), interim = Api.Unique("trIi"), gift = Api.Unique("trGc");
            string file = FileOf("invoice/downloadWord", (string)d.Invoice(debit, "Debit Note")["invoiceID"]);
            Assert.StartsWith("/DownloadFiles/Northwind_Docs DebitNote_" + d.code + " ", file);
            Assert.Contains("|DEBIT NOTE|", Text(Download(file)));

            file = FileOf("invoice/downloadWord", (string)d.Invoice(interim, "Interim Invoice")["invoiceID"]);
            Assert.StartsWith("/DownloadFiles/Northwind_Docs InterimInvoice_", file);
            // The interim title is drawn in a single VML rectangle, and both its left margin and
            // its text are checked.
            var rect = Word(Download(file), doc => doc.MainDocumentPart.Document.Descendants<DocumentFormat.OpenXml.Vml.Rectangle>().Single());
            Assert.Contains("margin-left:161.75pt", rect.Style.Value);
            Assert.Equal("INTERIM INVOICE", rect.InnerText);

            // Gift City: an .xlsx, the client's Gift City address when the invoice names none, the narration above the items
            JToken row = d.Invoice(gift, "Gift City Invoice", null);
            file = FileOf("invoice/downloadWord", (string)row["invoiceID"]);
            Assert.Matches("^/DownloadFiles/Northwind_Docs IFSC Invoice_.*_" + gift + "_March 15 2025\\.xlsx$", file);
            using (var book = new XLWorkbook(new MemoryStream(Download(file))))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Func<string, string> cell = a => sheet.Cell(a).GetString();
                // G6 holds the number, A7 the client, A8 the address (trimmed before comparing),
                // G8 the date and A13 the GST text.
                Assert.Equal(new[] { (string)row["invoiceTextNo"], gift, "GIFT City, Gandhinagar", "March 15, 2025", "GST NO :- 27AAAPL1234C1Z5" },
                    new[] { cell("G6"), cell("A7"), cell("A8").Trim(), cell("G8"), cell("A13") });
                // Row 17 holds only the narration. The two items follow on rows 18 and 19,
                // numbered 1 and 2, with amounts that have no digit grouping.
                Assert.Equal(new[] { "", "Advisory", "", "1", "Tax review", "75000", "2", "Filing", "50000" },
                    new[] { "A17", "B17", "G17", "A18", "B18", "G18", "A19", "B19", "G19" }.Select(cell));
            }
        }

        [Fact]
        public void PdfIsMadeFromTheInvoiceDocumentWithAmountInIndianWords()
        {
            Masters d = data.Value;
            string name = Api.Unique("trPdf");
            JToken row = d.Invoice(name, "Invoice");
            string pdf = FileOf("invoice/downloadPDF", (string)row["invoiceID"]);
            Assert.EndsWith(".pdf", pdf);
            byte[] bytes = Download(pdf);
            Assert.True(bytes.Length > 1000);
            Assert.Equal("%PDF", Encoding.ASCII.GetString(bytes, 0, 4));
            // A .docx with the same name is read beside the PDF. Its text gives the amount in
            // lakhs and shows the partner's designation as Partner.
            string text = Text(Download(Path.ChangeExtension(pdf, ".docx")));
            foreach (string part in new[] { "|Invoice No: " + row["invoiceTextNo"] + "|", "|" + name + "|", "|5 Lane|Pune|", "|2|Tax review|75,000|",
                "|Rupees One Lakh Twenty Five Thousand Only|Rs. 1,25,000/-|", "|Partner|" })
                Assert.Contains(part, text);
        }

        [Fact]
        public void SaveDataToDiskCopiesTheListedLettersFilesIntoTheLocalStore()
        {
            // 220658 is among the ids saveDataToDisk lists; its files are stored in the database only
            string con = ConfigurationManager.ConnectionStrings["con"].ConnectionString, stored = "data:text/plain;base64," + Api.B64("stored in the database");
            // The connection string named "con" is read from configuration. Each statement returns
            // its affected-row count, and the tests ignore that count.
            Func<string, int> sql = text => SqlHelper.ExecuteNonQuery(con, CommandType.Text, text);
            // The letter row is added only when it is missing, so the test can run again.
            sql("INSERT IGNORE INTO TranEngagementLetter (elID, elTextNo) VALUES (220658, 'LOE/listed/2024-25')");
            Func<string, int> files = content => sql("REPLACE INTO TranELDocuments (elID, elWordFile, elPDFFile, elWordFileName, elPDFFileName) VALUES (220658, '"
                + content + "', '" + content + "', 'listed.docx', 'listed.pdf')");
            files(stored);
            // The reply's message only has to begin with this text.
            Assert.StartsWith("Data Saved Successfully", Api.Get("api/transaction/invoice/saveDataToDisk").displayMsg);

            // el/getEdit reads the local store first: a later change in the database does not show
            files("data:text/plain;base64," + Api.B64("changed later"));
            JToken edit = Edit("el", 220658);
            Assert.Equal(stored, (string)edit["elWordFile"]);
            Assert.Equal(stored, (string)edit["elPDFFile"]);
        }
    }
}
