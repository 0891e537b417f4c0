/*
 * Web API controller for invoice and engagement-letter transactions. Most actions build a
 * DALTransactions with the caller's token, make one call on it, and wrap the resulting
 * ResponseErrorDetails in an HTTP 200 reply. The invoice download works differently: it loads
 * WordInvoiceData and turns it into placeholder dictionaries. It then fills a Word template
 * through saveWord, or an Excel template through saveGiftCityInvoice, and returns a relative path
 * under /DownloadFiles. The PDF action fills an older Word template into a time-stamped .docx, and
 * convertToPDF then runs LibreOffice on it. The static invoiceFileLock is the only shared state,
 * and only GetInvoiceWord takes it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web.Http;
using DocumentFormat.OpenXml.Packaging;

using Project.Data.DAL;
using Project.Models.Functions;
using Project.Models.Model;
using DocumentFormat.OpenXml.Vml;
using Vml = DocumentFormat.OpenXml.Vml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using OpenXmlPowerTools;
using ClosedXML.Excel;
using DorneDex.Filters;
using System.Globalization;


namespace DorneDex.Controllers
{
    /// <summary>
    /// Every action returns HTTP 200, and success or failure travels inside ResponseErrorDetails.
    /// _actualToke comes from the base class and is passed to each DALTransactions, except in
    /// saveDataToDisk, which passes null.
    /// </summary>
    [CustomAuthFilter]
    [RoutePrefix("api/transaction")]
    public class TransactionController : CustomAPIController
    {
        // one invoice document is written at a time: requests for the same invoice share its file names
        private static readonly object invoiceFileLock = new object();

        #region Invoice save for the grid
        [HttpPost]
        [Route("invoice/Save")]
        public HttpResponseMessage SaveInvoice(TranInvoice invoice)
        {
            // Overwrites any incoming value, so invoices saved through this route are always
            // recorded as manual.
            invoice.invoiceCreatedFrom = "Manual";
            ResponseErrorDetails res = new DALTransactions(_actualToke).SaveInvoice(invoice);
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, res);
        }
        #endregion
        #region ELSave for the grid
        [HttpPost]
        [Route("el/Save")]
        public HttpResponseMessage SaveEngagementLetter(TranEngagementLetter el)
        {

            ResponseErrorDetails res = new DALTransactions(_actualToke).SaveEL(el);
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, res);
        }
        #endregion

        #region GetInvoice for the grid
        [HttpGet]
        [Route("invoice/get")]
        public HttpResponseMessage GetInvoiceList(string trackingId)
        {
            // The DAL builds the whole response, list and errors alike, and the controller passes
            // it through unchanged.
            ResponseErrorDetails res = new DALTransactions(_actualToke).getListOfInvoice(trackingId);
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, res);
        }
        #endregion
        #region GetELList for the grid
        [HttpGet]
        [Route("el/get")]
        public HttpResponseMessage GetELList(string trackingId)
        {
            ResponseErrorDetails res = new DALTransactions(_actualToke).getListOfEL(trackingId);
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, res);
        }
        #endregion

        #region GetELWordData
        [HttpGet]
        [Route("el/downloadWord")]
        public HttpResponseMessage GetELWord(string trackingId)
        {
            // Unlike the invoice download, no file is produced here; the DAL result goes back as
            // it is.
            ResponseErrorDetails res = new DALTransactions(_actualToke).getELWord(trackingId);
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, res);
        }
        #endregion
        #region GetInvoiceForWord
        [HttpGet]
        [Route("invoice/downloadWord")]
        public HttpResponseMessage GetInvoiceWord(string trackingId)
        {
            // hi-IN groups digits as 3 then 2, and the blank symbol keeps "{0:#,#}" to digits
            // only. For example, 1234567 formats as "12,34,567", and 0 formats as an empty string.
            System.Globalization.CultureInfo indianCurrency = new System.Globalization.CultureInfo("hi-IN");
            indianCurrency.NumberFormat.CurrencySymbol = "";
            WordInvoiceData data = new DALTransactions(_actualToke).getInvoiceWordData(trackingId);
            // Gives the month name in the current culture, the day without padding, a comma and
            // the year. The comma is stripped again when the text goes into the file name.
            string dt = data.invoiceDate.ToString("MMMM") + " " + data.invoiceDate.Day.ToString() + ", " + data.invoiceDate.Year.ToString();
            ResponseErrorDetails response = new ResponseErrorDetails();
            string ftType = "Invoice";
            string extn = "docx";
            // ftType defaults to "Invoice" and changes only for the two document types below.
            // "Gift City Invoice" keeps "Invoice" but switches the extension to xlsx.
            if (data.documentType == "Debit Note")
            {
                ftType = "DebitNote";
            }
            if (data.documentType == "Interim Invoice")
            {
                ftType = "InterimInvoice";
            }
            if (data.documentType == "Gift City Invoice")
            {
                extn = "xlsx";
            }


            // The "IFSC " prefix appears only in Gift City file names.
            string IFSCPrefix = "IFSC ";
            if (data.documentType != "Gift City Invoice")
            {
                IFSCPrefix = "";
            }

            string clientName = data.clientName.RemoveSpecialCharacters();
            // Drops the last seven characters of invoiceTextNo, which throws if the number is
            // shorter than seven. Slashes become spaces so the number adds no folder levels.
            // Underscores in the client name become spaces, which leaves underscores only between
            // name fields.
            string saveFileName = "/DownloadFiles/Northwind_Docs " + IFSCPrefix + ftType + "_" + data.invoiceTextNo.Substring(0, data.invoiceTextNo.Length - 7).Replace("/", " ") + "_" + clientName.Replace("_", " ") + "_" + dt.Replace(",", "") + "." + extn;
            // Builds the same relative path as saveFileName; this is the value returned to the
            // client.
            string forWordDowImport = "/DownloadFiles/Northwind_Docs " + IFSCPrefix + ftType + "_" + data.invoiceTextNo.Substring(0, data.invoiceTextNo.Length - 7).Replace("/", " ") + "_" + clientName.Replace("_", " ") + "_" + dt.Replace(",", "") + "." + extn;

            string actualFile = System.Web.HttpContext.Current.Server.MapPath("~" + saveFileName);
            string toSaveFile = System.Web.HttpContext.Current.Server.MapPath("~" + forWordDowImport);
            // Non-Gift City types use CodeGeneralInvoiceNew.docx; the PDF route uses a different
            // template.
            string codeGeneralFilePath = System.Web.HttpContext.Current.Server.MapPath("~/ActulFiles/CodeGeneralInvoiceNew.docx");
            if (data.documentType == "Gift City Invoice")
            {
                codeGeneralFilePath = System.Web.HttpContext.Current.Server.MapPath("~/ActulFiles/GiftCityInvoice.xlsx");
            }
            // Deleting, filling and moving happen under one static lock, because two requests for
            // the same invoice resolve to the same file name. The lock also serialises downloads
            // of different invoices.
            lock (invoiceFileLock)
            {
                // Leftovers from an earlier download are removed first, since the later MoveTo
                // fails if its target already exists.
                if (File.Exists(actualFile))
                {
                    FileInfo file = new FileInfo(actualFile);
                    file.Delete();
                }
                if (File.Exists(toSaveFile))
                {
                    FileInfo file = new FileInfo(toSaveFile);
                    file.Delete();
                }
                // The amount is converted to Int32 before being spelled out, so any fraction is
                // not written. Values beyond Int32 make Convert throw. Lower-casing first lets
                // ToTitleCase capitalise each word evenly.
                string invamountINWORDSCap = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(ExtensionFunctions.NumberToWords(Convert.ToInt32(data.invoiceAmt)).ToLower());
                string add = "";
                // Splits only on '\n', and every line, including the last, is followed by
                // Environment.NewLine. saveGiftCityInvoice writes this text as is, and saveWord
                // splits it again.
                if (!string.IsNullOrEmpty(data.clientAddress))
                    data.clientAddress.Split('\n').ToList().ForEach(line =>
                    {
                        add += line + Environment.NewLine;
                    });


                // Both fill methods read codeGeneralFilePath again and write the whole result to
                // actualFile, so this copy is replaced.
                File.Copy(codeGeneralFilePath, actualFile, true);

                // Any currency code other than SGD or USD falls back to the rupee wording and
                // "Rs.".
                string amountInWords = "Rupees";
                string rsSign = "Rs.";
                if (data.CurrencyCode == "SGD")
                {
                    amountInWords = "Singapore Dollars";
                    rsSign = "S$";
                }

                if (data.CurrencyCode == "USD")
                {
                    amountInWords = "United States Dollars";
                    rsSign = "$";
                }
                // The keys are literal placeholder texts in the template. Each Text element that
                // contains a key has it replaced by the value. For example, tdsAmt 5000 in rupees
                // gives "(after deducting TDS @ 10% of Rs. 5,000/-)", and a zero TDS gives an
                // empty string. DOCTYPE is upper-cased because saveWord compares it with "INTERIM
                // INVOICE".
                Dictionary<string, string> dict = new Dictionary<string, string>()
                {
                    {"invNo",data.invoiceTextNo },
                    { "DOCTYPE",data.documentType.ToUpper()},
                    {"invDate",dt },
                    {"invoiceCLientName",data.clientName },
                    { "invoiceDescription",data.narration },
                    {"invoiceAmount",String.Format(indianCurrency, "{0:#,#}", data.invoiceAmt) },
                    {"invamountINWORDS",amountInWords+" "+invamountINWORDSCap+"Only" },
                    {"afterTDSDedutAmt",rsSign+" "+String.Format(indianCurrency, "{0:#,#}", data.invoiceFinalAmt)+"/-" },
                    {"cparterser",data.displayDesignation },
                    {"tdsAmount",data.tdsAmt>0? "(after deducting TDS @ 10% of "+rsSign+" "+String.Format(indianCurrency, "{0:#,#}", data.tdsAmt)+"/-)":"" },
                    { "currencyD",data.CurrencyCode},
                    { "kindAttnName",data.kindAttnName},
                    { "GSTNO",string.IsNullOrEmpty(data.gstNo)?"":"GST NO :- "+data.gstNo }

                };

                // These values need handling of their own. The address replaces a whole paragraph
                // with line breaks, and the partner line is replaced only inside footnotes.
                Dictionary<string, string> dict2 = new Dictionary<string, string>()
                {
                    { "invoiceClientAddress",add },
                    { "parnerWithDes", data.displayDesignationPrefix+ data.partnerName +", "+ data.displayDesignation}
                };
                if (data.documentType == "Gift City Invoice")
                {
                    saveGiftCityInvoice(codeGeneralFilePath, actualFile, data.invoiceInstallmentsList, dict, dict2);
                }
                else
                {
                    saveWord(codeGeneralFilePath, actualFile, data.invoiceInstallmentsList, dict, dict2);
                }

                // The generated file is renamed to the path reported back; the client receives
                // that path, not the file bytes.
                FileInfo sourceFile = new FileInfo(actualFile);
                sourceFile.MoveTo(toSaveFile);
            }
            response.responseContent = JsonConvert.SerializeObject(new { fileName = forWordDowImport });
            response.statusCode = 200;
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, response);
        }
        #endregion
        [HttpGet]
        [Route("invoice/downloadPDF")]
        public HttpResponseMessage ConverPDF(string trackingId)
        {
            ResponseErrorDetails response = new ResponseErrorDetails();
            try
            {
                System.Globalization.CultureInfo indianCurrency = new System.Globalization.CultureInfo("hi-IN");
                indianCurrency.NumberFormat.CurrencySymbol = "";
                // Takes the year, month and day, plus ten characters from the middle of
                // DateTime.Now.ToBinary(). That value changes with the clock, so calls at
                // different instants get different names. This route takes no lock.
                string saveFileName = "/DownloadFiles/GeneralInvoice" + DateTime.Now.Year.ToString() + "_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.ToBinary().ToString().Substring(2, 10) + ".docx";
                string actualFile = System.Web.HttpContext.Current.Server.MapPath("~" + saveFileName);
                // The older template; its placeholders are filled from a smaller dictionary with
                // no DOCTYPE key.
                string codeGeneralFilePath = System.Web.HttpContext.Current.Server.MapPath("~/ActulFiles/CodeGeneralInvoice.docx");
                if (File.Exists(actualFile))
                {
                    FileInfo file = new FileInfo(actualFile);
                    file.Delete();
                }

                WordInvoiceData data = new DALTransactions(_actualToke).getInvoiceWordData(trackingId);
                // Uses the Int64 word conversion, unlike the download route, so larger amounts can
                // be spelled out.
                string invamountINWORDSCap = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(ExtensionFunctions.ConvertNumbertoWords(Convert.ToInt64(data.invoiceAmt)).ToLower());
                // The designation is derived from the invoice number. Any number containing "TC",
                // "IM" or "SR" gets "Senior Partner", and all others get "Partner".
                Dictionary<string, string> dict = new Dictionary<string, string>()
                {
                    {"invNo",data.invoiceTextNo },
                    {"invDate",data.invoiceDate.ToString("MMMM")+" "+data.invoiceDate.Day.ToString()+", "+data.invoiceDate.Year.ToString() },
                    {"invoiceCLientName",data.clientName },
                    { "invoiceDescription",data.narration },
                    {"invoiceAmount",String.Format(indianCurrency, "{0:#,#}", data.invoiceAmt) },
                    {"invamountINWORDS","Rupees "+invamountINWORDSCap+"Only" },
                    {"afterTDSDedutAmt","Rs. "+String.Format(indianCurrency, "{0:#,#}", data.invoiceFinalAmt)+"/-" },
                    {"cparterser",data.invoiceTextNo.Contains("TC")||data.invoiceTextNo.Contains("IM") ||data.invoiceTextNo.Contains("SR") ?"Senior Partner":"Partner" },
                    {"tdsAmount",data.tdsAmt>0? "(after deducting TDS @ 10% of Rs. "+String.Format(indianCurrency, "{0:#,#}", data.tdsAmt)+"/-)":"" }
                };
                // The raw address is passed, and saveWord splits it on CR and LF itself. saveWord
                // reads only "invoiceClientAddress" and "parnerWithDes", so the "gstNo" entry is
                // not placed. With no DOCTYPE key, saveWord's lookup yields a null value and the
                // interim-invoice step is skipped.
                saveWord(codeGeneralFilePath, actualFile, data.invoiceInstallmentsList, dict, new Dictionary<string, string>()
                { { "invoiceClientAddress", data.clientAddress }, { "gstNo", data.gstNo } });
                // LibreOffice writes the PDF beside the .docx under the same base name, and the
                // .docx stays on disk.
                convertToPDF(actualFile);
                // Safe as a plain Replace only because "docx" appears in this path solely as the
                // extension.
                saveFileName = saveFileName.Replace("docx", "pdf");
                response.responseContent = JsonConvert.SerializeObject(new { fileName = saveFileName });
                response.statusCode = 200;
            }
            catch (Exception e)
            {
                // The message and stack trace go back in the body, still with HTTP 200.
                response = response.ReturnResponse(e.Message + e.StackTrace);
            }
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, response);
        }
        [NonAction]
        protected void saveWord(string targetFile, string saveFileName, List<TranInvoiceInstallments> installmentList, IDictionary<string, string> dict, IDictionary<string, string> otherDict)
        {
            // The template file is only read; all edits happen on an in-memory copy.
            byte[] file = File.ReadAllBytes(targetFile);

            System.Globalization.CultureInfo indianCurrency = new System.Globalization.CultureInfo("hi-IN");
            indianCurrency.NumberFormat.CurrencySymbol = "";
            // A growable MemoryStream is needed because the package is opened for editing and may
            // grow when saved.
            using (MemoryStream mem = new MemoryStream())
            {
                mem.Write(file, 0, file.Length);
                using (WordprocessingDocument doc = WordprocessingDocument.Open(mem, true))
                {
                    // Matching works per Text element, so a placeholder that Word split across
                    // several runs is not found. A replacement value that contains another key can
                    // itself be replaced later in this loop.
                    foreach (var txt in doc.MainDocumentPart.Document.Body.Descendants<Text>())
                    {
                        foreach (var param in dict)
                        {
                            if (txt.Text.Contains(param.Key))
                            {
                                txt.Text = txt.Text.Replace(param.Key, param.Value);
                            }
                        }
                    }
                    if (otherDict.Count > 0)
                    {
                        foreach (var templ in doc.MainDocumentPart.Document.Body.Descendants<Paragraph>())
                        {
                            // Only a paragraph whose entire text is exactly "invoiceClientAddress"
                            // is rebuilt.
                            if (templ.InnerText == "invoiceClientAddress")
                            {

                                foreach (var amp in otherDict.Where(x => x.Key == "invoiceClientAddress"))
                                {
                                    Run run = new Run();
                                    if (!string.IsNullOrEmpty(amp.Value))
                                    {
                                        // CRLF, CR and LF are all turned into '?' before
                                        // splitting, so a '?' inside the address also starts a new
                                        // line.
                                        var lines = Regex.Replace(amp.Value, @"\r\n?|\n", "?").Split('?');
                                        foreach (string line in lines)
                                        {
                                            // Blank lines are dropped.
                                            if (!string.IsNullOrEmpty(line))
                                            {
                                                run.AppendChild(new Text(line));
                                                // The break check compares text, not position. For
                                                // "A\nB\n" the split is ["A","B",""], and because
                                                // the last element is empty, both A and B get a
                                                // trailing break.
                                                if (lines.LastOrDefault() != line)
                                                {
                                                    run.AppendChild(new Break());
                                                }
                                            }

                                        }
                                    }
                                    // Clearing the paragraph also removes its paragraph
                                    // properties, so the new run sits in an otherwise bare
                                    // paragraph.
                                    templ.RemoveAllChildren();
                                    templ.Append(run);
                                }
                            }
                        }
                    }
                    // Footnotes receive only the partner-with-designation value; the main
                    // dictionary is not applied there.
                    var footnotesPart = doc.MainDocumentPart.FootnotesPart;
                    if (footnotesPart != null)
                        foreach (Footnote footnote in footnotesPart.Footnotes.Elements<Footnote>())
                        {
                            foreach (var txt in footnote.Descendants<Text>())
                            {
                                foreach (var param in otherDict.Where(x => x.Key == "parnerWithDes"))
                                {
                                    if (txt.Text.Contains(param.Key))
                                    {
                                        txt.Text = txt.Text.Replace(param.Key, param.Value);
                                    }
                                }
                            }
                        }
                    // First() throws if the body has no top-level table. Row index 1 is the item
                    // row that gets filled and later cloned.
                    Table table = doc.MainDocumentPart.Document.Body.Elements<Table>().First();
                    // Take the second row of the table.
                    var row = table.Elements<TableRow>().ElementAtOrDefault(1);
                    if (row != null)
                    {
                        List<TableCell> cells = row.Elements<TableCell>().ToList();
                        if (cells.Count > 0)
                        {
                            // The first item row is always numbered "1".
                            cells[0].RemoveAllChildren<Paragraph>();
                            Paragraph paragraph = new Paragraph(new Run(new Text("1")));
                            cells[0].Append(paragraph);
                        }
                        // Falls back to the installment text only when the description is empty
                        // and there is exactly one installment.
                        var installMentText = dict.Where(x => x.Key == "invoiceDescription").FirstOrDefault().Value;
                        if (string.IsNullOrEmpty(installMentText) && installmentList.Count() == 1)
                        {
                            installMentText = installmentList.FirstOrDefault().installmentText;
                        }
                        if (cells.Count > 1)
                        {
                            // The text is appended to the cell's last paragraph with a leading
                            // space, so the template's text in that cell is kept.
                            var level2Text = cells[1].Elements<Paragraph>().LastOrDefault();
                            if (level2Text == null)
                            {
                                level2Text = new Paragraph();
                                cells[1].Append(level2Text);
                            }
                            var sVal = new Run(new Text(" " + installMentText));
                            level2Text.Append(sVal);
                        }
                        var val2 = "";
                        // An amount appears only for zero or one installment, for example
                        // "12,34,567 /-". With more installments the cell is cleared, and each
                        // installment row carries its own amount instead.
                        if (installmentList.Count <= 1)
                        {
                            val2 = dict.Where(x => x.Key == "invoiceAmount").FirstOrDefault().Value + " /-";
                        }
                        if (cells.Count > 2)
                        {
                            cells[2].RemoveAllChildren<Paragraph>();
                            Paragraph paragraph3 = new Paragraph(new Run(new Text(val2)));
                            cells[2].Append(paragraph3);
                        }
                    }

                    // Each installment with text gets a clone of the already-filled item row,
                    // numbered by list position plus 2. Skipped empty entries therefore leave
                    // gaps: for [a, "", c] the numbers are 2 and 4. The clone needs the item row
                    // to exist.
                    if (installmentList.Count() > 1)
                    {
                        for (int i = 0; i < installmentList.Count; i++)
                        {
                            TranInvoiceInstallments installment = installmentList[i];
                            if (!string.IsNullOrEmpty(installment.installmentText))
                            {
                                var row2 = (TableRow)row.CloneNode(true);
                                List<TableCell> cells = row2.Elements<TableCell>().ToList();
                                if (cells.Count > 0)
                                {
                                    cells[0].RemoveAllChildren<Paragraph>();
                                    cells[0].Append(new Paragraph(new Run(new Text((i + 2).ToString()))));
                                }
                                if (cells.Count > 1)
                                {
                                    cells[1].RemoveAllChildren<Paragraph>();
                                    cells[1].Append(new Paragraph(new Run(new Text(installment.installmentText))));
                                }
                                if (cells.Count > 2)
                                {
                                    cells[2].RemoveAllChildren<Paragraph>();
                                    // Installment amounts use the same Indian grouping but without
                                    // the "/-" suffix.
                                    cells[2].Append(new Paragraph(new Run(new Text(string.Format(indianCurrency, "{0:#,#}", installment.installMentAmt)))));
                                }
                                // Each clone goes before the row that is second from the end at
                                // that moment. The table grows by one row per insert, so with an
                                // unchanged tail the clones stay in list order.
                                var rows = table.Elements<TableRow>().ToList();
                                if (rows.Count > 1)
                                {
                                    table.InsertBefore(row2, rows[rows.Count - 2]);
                                }
                                else
                                {
                                    table.InsertBefore(row2, rows.First());
                                }
                            }
                        }

                    }
                    // For interim invoices the first VML rectangle is repositioned; a template
                    // without one would make FirstOrDefault return null here.
                    if (dict.Where(x => x.Key == "DOCTYPE").FirstOrDefault().Value == "INTERIM INVOICE")
                    {
                        doc.MainDocumentPart.Document.Body.Descendants<Vml.Rectangle>().FirstOrDefault().Style = "position:absolute;left:0;text-align:left;margin-left:161.75pt;margin-top:-2.9pt;width:112pt;height:44.45pt;z-index:1";
                    }


                }


                // Runs after the WordprocessingDocument is disposed, which is when the edits are
                // saved into mem.
                File.WriteAllBytes(saveFileName, mem.ToArray());
            }
        }
        [NonAction]
        protected void saveGiftCityInvoice(string targetFile, string saveFileName, List<TranInvoiceInstallments> installmentList, IDictionary<string, string> dict, IDictionary<string, string> otherDict)
        {
            using XLWorkbook workbook = new XLWorkbook(targetFile);
            IXLWorksheet worksheet = workbook.Worksheet(1);
            // Formulas in the template are recalculated when the workbook is saved, so totals
            // follow the amounts written below.
            workbook.CalculationOnSave = true;
            // These cells are cleared first, so a missing key leaves them blank rather than
            // showing template text.
            worksheet.Cell("G6").SetValue("");
            worksheet.Cell("A7").SetValue("");
            worksheet.Cell("A8").SetValue("");
            worksheet.Cell("G8").SetValue("");
            // Dictionary keys are unique, so each of these loops runs at most once.
            foreach (var param in dict.Where(x => x.Key == "invNo"))
            {
                worksheet.Cell("G6").SetValue(param.Value);
            }
            foreach (var param in dict.Where(x => x.Key == "invoiceCLientName"))
            {
                worksheet.Cell("A7").SetValue(param.Value);
            }
            foreach (var param in otherDict.Where(x => x.Key == "invoiceClientAddress"))
            {
                worksheet.Cell("A8").SetValue(param.Value);
            }
            foreach (var param in dict.Where(x => x.Key == "invDate"))
            {
                worksheet.Cell("G8").SetValue(param.Value);
            }
            int rowIndex = 0;
            foreach (TranInvoiceInstallments installment in installmentList)
            {
                if (!string.IsNullOrEmpty(installment.installmentText))
                {
                    // Items start at row 17 and are numbered 1, 2, 3 and so on, counting only
                    // installments with text; this differs from the Word numbering. The amount is
                    // written as a value, not as formatted text.
                    worksheet.Cell("A" + (17 + rowIndex).ToString()).SetValue(rowIndex + 1);
                    worksheet.Cell("B" + (17 + rowIndex).ToString()).SetValue(installment.installmentText);
                    worksheet.Cell("G" + (17 + rowIndex).ToString()).SetValue(installment.installMentAmt);
                    rowIndex++;
                }
            }
            foreach (var param in dict.Where(x => x.Key == "GSTNO"))
            {
                if (!string.IsNullOrEmpty(param.Value))
                {
                    // GSTNO already carries its "GST NO :- " prefix from GetInvoiceWord. A13 and
                    // B13 are merged only when that value is non-empty.
                    worksheet.Range(worksheet.Cell("A13"), worksheet.Cell("B13")).Merge();
                    worksheet.Cell("A13").SetValue(param.Value);
                }
            }
            var description = dict.Where(x => x.Key == "invoiceDescription").FirstOrDefault().Value;
            if (!string.IsNullOrEmpty(description))
            {
                // Runs after the installments are written. The new row 17 pushes them down one
                // row, and the former row 17, now row 18, is copied up so the description row
                // keeps the item formatting before its cells are reset.
                worksheet.Row(17).InsertRowsAbove(1);
                worksheet.Row(18).CopyTo(worksheet.Row(17));
                worksheet.Cell("A17").SetValue("");
                worksheet.Cell("B17").SetValue(description);
                worksheet.Cell("G17").SetValue("");
            }
            // Writes to the output path; the template opened above is not modified.
            workbook.SaveAs(saveFileName);
        }

        /// <summary>
        /// Builds a two-cell row with the top and bottom borders turned off. Each text sits between
        /// two line breaks, and the second cell's paragraph is centred. When secondCell is empty,
        /// that cell gets no paragraph at all.
        /// </summary>
        [NonAction]
        public TableRow createRow(string firstCellValue, string secondCell)
        {
            TableCellProperties firstCellProperties = new TableCellProperties(new TableCellBorders(new TopBorder() { Val = BorderValues.Nil }, new BottomBorder() { Val = BorderValues.Nil }));
            TableRow tableRow = new TableRow();
            TableCell firstCell = new TableCell();
            Run run = firstCell.AppendChild(new Paragraph()).AppendChild(new Run());
            run.AppendChild(new Break());
            run.AppendChild(new Text(firstCellValue));
            run.AppendChild(new Break());
            firstCell.PrependChild(firstCellProperties);
            tableRow.Append(firstCell);
            TableCell secondTableCell = new TableCell();
            if (!string.IsNullOrEmpty(secondCell))
            {
                Paragraph paragraph = secondTableCell.AppendChild(new Paragraph());
                run = paragraph.AppendChild(new Run());
                ParagraphProperties paragraphProperties = new ParagraphProperties();
                paragraphProperties.AppendChild(new Justification() { Val = JustificationValues.Center });
                paragraph.ParagraphProperties = paragraphProperties;
                run.AppendChild(new Break());
                run.AppendChild(new Text(secondCell));
                run.AppendChild(new Break());
            }
            TableCellProperties secondCellProperties = new TableCellProperties(new TableCellBorders(new TopBorder() { Val = BorderValues.Nil }, new BottomBorder() { Val = BorderValues.Nil }));
            secondTableCell.PrependChild(secondCellProperties);
            tableRow.Append(secondTableCell);
            return tableRow;
        }

        [NonAction]
        public void convertToPDF(string sourcePath)
        {
            // Starts soffice directly without the shell, so it must be on the process PATH. A
            // fixed profile folder under the temp directory is used instead of the default user
            // profile, and the output goes to the source file's own folder.
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("soffice", "-env:UserInstallation=file://" + System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DorneDexSoffice") + " --headless --convert-to pdf --outdir \"" + System.IO.Path.GetDirectoryName(sourcePath) + "\" \"" + sourcePath + "\"") { UseShellExecute = false }))
            {
                // 120000 ms is the two-minute limit; on timeout the process is killed and the
                // caller's catch reports the exception.
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("The PDF conversion did not end within two minutes");
                }
            }
        }

        #region Already Used code
        [NonAction]
        protected byte[] SearchAndReplace(byte[] file, IDictionary<string, string> translations)
        {
            // The WmlDocument is named after the byte length. Each SearchAndReplace returns a new
            // document, so the replacements apply one after another, with matching that is
            // case-sensitive.
            var doc = new WmlDocument(file.Length.ToString(), file);
            foreach (var translation in translations)
            {
                doc = doc.SearchAndReplace(translation.Key, translation.Value, true);
            }
            return doc.DocumentByteArray;
        }


        #endregion
        #region EL edit
        [HttpGet]
        [Route("el/getEdit")]
        public HttpResponseMessage GetELEdit(string trackingId)
        {
            // Edit data comes entirely from the DAL, and the controller adds nothing.
            ResponseErrorDetails res = new DALTransactions(_actualToke).getELEdit(trackingId);
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, res);
        }
        #endregion

        #region Invoice edit
        [HttpGet]
        [Route("invoice/getEdit")]
        public HttpResponseMessage GetInvoiceEdit(string trackingId)
        {
            ResponseErrorDetails res = new DALTransactions(_actualToke).getInvoiceEdit(trackingId);
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, res);
        }
        #endregion

        #region Method For Invoice EL
        [HttpGet]
        [Route("invoice/generateInvFromEL")]
        public HttpResponseMessage GenerateInvoiceFromEl(string trackingId)
        {
            // Invoice generation from an engagement letter happens entirely in the DAL; only the
            // tracking id is passed.
            ResponseErrorDetails res = new DALTransactions(_actualToke).generateInvoiceFromEl(trackingId);
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, res);
        }
        #endregion

        #region Method to save data to local disk 
        [HttpGet]
        [Route("invoice/saveDataToDisk")]
        public HttpResponseMessage GetInvoiceDetails()
        {
            DateTime dt = DateTime.Now;
            // Runs with a null token, unlike every other action. The elapsed wall-clock time
            // around the call is measured.
            new DALTransactions(null).saveDataToDisk();
            var timeTaken = DateTime.Now - dt;

            // The same message fills both displayMsg and responseContent, and statusCode is left
            // unset.
            var response = new ResponseErrorDetails() { displayMsg = string.Format("Data Saved Successfully. Time taken: {0} ms", timeTaken.TotalMilliseconds), responseContent = string.Format("Data Saved Successfully. Time taken: {0} ms", timeTaken.TotalMilliseconds) };
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, response);
        }
        #endregion
    }
}
