/*
 * Data access for engagement letters and invoices. Each method builds a SqlParameter array, runs a
 * stored procedure through SqlHelper and maps the reader rows into model lists with
 * DataReaderMapToList. Most calls then close the reader and copy the statusCode, errorMsg and
 * displayMsg output parameters into a shared ResponseErrorDetails. Ids arrive through
 * ToBase64ToString, and list filters arrive as JSON holding orderBy and whereClause. Engagement
 * letters are also rendered as Word files by merging an HTML template into a header .docx. A
 * letter input report is built as an HTML table and converted into a styled Excel sheet with
 * ClosedXML, and generated files go under /DownloadFiles with their relative URLs returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Hosting;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlAgilityPack;
using LiteDB;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using OpenXmlPowerTools;
using Project.Models.Functions;
using Project.Models.Model;
using SkiaSharp;

namespace Project.Data.DAL
{
    /// <summary>
    /// Relies on GetConectionString, DataReaderMapToList, SafeClause and _saveSuccess from
    /// DALCommon, which the queries below use without qualification.
    /// </summary>
    public class DALTransactions : DALCommon
    {
        tokenDetails _tokenData;
        /// <summary>
        /// One response object per instance, shared by all methods. Each call seeds its output
        /// parameters from it, then stores back whatever SetOutPutVariables or ReturnResponse
        /// return, so reusing an instance carries this object from one call into the next.
        /// </summary>
        ResponseErrorDetails responseErrorDetails;
        /// <summary>
        /// Keeps the current user's token and starts with a fresh ResponseErrorDetails, whose
        /// statusCode, _errorMsg and displayMsg seed the output parameters of the first call.
        /// </summary>
        public DALTransactions(tokenDetails token)
        {
            _tokenData = token;
            responseErrorDetails = new ResponseErrorDetails();
        }
        /// <summary>
        /// Inserts or updates an invoice through usp_saveInvoiceNew. The procedure returns a row
        /// whose id signals success, and the three output parameters carry its status and messages.
        /// </summary>
        public ResponseErrorDetails SaveInvoice(TranInvoice invoice)
        {
            try
            {
                // One parameter per TranInvoice property plus @createdBy from the token. A
                // property left null gives a parameter whose Value is null, which ADO.NET does not
                // send as SQL NULL, so the procedure's default applies. The message outputs are
                // sized int.MaxValue so long texts are not cut.
                SqlParameter[] param = {
                    new SqlParameter("@invoiceID", invoice.invoiceID),
                    new SqlParameter("@elID", invoice.elID),
                    new SqlParameter("@elInstallMentID", invoice.elInstallMentID),
                    new SqlParameter("@invoicePatternID", invoice.invoicePatternID),
                    new SqlParameter("@invoiceDate", invoice.invoiceDate),
                    new SqlParameter("@invoiceAmt", invoice.invoiceAmt),
                    new SqlParameter("@partnerID", invoice.partnerID),
                    new SqlParameter("@clientID", invoice.clientID),
                    new SqlParameter("@currencyID", invoice.currencyID),
                    new SqlParameter("@gstNo", invoice.gstNo),
                    new SqlParameter("@taxNo", invoice.taxNo),
                    new SqlParameter("@narration", invoice.narration),
                    new SqlParameter("@tdsAmt", invoice.tdsAmt),
                    new SqlParameter("@invoiceFinalAmt", invoice.invoiceFinalAmt),
                    new SqlParameter("@invoiceOutStandingAmt", invoice.invoiceOutStandingAmt),
                    new SqlParameter("@teamIds", invoice.teamIds),
                    new SqlParameter("@isTdsApplicable", invoice.isTdsApplicable),
                    new SqlParameter("@clientName", invoice.clientName),
                    new SqlParameter("@clientEmail", invoice.clientEmail),
                    new SqlParameter("@clientAddress", invoice.clientAddress),
                    new SqlParameter("@invoiceCreatedFrom", invoice.invoiceCreatedFrom),
                    new SqlParameter("@recieptList", invoice.recieptList),
                    new SqlParameter("@opeAmount", invoice.opeAmount),
                    new SqlParameter("@installMentDetailsList", invoice.installMentDetailsList),
                    new SqlParameter("@kindAttnName", invoice.kindAttnName),
                    new SqlParameter("@documentType", invoice.documentType),
                    new SqlParameter("@isInvoiceCanceled", invoice.isInvoiceCanceled),
                    new SqlParameter("@remarks", invoice.remarks),
                    new SqlParameter("@createdBy", _tokenData.userId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                };

                var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveInvoiceNew", param);

                List<MSTInvoiceType> dtResult = DataReaderMapToList<MSTInvoiceType>(reader);
                // The reader must be closed before SetOutPutVariables runs, because SqlClient
                // fills output parameters only after the result set is consumed and the reader
                // closed. Reading them earlier yields the values they were created with.
                reader.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);

                // The shown message is decided here, not by the procedure. A first row with id
                // above zero gives _saveSuccess, while no row or an id of zero or less gives the
                // generic failure text; either way it overwrites the displayMsg just copied from
                // the output parameter.
                responseErrorDetails.displayMsg = dtResult.Count > 0 && dtResult.FirstOrDefault().id > 0 ? _saveSuccess : "Something Went Wrong";

                responseErrorDetails.responseContent = JsonConvert.SerializeObject(new
                {
                    isSuccess = false
                });
            }
            catch (Exception ex)
            {
                // A failure whose message names the uc_MSTInvoiceTypes_InvoiceTypes unique
                // constraint is reported with status 200 and a duplicate message. Any other
                // exception becomes the ReturnResponse result built from the exception text.
                if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTInvoiceTypes_InvoiceTypes'"))
                {
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                    responseErrorDetails.displayMsg = "Invoice Type already exists, please try with other Invoice Type";
                }
                else
                {
                    responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
                }
            }
            return responseErrorDetails;
        }
        /// <summary>
        /// Loads one invoice's data for Word output through usp_getInvoiceWordDetails and turns the
        /// JSON in invoiceInstallmentsString into invoiceInstallmentsList. The procedure must
        /// return a row: with none, FirstOrDefault gives null and the next member access throws
        /// NullReferenceException, which is not caught here.
        /// </summary>
        public WordInvoiceData getInvoiceWordData(string trackingId)
        {
            // The trackingId is converted with ToBase64ToString before it is sent as @id. Every
            // method here that takes a trackingId applies this conversion, either directly or in
            // the method it delegates to.
            trackingId = trackingId.ToBase64ToString();
            SqlParameter[] param = {
                new SqlParameter("@id", trackingId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue}
                };

            var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getInvoiceWordDetails", param);

            List<WordInvoiceData> finalResult = DataReaderMapToList<WordInvoiceData>(reader);
            reader.Close();
            responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);

            // A null or empty installments string yields an empty list rather than null, so code
            // that builds the document can iterate it without a check.
            if (!string.IsNullOrEmpty(finalResult.FirstOrDefault().invoiceInstallmentsString))
            {
                finalResult.FirstOrDefault().invoiceInstallmentsList = JsonConvert.DeserializeObject<List<TranInvoiceInstallments>>(finalResult.FirstOrDefault().invoiceInstallmentsString);
            }
            else
            {
                finalResult.FirstOrDefault().invoiceInstallmentsList = new List<TranInvoiceInstallments>();
            }

            return finalResult.FirstOrDefault();
        }
        /// <summary>
        /// Saves an engagement letter through usp_saveEL. When the caller marks its files as
        /// changed, the Word and PDF documents are also stored, both in the database and on disk,
        /// under the id the procedure returned.
        /// </summary>
        public ResponseErrorDetails SaveEL(TranEngagementLetter el)
        {
            try
            {
                SqlParameter[] param = {
                    new SqlParameter("@elID", el.elID),
                    new SqlParameter("@elDate", el.elDate),
                    new SqlParameter("@clientID", el.clientID),
                    new SqlParameter("@elPatternID", el.elPatternID),
                    new SqlParameter("@elInvoicePatternID", el.elInvoicePatternID),
                    new SqlParameter("@emailMasterID", el.emailMasterID),
                    new SqlParameter("@partnerID", el.partnerID),
                    new SqlParameter("@totalFees", el.totalFees),
                    new SqlParameter("@noOfInstallments", el.noOfInstallments),
                    new SqlParameter("@ccMembers", el.ccMembers),
                    new SqlParameter("@wordInputSection", el.wordInputSection),
                    new SqlParameter("@currencyId", el.currencyId),
                    new SqlParameter("@expiryDate", el.expiryDate),
                    new SqlParameter("@teamIds", el.teamIds),
                    new SqlParameter("@installMentJson", el.installMentJson),
                    new SqlParameter("@remarksAny", el.remarksAny),
                    new SqlParameter("@clientName", el.clientName),
                    new SqlParameter("@clientEmail", el.clientEmail),
                    new SqlParameter("@clientAddress", el.clientAddress),
                    new SqlParameter("@createdBy", _tokenData.userId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                };

                var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveEL", param);

                List<TranEngagementLetter> dtResult = DataReaderMapToList<TranEngagementLetter>(reader);
                reader.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);

                // Documents are written only when the save produced an id above zero and
                // el.isFileModified is true; otherwise the letter keeps the files it already had.
                if (dtResult.Count > 0 && dtResult.FirstOrDefault().elID > 0 && el.isFileModified)
                {
                    // The returned id is copied into el before the document saves, so for a newly
                    // created letter the files are keyed to the id the procedure assigned rather
                    // than to the incoming value.
                    el.elID = dtResult.FirstOrDefault().elID;
                    // saveELDocuments rethrows any failure, so a database document error lands in
                    // this method's catch and the two disk writes below are skipped.
                    saveELDocuments(el);

                    DALSaveFilesToDisk saveFilesToDisk = new DALSaveFilesToDisk();

                    saveFilesToDisk.saveWordFile(el.elID, el.elWordFileName, el.elWordFile);

                    saveFilesToDisk.savePdfFile(el.elID, el.elPDFFileName, el.elPDFFile);
                }

                // As in SaveInvoice, the success text depends only on the returned elID being
                // above zero, not on whether files were written.
                responseErrorDetails.displayMsg = dtResult.Count > 0 && dtResult.FirstOrDefault().elID > 0 ? _saveSuccess : "Something Went Wrong";

                responseErrorDetails.responseContent = JsonConvert.SerializeObject(new
                {
                    isSuccess = false
                });
            }
            catch (Exception ex)
            {
                // The same unique-constraint message check as SaveInvoice; other exceptions go
                // through ReturnResponse.
                if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTInvoiceTypes_InvoiceTypes'"))
                {
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                    responseErrorDetails.displayMsg = "Invoice Type already exists, please try with other Invoice Type";
                }
                else
                {
                    responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
                }
            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Stores the letter's Word and PDF contents and file names through usp_saveELDocuments. No
        /// result rows or output values are read back, and the catch only rethrows, leaving
        /// reporting to the caller.
        /// </summary>
        private void saveELDocuments(TranEngagementLetter el)
        {
            try
            {
                SqlParameter[] param = {
                    new SqlParameter("@elID", el.elID),
                    new SqlParameter("@elWordFile", el.elWordFile),
                    new SqlParameter("@elPDFFile", el.elPDFFile),
                    new SqlParameter("@elWordFileName", el.elWordFileName),
                    new SqlParameter("@elPDFFileName", el.elPDFFileName),
                    new SqlParameter("@createdBy", _tokenData.userId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                };
                SqlHelper.ExecuteNonQuery(GetConectionString(), CommandType.StoredProcedure, "usp_saveELDocuments", param);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Wraps ELList for the API: the list is serialized into responseContent. Any exception,
        /// including unparsable filter JSON, becomes a ReturnResponse result instead of escaping.
        /// </summary>
        public ResponseErrorDetails getListOfEL(string trackingId)
        {
            try
            {
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(ELList(trackingId));
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Returns engagement letters filtered and sorted by a JSON object with orderBy and
        /// whereClause, read after ToBase64ToString. Both clauses pass through SafeClause typed to
        /// TranEngagementLetter before reaching usp_getELListnew; loadAllData is forwarded
        /// unchanged.
        /// </summary>
        public List<TranEngagementLetter> ELList(string trackingId = "", bool loadAllData = false)
        {
            trackingId = trackingId.ToBase64ToString();

            // The JSON is parsed into a dynamic object, so a key missing from it reads as null
            // instead of failing and the filter may omit either clause. geInvoiceWord relies on
            // this by sending an empty object.
            dynamic obj = JsonConvert.DeserializeObject(trackingId);

            SqlParameter[] param = {
                new SqlParameter("@orderBy", SafeClause<TranEngagementLetter>(Convert.ToString(obj.orderBy))),
                new SqlParameter("@whereClause", SafeClause<TranEngagementLetter>(Convert.ToString(obj.whereClause))),
                new SqlParameter("@loadAllData", loadAllData),
                new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
            };
            var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getELListnew", param);
            List<TranEngagementLetter> list = DataReaderMapToList<TranEngagementLetter>(reader);
            reader.Close();
            // Output values are copied only after the reader above is closed, for the reason given
            // in SaveInvoice.
            responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
            return list;
        }

        /// <summary>
        /// Same wrapper shape as getListOfEL, built over invList.
        /// </summary>
        public ResponseErrorDetails getListOfInvoice(string trackingId)
        {
            try
            {
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(invList(trackingId));
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Invoice counterpart of ELList, with the same JSON filter handling; SafeClause is typed
        /// to TranInvoice and rows come from usp_getInvoiceListnew.
        /// </summary>
        public List<TranInvoice> invList(string trackingId = "", bool loadAllData = false)
        {
            trackingId = trackingId.ToBase64ToString();

            dynamic obj = JsonConvert.DeserializeObject(trackingId);

            SqlParameter[] param = {
                new SqlParameter("@orderBy", SafeClause<TranInvoice>(Convert.ToString(obj.orderBy))),
                new SqlParameter("@whereClause", SafeClause<TranInvoice>(Convert.ToString(obj.whereClause))),
                new SqlParameter("@loadAllData", loadAllData),
                new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
            };
            var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getInvoiceListnew", param);
            List<TranInvoice> list = DataReaderMapToList<TranInvoice>(reader);
            reader.Close();
            responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
            return list;
        }

        /// <summary>
        /// Finds one invoice by loading the whole invoice list with an empty filter and searching
        /// it in memory. Convert.ToInt64 runs once per list item and throws FormatException for a
        /// non-numeric id unless the list is empty. Null is returned when no invoice matches.
        /// </summary>
        public TranInvoice geInvoiceWord(string trackingId)
        {
            trackingId = trackingId.ToBase64ToString();
            return invList("{}".ToBase64()).FirstOrDefault(x => x.invoiceID == Convert.ToInt64(trackingId));
        }

        /// <summary>
        /// Returns the relative URL of a file for an engagement letter. If the converted id
        /// contains the marker elWord or elPDF, the stored document of that kind is written out as
        /// it is. Otherwise a new .docx is composed from the HTML template and the letter's data.
        /// </summary>
        public ResponseErrorDetails getELWord(string trackingId)
        {
            string trackId = trackingId.ToBase64ToString();

            if (trackId.Contains("elWord") || trackId.Contains("elPDF"))
            {
                // elWord takes precedence when both markers appear; otherwise elPDF must be the
                // one found.
                bool isWord = trackId.Contains("elWord");

                // The marker is removed and the rest converted back with ToBase64, because
                // elEditObj applies ToBase64ToString itself. For example, 42elWord leads to
                // elEditObj being asked for 42. A missing letter gives null, and the file-name
                // read below then throws.
                TranEngagementLetter val = elEditObj(trackId.Replace(isWord ? "elWord" : "elPDF", "").ToBase64()).FirstOrDefault();

                // Path.GetFileName keeps only the last segment of the stored name, so the file is
                // written directly inside /DownloadFiles.
                string relativeURL = "/DownloadFiles/" + Path.GetFileName(isWord ? val.elWordFileName : val.elPDFFileName);

                string filePath = HostingEnvironment.MapPath("~" + relativeURL);

                // The stored content is expected as text with a comma before the Base64 payload,
                // as in a data URL. Only the segment after the first comma is decoded, and content
                // without a comma makes [1] throw IndexOutOfRangeException.
                byte[] fileBytes = Convert.FromBase64String(isWord ? val.elWordFile.Split(',')[1] : val.elPDFFile.Split(',')[1]);

                // A file of the same name already in the folder is overwritten.
                File.WriteAllBytes(filePath, fileBytes);

                responseErrorDetails.responseContent = JsonConvert.SerializeObject(new
                {
                    fileName = relativeURL
                });
                responseErrorDetails.statusCode = 200;
            }
            else
            {
                // hi-IN supplies the Indian digit grouping used for the fee figure below.
                CultureInfo indianCulture = new CultureInfo("hi-IN");
                NumberFormatInfo indianNumFormat = (NumberFormatInfo)indianCulture.NumberFormat.Clone();
                // The original trackingId, still unconverted, is passed here because
                // getELWordDetails applies ToBase64ToString itself; passing trackId would convert
                // it twice.
                WordELData finalResult = getELWordDetails(trackingId);

                string clientName = finalResult.clientName.RemoveSpecialCharacters();
                // loeDate is the month name in the current culture, the day without padding, a
                // comma and the year. It serves both as a template value and, with the comma
                // removed, as part of the file name.
                string loeDate = finalResult.elDate.ToString("MMMM") + " " + finalResult.elDate.Day + ", " + (finalResult.elDate.Year);

                // The name joins a fixed prefix, elTextNo without its last seven characters, the
                // cleaned client name with underscores turned to spaces, and loeDate without its
                // comma. Slashes are removed from elTextNo, since MapPath would otherwise read
                // them as folders. elTextNo must have at least seven characters or Substring
                // throws ArgumentOutOfRangeException.
                string relativeUrl = "/DownloadFiles/IC_RegFin LOE_" + finalResult.elTextNo.Substring(0, finalResult.elTextNo.Length - 7).Replace("/", "") + "_" + clientName.Replace("_", " ") + "_" + loeDate.Replace(",", "") + ".docx";

                string targetFile = HostingEnvironment.MapPath("~" + relativeUrl);
                string sourceFile = HostingEnvironment.MapPath("~/ActulFiles/loeHtml.html");

                if (File.Exists(targetFile))
                {
                    new FileInfo(targetFile).Delete();
                }

                // Convert.ToInt32 rounds the fee to a whole number before NumberToWords, so no
                // fractional part is spelled out. The words are lower-cased and then title-cased
                // in the current culture.
                string agreedFeeWord = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Convert.ToInt32(finalResult.totalFees).NumberToWords().ToLower());
                StringBuilder elInstallMents = new StringBuilder();
                // Each installment becomes one list item with its installmentText inserted into
                // the HTML unescaped; the items fill the installMentLi placeholder.
                foreach (TranEngagementLetterInstallments item in finalResult.elInstallmentsList)
                {
                    elInstallMents.Append("<li class='ListParagraph' style = \"margin-left:13.25pt; margin-bottom:0pt; text-align:justify; line-height:150%; padding-left:8.05pt; font-family:'Times New Roman'\"> <span>" + item.installmentText + "</span></li>");
                }
                StringBuilder clientAddress = new StringBuilder();
                // The address is split at every comma and each part becomes its own paragraph.
                // Every part except one equal to the last part gets a trailing comma and space. A
                // null or empty address leaves clientAddress empty.
                if (!string.IsNullOrEmpty(finalResult.clientAddress))
                {
                    string[] breakAddress = finalResult.clientAddress.Split(',');
                    string lastAddress = breakAddress.LastOrDefault();
                    foreach (string item in breakAddress)
                    {
                        clientAddress.Append("<p class=\"NormalWeb\" style=\"margin-bottom:0pt;font-size:11pt\"><span>" + item + (item.Equals(lastAddress) ? "" : ", ") + "</span></p>");
                    }
                }
                // Keys are placeholders in loeHtml.html. loeAggredFeesWords is added before its
                // prefix loeAggredFees, because saveELWord replaces keys in enumeration order;
                // handling the shorter key first would turn the longer placeholder into the amount
                // followed by Words. With #,# and hi-IN grouping, 150000 becomes 1,50,000 and a
                // zero fee becomes an empty string.
                Dictionary<string, string> replaceKeyValue = new Dictionary<string, string>
            {
                { "loeDate", loeDate},
                { "clientName",finalResult.clientName },
                { "clientAddress",clientAddress.ToString() },
                { "loeAggredFeesWords", agreedFeeWord },
                { "loeAggredFees",string.Format(indianCulture, "{0:#,#}", finalResult.totalFees) },
                { "installMentLi", elInstallMents.ToString() },
                { "installMentCount", finalResult.elInstallmentsList.Count +" ("+finalResult.elInstallmentsList.Count.ConvertSingleNumberToWords()+")"}
            };

                // Builds the document at targetFile from the header file plus the filled template.
                // installMentCount arrives as, for three installments, 3 followed by the
                // ConvertSingleNumberToWords text in brackets.
                saveELWord(targetFile, sourceFile, replaceKeyValue);

                responseErrorDetails.responseContent = JsonConvert.SerializeObject(new
                {
                    fileName = relativeUrl
                });
                // Only the success paths set status 200. Exceptions from either branch are not
                // caught in this method and reach the caller.
                responseErrorDetails.statusCode = 200;
            }
            return responseErrorDetails;

        }

        /// <summary>
        /// Builds a .docx at targetFile. The loeHeader.docx bytes are copied there, the HTML at
        /// sourceFile is filled by plain text replacement of each key, and the result is embedded
        /// as an altChunk at the end of the body, which Word renders as HTML when the document
        /// opens. Replacement matches substrings, so a key also matches inside longer keys; see the
        /// key order in getELWord.
        /// </summary>
        public void saveELWord(string targetFile, string sourceFile, Dictionary<string, string> dict)
        {
            byte[] fileBytes = File.ReadAllBytes(HostingEnvironment.MapPath("~/ActulFiles/loeHeader.docx"));
            CultureInfo indianCulture = new CultureInfo("hi-IN");
            NumberFormatInfo indianNumFormat = (NumberFormatInfo)indianCulture.NumberFormat.Clone();
            indianNumFormat.CurrencySymbol = "";
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(fileBytes, 0, fileBytes.Length);
                // targetFile is rewritten from the header on every call, so the document starts
                // without the import part added below.
                File.WriteAllBytes(targetFile, ms.ToArray());

                StringBuilder text = new StringBuilder(File.ReadAllText(sourceFile));

                foreach (var item in dict)
                {
                    // StringBuilder.Replace changes every occurrence of the key, not just the
                    // first.
                    text.Replace(item.Key, item.Value);
                }
                string altChunkId = "chunkid";

                // Open Word doc and add AltChunk part
                using WordprocessingDocument doc = WordprocessingDocument.Open(targetFile, true);
                MainDocumentPart mainPart = doc.MainDocumentPart;
                Body body = mainPart.Document.Body;
                // The filled HTML is fed as UTF-8 bytes into an import part of type Html
                // registered under altChunkId.
                MemoryStream msChunk = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text.ToString()));
                mainPart.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.Html, altChunkId).FeedData(msChunk);

                // Add AltChunk element
                AltChunk altChunk = new AltChunk();
                // The AltChunk must carry the same id as the import part so Word can locate the
                // HTML to insert.
                altChunk.Id = altChunkId;
                // Appending places the HTML after whatever the header document's body already
                // holds.
                body.Append(altChunk);

                // Save and close Word doc
                mainPart.Document.Save();
                doc.Close();
            }
        }
        /// <summary>
        /// Applies each key/value pair to an in-memory Word document with OpenXmlPowerTools and
        /// returns the new bytes. Each replacement starts from the document produced by the
        /// previous one, so later pairs also see text inserted by earlier ones. The true argument
        /// makes matching case-sensitive, and the file length serves only as the document's name.
        /// </summary>
        public byte[] SearchAndReplace(byte[] file, IDictionary<string, string> translations)
        {
            WmlDocument doc = new WmlDocument(file.Length.ToString(), file);
            foreach (var translation in translations)
            {
                doc = doc.SearchAndReplace(translation.Key, translation.Value, true);
            }
            return doc.DocumentByteArray;
        }

        /// <summary>
        /// Serializes the first row from usp_getInvoiceEdit into responseContent. When no row comes
        /// back, the content is the JSON literal null rather than an error.
        /// </summary>
        public ResponseErrorDetails getInvoiceEdit(string trackingId)
        {
            try
            {
                trackingId = trackingId.ToBase64ToString();
                SqlParameter[] param = {
                    new SqlParameter("@id", trackingId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue}};

                var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getInvoiceEdit", param);

                List<TranInvoice> finalResult = DataReaderMapToList<TranInvoice>(reader);
                reader.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);

                responseErrorDetails.responseContent = JsonConvert.SerializeObject(finalResult.FirstOrDefault());

            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }
        /// <summary>
        /// Runs a report procedure chosen by name: spaces become underscores and usp_get is
        /// prepended, so Invoice Summary runs usp_getInvoice_Summary. Rows map to CommonReport, and
        /// the output parameters are not copied into responseErrorDetails.
        /// </summary>
        public List<CommonReport> GetReportsData(DateTime? fromDate, DateTime? toDate, string name, string ids = null)
        {
            SqlParameter[] param = {
                new SqlParameter("@id", ids),
                new SqlParameter("@fromDate", fromDate),
                new SqlParameter("@toDate", toDate),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                };

            var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_get" + name.Replace(" ", "_"), param);

            List<CommonReport> list = DataReaderMapToList<CommonReport>(reader);
            reader.Close();
            return list;
        }
        public List<InvoiceChartReport> getChartReport(ExportInput exportInput)
        {

            SqlParameter[] param = {
                new SqlParameter("@id", exportInput.partnerID),
                new SqlParameter("@fromDate", exportInput.fromDate),
                new SqlParameter("@toDate", exportInput.toDate),
                new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                };

            var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getInvoiceReportByPartner", param);

            List<InvoiceChartReport> list = DataReaderMapToList<InvoiceChartReport>(reader);
            reader.Close();
            return list;
        }

        /// <summary>
        /// Serializes the first letter from elEditObj into responseContent, with its file contents
        /// taken from disk where available.
        /// </summary>
        public ResponseErrorDetails getELEdit(string trackingId)
        {
            try
            {
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(elEditObj(trackingId).FirstOrDefault());


            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Loads one engagement letter through usp_getELEdit, then overlays its PDF and Word
        /// contents with the copies held by DALSaveFilesToDisk. An empty result is returned at
        /// once, before any disk access. A disk read that comes back null or empty leaves the
        /// database value in place.
        /// </summary>
        public List<TranEngagementLetter> elEditObj(string trackingId)
        {
            trackingId = trackingId.ToBase64ToString();

            SqlParameter[] param = {
                    new SqlParameter("@id", trackingId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue}};

            var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getELEdit", param);

            List<TranEngagementLetter> finalResult = DataReaderMapToList<TranEngagementLetter>(reader);
            reader.Close();
            responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
            if (finalResult.Count == 0) return finalResult;
            DALSaveFilesToDisk saveFilesToDisk = new DALSaveFilesToDisk();

            // Both disk reads use the first row's elID, and only that row's file fields are
            // replaced even if the procedure returns more rows.
            string getPdfFile = saveFilesToDisk.GetPdfFilesData(finalResult.FirstOrDefault().elID);
            string getWordFile = saveFilesToDisk.GetWordFilesData(finalResult.FirstOrDefault().elID);

            if (!string.IsNullOrEmpty(getPdfFile))
            {
                finalResult.FirstOrDefault().elPDFFile = getPdfFile;
            }
            if (!string.IsNullOrEmpty(getWordFile))
            {
                finalResult.FirstOrDefault().elWordFile = getWordFile;
            }

            return finalResult;

        }
        /// <summary>
        /// Returns the same usp_getELEdit row as elEditObj, serialized, but without the disk
        /// overlay, so its file fields hold whatever the procedure returned.
        /// </summary>
        public ResponseErrorDetails createELBasedInvoice(string trackingId)
        {
            try
            {
                trackingId = trackingId.ToBase64ToString();
                SqlParameter[] param = {
                    new SqlParameter("@id", trackingId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue}};

                var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getELEdit", param);

                List<TranEngagementLetter> finalResult = DataReaderMapToList<TranEngagementLetter>(reader);
                reader.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);

                responseErrorDetails.responseContent = JsonConvert.SerializeObject(finalResult.FirstOrDefault());
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }
        /// <summary>
        /// Creates an invoice from an engagement letter's installments. usp_getELInstallMentDetails
        /// returns rows that each carry an installment id and amount, setINvoiceDetails folds them
        /// into one TranInvoice, and SaveInvoice stores it. With no rows the first row is null,
        /// setINvoiceDetails throws, and the catch turns that into a ReturnResponse result.
        /// </summary>
        public ResponseErrorDetails generateInvoiceFromEl(string trackingId)
        {
            try
            {
                trackingId = trackingId.ToBase64ToString();
                SqlParameter[] param = {
                    new SqlParameter("@id", trackingId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue}};

                var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getELInstallMentDetails", param);

                List<InvoiceRequiredFromEL> finalResult = DataReaderMapToList<InvoiceRequiredFromEL>(reader);
                reader.Close();

                // SaveInvoice catches its own errors and returns the shared response object, which
                // becomes this method's result.
                responseErrorDetails = SaveInvoice(setINvoiceDetails(finalResult.FirstOrDefault(), finalResult));

            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Builds a new invoice with invoiceID 0. Letter-level fields come from obj, normally the
        /// first row, while installment ids and amounts come from all of listObj. For example, rows
        /// with ids 11 and 12 and amounts 5000 and 2500 give elInstallMentID "11,12" and an
        /// invoiceAmt of 7500.
        /// </summary>
        public TranInvoice setINvoiceDetails(InvoiceRequiredFromEL obj, List<InvoiceRequiredFromEL> listObj)
        {
            TranInvoice getInvoiceObj = new TranInvoice();
            getInvoiceObj.invoiceID = 0;
            getInvoiceObj.elID = obj.elID;
            getInvoiceObj.elInstallMentID = string.Join(",", listObj.Select(p => p.elInstallMentID.ToString()));
            // Formatting to yyyy-MM-dd and parsing back drops the time of day, leaving today's
            // date at midnight.
            getInvoiceObj.invoiceDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
            getInvoiceObj.invoiceAmt = (decimal)listObj.Sum(x => x.installMentAmt);
            getInvoiceObj.partnerID = obj.partnerID;
            getInvoiceObj.clientID = obj.clientID;
            getInvoiceObj.currencyID = obj.currencyId;
            getInvoiceObj.gstNo = "";
            getInvoiceObj.taxNo = "";
            getInvoiceObj.narration = "";
            // TDS is off with a zero amount, so the final and outstanding amounts below both equal
            // the invoice amount.
            getInvoiceObj.tdsAmt = 0;
            getInvoiceObj.invoiceFinalAmt = getInvoiceObj.invoiceAmt;
            getInvoiceObj.invoiceOutStandingAmt = getInvoiceObj.invoiceAmt;
            getInvoiceObj.teamIds = obj.teamId;
            getInvoiceObj.isTdsApplicable = false;
            // FromEL records the origin, and recieptList starts as an empty JSON array.
            getInvoiceObj.invoiceCreatedFrom = "FromEL";
            getInvoiceObj.recieptList = "[]";
            getInvoiceObj.opeAmount = 0;
            getInvoiceObj.invoicePatternID = obj.elInvoicePatternID;

            // Properties not set above, such as the client name, email and document type, keep
            // their TranInvoice defaults when passed to SaveInvoice.
            return getInvoiceObj;
        }

        /// <summary>
        /// Reads three result sets from usp_getELLOEReport in order: letters, users linked to
        /// letters, and installments. A result set the procedure does not return leaves that list
        /// as LORReportALLLIST set it, and no output values are read.
        /// </summary>
        public LORReportALLLIST getELLOEInputReport(ExportInput exportInput)
        {
            LORReportALLLIST allReports = new LORReportALLLIST();

            SqlParameter[] param = {
                new SqlParameter("@fromDate", exportInput.fromDate),
                new SqlParameter("@toDate", exportInput.toDate),
                new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                };

            var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getELLOEReport", param);
            List<LOEInputReportEL> elList = DataReaderMapToList<LOEInputReportEL>(reader);
            allReports.elList = elList;
            // NextResult moves to the next result set and returns false when none is left, so each
            // later list is read only if its set exists.
            if (reader.NextResult())
            {
                allReports.userList = DataReaderMapToList<User>(reader);
            }
            if (reader.NextResult())
            {
                allReports.installMentList = DataReaderMapToList<TranEngagementLetterInstallments>(reader);
            }
            reader.Close();

            return allReports;
        }
        /// <summary>
        /// Letter counterpart of getInvoiceWordData: one row from usp_getELWordDetails with
        /// elInstallmentsString parsed into elInstallmentsList, or an empty list when the string is
        /// null or empty. A missing row throws NullReferenceException at the FirstOrDefault access.
        /// </summary>
        private WordELData getELWordDetails(string trackingId)
        {
            trackingId = trackingId.ToBase64ToString();
            SqlParameter[] param = {
                new SqlParameter("@id", trackingId),
                new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue}};

            var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getELWordDetails", param);

            List<WordELData> finalResult = DataReaderMapToList<WordELData>(reader);
            reader.Close();
            responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);

            if (!string.IsNullOrEmpty(finalResult.FirstOrDefault().elInstallmentsString))
            {
                finalResult.FirstOrDefault().elInstallmentsList = JsonConvert.DeserializeObject<List<TranEngagementLetterInstallments>>(finalResult.FirstOrDefault().elInstallmentsString);
            }
            else
            {
                finalResult.FirstOrDefault().elInstallmentsList = new List<TranEngagementLetterInstallments>();
            }

            return finalResult.FirstOrDefault();
        }

        /// <summary>
        /// Fetches invoice totals for all partners in a date range, mapped to CommonReport without
        /// copying any output values.
        /// </summary>
        public List<CommonReport> GetAllPartnerInvocie(DateTime? fromDate, DateTime? toDate)
        {
            SqlParameter[] param = {
                new SqlParameter("@fromDate", fromDate),
                new SqlParameter("@toDate", toDate),
                new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction = ParameterDirection.Output,Size = 50},
                new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction = ParameterDirection.Output,Size = int.MaxValue},
                };
            var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getAllPartnerInvoiceReport", param);
            List<CommonReport> list = DataReaderMapToList<CommonReport>(reader);
            reader.Close();
            return list;
        }
        /// <summary>
        /// Builds the LOE input report as one HTML table, converts it to an .xlsx under
        /// /DownloadFiles and returns the relative URL. Each letter is one row: fourteen fixed
        /// columns, then one six-column block per installment. The row has as many blocks as the
        /// largest noOfInstallments among the letters, each shaded by getColColurs.
        /// </summary>
        public string LOEInputFormatReportHTMLTOEXCEL(ExportInput exportInput)
        {
            LORReportALLLIST allReports = getELLOEInputReport(exportInput);

            // DefaultIfEmpty(0) makes an empty report produce no installment columns instead of
            // Max throwing on an empty sequence.
            int withInstallments = allReports.elList.Select(x => x.noOfInstallments).DefaultIfEmpty(0).Max();

            StringBuilder sb = new StringBuilder();
            // Header cells for one installment block; bckCol is a placeholder replaced with that
            // block's colour.
            string htmlHeaderContent = "<th style='background-color:bckCol;width:110px;'>Invoice Amount</th><th style='background-color:bckCol;width:110px;'>Invoice No</th><th style='background-color:bckCol;width:80px;'>Invoice Date</th><th style='background-color:bckCol;width:100px;'>Amount</th><th style='background-color:bckCol;width:60px;'>Status</th><th style='background-color:bckCol;width:80px;'>Paid Date</th>";

            // Start the table
            sb.Append("<table border=1>");
            //Table Header
            sb.Append("<tr>");
            // The first header row leaves the fourteen fixed columns blank and puts a six-wide
            // title over each installment block, so the second row's headers sit underneath once
            // convertHTMLTOEXCEL merges the span.
            for (int i = 1; i <= 14; i++)
            {
                sb.Append("<th></th>");
            }
            for (int i = 1; i <= withInstallments; i++)
            {
                sb.Append("<th colspan='6' style='background-color:" + getColColurs(i) + ";'>" + i + " Installment</th>");
            }
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<th style='width:110px;'>No.</th><th style='width:90px;'>LOE Date</th><th>Client Name</th><th>Address</th><th>Client email Ids</th><th>LOE Pattern</th><th>Partner Incharge</th><th>Associates</th><th>Agreed Fees</th><th style='width:110px;'>No. Off Installments</th><th style='width:110px;'>Raised Installments</th><th style='width:110px;'>Unraised Installments</th><th style='width:110px;'>Paid Installments</th><th style='width:110px;'>Unpaid Installments</th>");
            for (int i = 1; i <= withInstallments; i++)
            {
                string liString = htmlHeaderContent.Replace("bckCol", getColColurs(i));
                sb.Append(liString);
            }

            sb.Append("</tr>");
            // Letters are listed newest first, by descending elautoID. Each letter's installments
            // are matched by elID and sorted by orderBy, so block n holds the nth installment.
            foreach (var rowObjEL in allReports.elList.OrderByDescending(x => x.elautoID).ToList())
            {
                List<TranEngagementLetterInstallments> getListInstallments = allReports.installMentList.Where(x => x.elID == rowObjEL.elID).OrderBy(x => x.orderBy).ToList();

                sb.Append("<tr>");
                sb.Append("<td>" + rowObjEL.elTextNo + "</td>");
                sb.Append("<td style='text-align:right;'>" + ConvertDate(rowObjEL.elDate) + "</td>");
                sb.Append("<td>" + rowObjEL.clientName + "</td>");
                sb.Append("<td>" + rowObjEL.clientAddress + "</td>");
                sb.Append("<td>" + rowObjEL.clientEmail + "</td>");
                sb.Append("<td>" + rowObjEL.loepattern + "</td>");
                sb.Append("<td>" + rowObjEL.partnername + "</td>");
                // Associates are the full names of the users linked to this letter,
                // comma-separated; no linked users gives an empty cell.
                sb.Append("<td>" + (string.Join(",", allReports.userList.Where(x => x.elID == rowObjEL.elID).Select(x => x.fullName).ToList())) + "</td>");
                sb.Append(String.Format("<td style='text-align:right;'>{0}</td>", rowObjEL.totalFees));
                sb.Append(String.Format("<td>{0}</td>", rowObjEL.noOfInstallments));
                // Raised installments are those with an invoice number, and unraised is
                // noOfInstallments minus that count. Paid and unpaid counts look only at raised
                // installments. For example, 4 installments with 3 invoiced, one of them Paid and
                // two Unpaid, show 3, 1, 1 and 2.
                int rInstallments = getListInstallments.Where(x => !string.IsNullOrEmpty(x.invoiceNo)).Count();
                sb.Append(String.Format("<td>{0}</td>", rInstallments));
                sb.Append(String.Format("<td>{0}</td>", rowObjEL.noOfInstallments - rInstallments));
                sb.Append(String.Format("<td>{0}</td>", getListInstallments.Where(x => !string.IsNullOrEmpty(x.invoiceNo) && x.installMentStatus == "Paid").Count()));
                sb.Append(String.Format("<td>{0}</td>", getListInstallments.Where(x => !string.IsNullOrEmpty(x.invoiceNo) && x.installMentStatus == "Unpaid").Count()));

                // flag is the 1-based block number and also selects the block's colour.
                int flag = 1;
                foreach (var item in getListInstallments)
                {
                    // A paid date is shown only for Paid installments, and ConvertDate returns an
                    // empty string for a null date.
                    string paidDate = item.installMentStatus == "Paid" ? ConvertDate(item.paidDate) : "";

                    sb.Append(String.Format("<td style='text-align:right;background-color:{0};'>{1}</td>", getColColurs(flag), item.installMentAmt));
                    sb.Append("<td style='background-color:" + getColColurs(flag) + ";'>" + item.invoiceNo + "</td>");
                    sb.Append("<td style='text-align:right;background-color:" + getColColurs(flag) + ";'>" + ConvertDate(item.invoiceDate) + "</td>");
                    sb.Append(String.Format("<td style='text-align:right;background-color:{0};'>{1}</td>", getColColurs(flag), item.installMentAmt));
                    sb.Append("<td style='background-color:" + getColColurs(flag) + ";'>" + item.installMentStatus + "</td>");
                    sb.Append("<td style='text-align:right;background-color:" + getColColurs(flag) + ";'>" + paidDate + "</td>");
                    flag++;
                }

                // Letters with fewer installments than the widest one are padded with empty,
                // coloured six-cell blocks so every row spans the same columns. With a maximum of
                // 3 and a letter with 1 installment, blocks 2 and 3 add twelve empty cells.
                while (flag <= withInstallments)
                {
                    for (int j = 1; j <= 6; j++)
                    {
                        sb.Append("<td style='background-color:" + getColColurs(flag) + ";'></td>");
                    }
                    flag++;
                }

                sb.Append("</tr>");
            }
            // Close the table
            sb.Append("</table>");



            // The name carries the current year, month and day plus ten characters of
            // DateTime.Now.ToBinary() taken from index 2.
            string relativelyURL = "/DownloadFiles/LOE_input_format" + DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + "_" + DateTime.Now.ToBinary().ToString().Substring(2, 10) + ".xlsx";
            string file = HostingEnvironment.MapPath("~" + relativelyURL);

            convertHTMLTOEXCEL(sb.ToString(), file);
            return relativelyURL;

        }

        /// <summary>
        /// Converts the table built above into a one-sheet workbook, turning each tr directly under
        /// the first table into a row and each td or th into a cell, in order. th cells are bold
        /// and centred, and inline styles are mapped by ApplyStyles. A colspan merges that many
        /// cells and moves past them; thin borders then cover the used range before the file is
        /// saved to filePath.
        /// </summary>
        private void convertHTMLTOEXCEL(string htmlContent, string filePath)
        {
            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(htmlContent);

            using (XLWorkbook workbook = new XLWorkbook())
            {
                IXLWorksheet worksheet = workbook.Worksheets.Add("Sheet1");

                HtmlNode table = htmlDoc.DocumentNode.SelectSingleNode("//table");

                int rowIndex = 1;
                // SelectNodes returns null when nothing matches, so the table needs tr rows and
                // each row needs at least one cell, which the report builder writes for every row.
                foreach (HtmlNode row in table.SelectNodes("tr"))
                {
                    int colIndex = 1;
                    foreach (HtmlNode cell in row.SelectNodes("td|th"))
                    {
                        IXLCell excelCell = worksheet.Cell(rowIndex, colIndex);
                        // The cell gets the node's InnerText, so any markup inside the cell is
                        // dropped.
                        excelCell.Value = cell.InnerText;

                        if (cell.Name == "th")
                        {
                            excelCell.Style.Font.Bold = true;
                            excelCell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                        }
                        // For colspan 6 at column 15, columns 15 to 20 are merged and the next
                        // cell starts at 21 after the increment below.
                        if (cell.Attributes["colspan"] != null)
                        {
                            int colspan = int.Parse(cell.Attributes["colspan"].Value);
                            worksheet.Range(rowIndex, colIndex, rowIndex, colIndex + colspan - 1).Merge();
                            colIndex += colspan - 1;
                        }
                        // Inline styles are applied after the th defaults, so an inline text-align
                        // or font-weight overrides them.
                        if (cell.Attributes["style"] != null)
                        {
                            string style = cell.Attributes["style"].Value;
                            ApplyStyles(excelCell, style);
                        }
                        colIndex++;
                    }
                    rowIndex++;
                }
                // The border range runs from A1 to the last used row and column.
                IXLRange dataRange = GetDataRange(worksheet);
                SetTableBorders(worksheet, dataRange);

                workbook.SaveAs(filePath);
            }
        }

        /// <summary>
        /// Maps a small set of inline CSS declarations onto a ClosedXML cell. Values are trimmed
        /// and lower-cased before matching, and unknown properties are ignored.
        /// </summary>
        private void ApplyStyles(IXLCell excelCell, string style)
        {
            var styles = style.Split(';');
            foreach (var styleItem in styles)
            {
                if (!string.IsNullOrWhiteSpace(styleItem))
                {
                    // A declaration must split into exactly one name and one value; a value that
                    // itself contains a colon gives more parts, and the declaration is skipped.
                    var splitStyle = styleItem.Split(':');
                    if (splitStyle.Length == 2)
                    {
                        string property = splitStyle[0].Trim().ToLower();
                        string value = splitStyle[1].Trim().ToLower();

                        switch (property)
                        {
                            case "background-color":
                                // Hex colours of three or six digits go through FromHtml. Anything
                                // else, such as the white that getColColurs returns past block 10,
                                // is tried as a colour name, and a name ClosedXML rejects leaves
                                // the fill unchanged.
                                if (IsValidHexColor(value))
                                {
                                    excelCell.Style.Fill.BackgroundColor = XLColor.FromHtml(value);
                                }
                                else
                                {
                                    try
                                    {
                                        excelCell.Style.Fill.BackgroundColor = XLColor.FromName(value);
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                break;
                            case "font-size":
                                // Only px sizes parse: 12px sets 12, while 11pt fails TryParse and
                                // is ignored.
                                if (int.TryParse(value.Replace("px", ""), out int fontSize))
                                {
                                    excelCell.Style.Font.FontSize = fontSize;
                                }
                                break;
                            case "font-weight":
                                // Only bold or 700 makes the text bold; any other font-weight,
                                // such as normal, clears bold.
                                excelCell.Style.Font.Bold = value == "bold" || value == "700";
                                break;
                            case "text-align":
                                // Any value other than center or right, including an unrecognised
                                // one, sets left alignment.
                                if (value == "center")
                                    excelCell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                                else if (value == "right")
                                    excelCell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                                else
                                    excelCell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                                break;
                            case "vertical-align":
                                // middle maps to centre and top to top; every other value gives
                                // bottom.
                                if (value == "middle")
                                    excelCell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                                else if (value == "top")
                                    excelCell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                                else
                                    excelCell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                                break;
                            case "border":
                                // Any border value containing 1px draws a thin outside border;
                                // other border values change nothing.
                                if (value.Contains("1px"))
                                {
                                    
                                    excelCell.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                                }
                                break;
                            case "width":
                                // Pixels are divided by 7.5 to give a column width, so 110px gives
                                // about 14.7. The width applies to the whole column, so the last
                                // styled cell in a column decides it.
                                if (value.Contains("px") && double.TryParse(value.Replace("px", ""), out double widthPixels))
                                {
                                    excelCell.Worksheet.Column(excelCell.Address.ColumnNumber).Width = widthPixels / 7.5;
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the shading for installment block i: ten fixed hex colours for blocks 1 to 10,
        /// and white for any other number, so every block beyond the tenth shares one colour.
        /// </summary>
        private string getColColurs(int i)
        {
            string source = "";

            switch (i)
            {
                case 1:
                    source = "#E6E6FA";
                    break;
                case 2:
                    source = "#ADD8E6";
                    break;
                case 3:
                    source = "#F08080";
                    break;
                case 4:
                    source = "#90EE90";
                    break;
                case 5:
                    source = "#FFB6C1";
                    break;
                case 6:
                    source = "#D3D3D3";
                    break;
                case 7:
                    source = "#FFA07A";
                    break;
                case 8:
                    source = "#FAFAD2";
                    break;
                case 9:
                    source = "#B0C4DE";
                    break;
                case 10:
                    source = "#FFF0F5";
                    break;
                default:
                    source = "white";
                    break;
            }

            return source;
        }
        /// <summary>
        /// True only for a # followed by three or six hex digits, such as #fff or #e6e6fa; a value
        /// without # is rejected at once.
        /// </summary>
        private bool IsValidHexColor(string color)
        {
            if (color.StartsWith("#"))
            {
                return (color.Length == 4 || color.Length == 7) && System.Text.RegularExpressions.Regex.IsMatch(color, @"^#([0-9A-Fa-f]{3}){1,2}$");
            }
            return false;
        }
        /// <summary>
        /// Draws thin lines both around the range and between all of its cells.
        /// </summary>
        private void SetTableBorders(IXLWorksheet worksheet, IXLRange range)
        {
            range.Style
                .Border.SetOutsideBorder(XLBorderStyleValues.Thin)
                .Border.SetInsideBorder(XLBorderStyleValues.Thin);
        }
        /// <summary>
        /// Range from A1 to the last used row and column. LastRowUsed and LastColumnUsed return
        /// null on an empty sheet, so at least one cell must have been written.
        /// </summary>
        public IXLRange GetDataRange(IXLWorksheet worksheet)
        {
            int lastRow = worksheet.LastRowUsed().RowNumber();
            int lastColumn = worksheet.LastColumnUsed().ColumnNumber();
            return worksheet.Range(1, 1, lastRow, lastColumn);
        }
        /// <summary>
        /// Formats a nullable date with the en-GB culture, by default as a two-digit day, an
        /// abbreviated English month name and a four-digit year. Null gives an empty string, which
        /// the report shows for installments without dates.
        /// </summary>
        public string ConvertDate(DateTime? dateInput, string format = "dd MMM yyyy")
        {
            if (!dateInput.HasValue)
            {
                return string.Empty;
            }

            CultureInfo culture = new CultureInfo("en-GB");
            return dateInput.Value.ToString(format, culture);
        }

        /// <summary>
        /// Writes the stored Word and PDF files of a fixed set of engagement letter ids to disk.
        /// Each id is converted with ToBase64 because elEditObj applies ToBase64ToString to its
        /// input.
        /// </summary>
        public void saveDataToDisk()
        {
            DALSaveFilesToDisk saveFilesToDisk = new DALSaveFilesToDisk();

            string[] elIDs = "60,78,84,87,91,93,95,99,114,123,128,132,139,143,144,146,150,151,161,163,164,165,166,176,177,10179,10180,10181,10182,10183,10184,10185,10188,10189,10190,10191,10192,10193,20193,20194,20197,20198,30197,30198,40198,40199,40200,40201,40202,40204,40205,40206,40207,40208,40209,40210,40211,40212,40213,40214,40215,40218,40222,40223,40224,40226,40227,40229,50225,50226,50227,50228,50229,50230,60230,60231,80231,80232,80233,80234,80235,80236,80237,80238,80240,80241,90235,90236,90237,100235,100236,100237,100238,100239,100241,100242,100243,100244,100245,100246,100247,100248,100249,100250,100251,100252,100253,110247,110248,110249,120247,120248,130247,130248,130249,130250,130251,130252,130253,130255,130258,130259,130260,130278,130280,130281,130282,130283,130284,130285,130286,130287,130288,130289,130290,130291,130292,130294,130295,130296,130297,130298,130299,130300,130301,130302,130303,130304,130305,130306,130307,130308,130309,130310,130311,130313,130314,130315,130316,130317,130318,130320,130322,130323,130324,130325,140326,140327,140328,140329,140330,140331,140333,140334,140335,140336,140337,140338,140339,140340,140341,140342,140343,140345,140346,140347,140348,140349,140350,140351,140352,140353,140354,140355,140356,140357,140358,140359,140360,140361,140362,140363,140364,140365,140366,140367,140368,140369,140370,140371,140372,140374,140375,140376,140377,140378,140379,140380,140381,140382,140383,140384,140385,140387,140388,140389,140390,140391,140392,140393,140394,140396,140397,140398,140399,140400,140401,140403,140405,140408,140410,140411,140412,140413,140414,140415,140416,140417,140418,140419,140420,140422,140423,140424,140426,140427,140428,140429,140430,140431,140434,140435,140437,140439,140440,140441,140442,140445,140446,140447,140448,140449,140450,140451,140452,140453,140454,140455,140456,140457,140458,140459,140460,140462,140463,140466,140467,140468,140470,140471,140472,140473,140474,140475,140476,140479,140480,140481,140482,140483,140484,140485,140487,140488,140491,140492,140493,140494,140495,140496,140497,140499,140500,140501,140503,140504,140505,140506,140507,140508,140509,140510,140511,140512,140513,140514,140515,140516,140517,140518,140519,140520,140521,140522,140523,140524,140525,140528,140529,140530,140531,140532,140533,140534,140535,140536,140537,140538,140539,140541,140542,140544,140545,140546,140547,140548,140550,140554,140555,150556,150557,150558,150559,150560,150561,150562,150563,150565,150566,150568,150569,160566,160567,160568,160569,160570,160571,160572,160573,160574,160575,160576,160577,160578,160579,160580,160581,160582,160583,160585,160586,160587,160588,160589,160590,160591,160592,160593,160594,160595,160596,160597,160598,160599,160600,160601,160602,170599,170600,170601,170602,170603,170604,170605,170606,170607,170608,170609,170611,170612,170613,170615,170616,170617,170619,170620,170621,170623,170624,170625,170626,170627,170629,170630,170631,170632,170633,170635,170636,170637,170639,170640,170642,170643,170645,170646,170647,170648,170649,170650,170651,180649,180650,180651,180653,180654,190649,190650,190652,190653,190654,190655,210652,210653,210654,210655,220653,220654,220655,220656,220657,220658".Split(',');
            
            foreach (string id in elIDs)
            {
                // elEditObj already overlays contents found on disk, so for a letter whose files
                // are already there, the same content is written back.
                TranEngagementLetter val = elEditObj(id.ToBase64()).FirstOrDefault();

                // Ids with no letter are skipped, and each file is saved only when its file name
                // is present.
                if (val != null)
                {
                    if(!string.IsNullOrEmpty(val.elPDFFileName))
                    saveFilesToDisk.savePdfFile(val.elID, val.elPDFFileName, val.elPDFFile);
                    if (!string.IsNullOrEmpty(val.elWordFileName))
                        saveFilesToDisk.saveWordFile(val.elID, val.elWordFileName, val.elWordFile);
                }
            }
        }
        /// <summary>
        /// Returns invoice payment rows for a date range and paid status as an untyped DataTable
        /// holding whatever columns usp_getInvoicePaymentDetails returns. No output parameters are
        /// involved, and the using block disposes the reader.
        /// </summary>
        public DataTable GetInvoiceDetails(DateTime fromDate, DateTime toDate, string paidStatus)
        {
            SqlParameter[] param = {
                new SqlParameter("@fromDate", fromDate),
                new SqlParameter("@toDate", toDate),
                new SqlParameter("@paidStatus", paidStatus)
            };

            using (var reader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getInvoicePaymentDetails", param))
            {
                DataTable result = new DataTable();
                result.Load(reader);
                return result;
            }
        }
    }
}
