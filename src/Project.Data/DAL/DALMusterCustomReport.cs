/*
 * Builds a monthly attendance muster workbook in Excel and returns its download path. Report
 * decodes a request string into a date range plus optional id and team-type filters and hands them
 * to PrepareMusterReport. PrepareMusterReport adds one worksheet per calendar month through
 * GenerateMusterReport and saves the file under /DownloadFiles. Each sheet has a title, a colour
 * legend, a header of days and one row per employee, and each day cell combines punch times,
 * timesheet hours, deductions, leave and meetings loaded for that month. DailyInOutStyling and
 * timesheetData supply the first lines of each day cell, and failures in Report are appended to a
 * log file and returned as an error response.
 */
namespace Project.Data.DAL
{
  using ClosedXML.Excel;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;
  using Project.Models.Functions;
  using Project.Models.Model;
  using Project.Models.Model.Masters;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Data;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Web.Hosting;

  public class DALMusterCustomReport : DALCommon
  {
    /// <summary>
    /// Replaced with a fresh instance on every Report call, so one instance carries the result of
    /// the latest call only.
    /// </summary>
    private ResponseErrorDetails responseErrorDetails;
    /// <summary>
    /// Passed to every data-access object that GenerateMusterReport creates to load the month's
    /// data.
    /// </summary>
    private tokenDetails _tokenData;
    /// <summary>
    /// TimeSpan.Parse("0") reads zero days, so this equals TimeSpan.Zero; it is the "no time
    /// recorded" value in the styling checks.
    /// </summary>
    private TimeSpan zeroTimesspan = TimeSpan.Parse("0");

    public DALMusterCustomReport(tokenDetails token)
    {
      this._tokenData = token;
      this.responseErrorDetails = new ResponseErrorDetails();
    }

    /// <summary>
    /// The string returned by ToBase64ToString is parsed as JSON, and its teamType, teamIds,
    /// fromDate and toDate fields drive the report. The parse runs before the try block, so
    /// malformed input throws out of this method instead of being logged.
    /// </summary>
    public ResponseErrorDetails Report(string trackingId)
    {
      dynamic jDocument = JObject.Parse(trackingId.ToBase64ToString());
      this.responseErrorDetails = new ResponseErrorDetails();
      try
      {
        // Both filters arrive as comma-separated strings; for example "3,7" becomes ["3","7"], and
        // an empty or missing field becomes an empty list, which means no filter.
        List<string> teamTypes = this.ConvertToListString(Convert.ToString(jDocument.teamType));
        List<string> teamIds = this.ConvertToListString(Convert.ToString(jDocument.teamIds));
        // The status is set before the dates are converted; if anything below throws, the catch
        // block replaces the whole object through ReturnResponse.
        this.responseErrorDetails.statusCode = 200;
        DateTime fromDate = Convert.ToDateTime(jDocument.fromDate);
        DateTime toDate = Convert.ToDateTime(jDocument.toDate);
        // The content is JSON of the form {"url": "/DownloadFiles/..."}, holding the app-relative
        // path. teamIds are parsed as longs and passed as userIdsList, where they are matched
        // against each record's userId; a non-numeric id throws and ends up in the catch block.
        responseErrorDetails.responseContent = JsonConvert.SerializeObject(new
        {
          url = this.PrepareMusterReport(fromDate, toDate,
            teamIds.Count > 0 ? teamIds.Select(long.Parse).ToList() : new List<long>(),
            teamTypes)
        });
      }
      catch (Exception ex)
      {
        this.LogExceptionToFile(ex);
        // The exception message becomes the response.
        this.responseErrorDetails = this.responseErrorDetails.ReturnResponse(ex.Message);
      }
      return this.responseErrorDetails;
    }

    private List<string> ConvertToListString(string value)
    {
      // Split does not trim, so "a, b" yields "a" and " b"; the space stays in the value that is
      // compared or parsed.
      return string.IsNullOrEmpty(value)?
        new List<string>() : 
        value.Split(',').ToList();
    }

    public string PrepareMusterReport(DateTime fromDate, 
      DateTime toDate,
      List<long> userIdsList, 
      List<string> teamTypeList
      )
    {
      string fileExtenstion = ".xlsx";
      XLWorkbook xlWorkbook = new XLWorkbook();
      // The name holds both dates and ten digits taken from index 2 of DateTime.Now.ToBinary(), so
      // repeated runs over the same range get different file names.
      string new_file_path = $"/DownloadFiles/Muster_{fromDate.ToString("dd_MMM_yyy")}_To_{toDate.ToString("dd_MMM_yyy")}_{DateTime.Now.ToBinary().ToString().Substring(2, 10)}{fileExtenstion}";
      string physical_path = HostingEnvironment.MapPath("~" + new_file_path);
      DateTime reportMonth = fromDate;
      // Last day of toDate's month, so the loop below covers that month even when toDate falls
      // early in it.
      DateTime end = new DateTime(toDate.Year, toDate.Month, DateTime.DaysInMonth(toDate.Year, toDate.Month));
      try
      {
        // With fromDate on the 20th of month M and toDate in month M+2, the loop visits M, M+1 and
        // M+2, then stops because the 20th of M+3 is past end. That gives three sheets. do-while
        // always produces at least one sheet, even when toDate precedes fromDate.
        do
        {
          this.GenerateMusterReport(ref xlWorkbook, fromDate, toDate, reportMonth.Month, reportMonth.Year, userIdsList, teamTypeList);
          reportMonth = reportMonth.AddMonths(1);
        }
        while (reportMonth <= end);
        // The workbook is saved only after every month's sheet has been added; the finally block
        // disposes it whether or not saving succeeds.
        xlWorkbook.SaveAs(physical_path);
      }
      finally
      {
        xlWorkbook.Dispose();
      }
      return new_file_path;
    }

    /// <summary>
    /// Appends one sheet for the given month. Day columns are limited to the days of this month
    /// that fall between fromDate and toDate, so the first and last months of a range can have
    /// fewer columns.
    /// </summary>
    public void GenerateMusterReport(
      ref XLWorkbook workbook,
      DateTime fromDate,
      DateTime toDate,
      int month,
      int year,
      List<long> userIdsList,
      List<string> teamTypeList
      )
    {
      DateTime monthStart = new DateTime(year, month, 1);
      DateTime monthEnd = new DateTime(year, month, DateTime.DaysInMonth(year, month));
      // Timesheet rows, leaves, holidays and meetings are all loaded for this month only; every
      // later lookup searches these lists in memory.
      DALManageLeave manageLeave = new DALManageLeave(this._tokenData);
      List<tranEsslTimesheetData> esslTimesheetDataList = manageLeave.getEsslTimesheetDataForMuster(month, year);
      List<tranLeaveApplication> leaveApplications = manageLeave.getLeaveApplicationForMuster(month, year);
      List<MSTHoliday> holidayList = new DALGetMasters(this._tokenData).GetHolidayByMonthYear(month, year);
      List<TranMeetings> allMeetings = manageLeave.GetMeetingMonthWise(month, year);
      List<string> empList;
      // Filter precedence: ids win over team types, and with neither set every employee in the
      // month's timesheet data is listed. Rows and all later lookups are keyed by employeeName, so
      // records with the same name share one row.
      if (userIdsList.Count > 0)
        empList = esslTimesheetDataList
            .Where(x => userIdsList.Contains(x.userId))
            .Select(x => x.employeeName)
            .Distinct()
            .ToList();
      else if (teamTypeList.Count > 0)
      {
        empList = esslTimesheetDataList
            .Where(x => teamTypeList.Contains(x.teamType))
            .Select(x => x.employeeName)
            .Distinct()
            .ToList();
      }
      else
        empList = esslTimesheetDataList.Select(x => x.employeeName).Distinct().ToList();

      // The first holiday typed "Working Saturday", if present, overrides this default. Only its
      // Day is compared later, so any Saturday with that day-of-month is treated as a working day.
      DateTime workingSaturday = this.GetSecondSatruday(month, year);
      MSTHoliday mstHoliday = holidayList.Where(x => x.holidayType == "Working Saturday").ToList().Count > 0 ? holidayList.Where(x => x.holidayType == "Working Saturday").FirstOrDefault() : null;
      if (mstHoliday != null)
        workingSaturday = mstHoliday.holidayDate;
      // The sheet name is the month and year, which stays unique because PrepareMusterReport
      // visits each month once.
      IXLWorksheet sheet = workbook.Worksheets.Add(monthStart.ToString("MMMM yyy"));
      int columnIndex = 1;
      // Fixed layout: row 1 is blank, row 2 holds the title merged across columns C to L, rows 5
      // to 14 hold the ten legend lines, and the day header lands on row 17.
      int rowIndex = 1;
      sheet.Cell(rowIndex, 2).SetValue("");
      ++rowIndex;

      // Report title
      IXLCell titleCell = sheet.Cell(rowIndex, 3);
      titleCell.SetValue("Muster Report " + monthStart.ToString("MMMM yyy"));
      titleCell.Style.Font.Bold = true;
      titleCell.Style.Font.FontSize = 16.0;
      titleCell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
      titleCell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
      sheet.Range(sheet.Cell(rowIndex, 3), sheet.Cell(rowIndex, 12)).Merge();
      sheet.Row(rowIndex).Height = 35.0;
      ++rowIndex;
      sheet.Cell(rowIndex, 2).SetValue("");
      ++rowIndex;
      sheet.Cell(rowIndex, 2).SetValue("");
      ++rowIndex;

      // Legend
      this.AddLegendRow(sheet, rowIndex, "Header with * is Holiday, Header with ** is Optional Holiday").Style.Fill.BackgroundColor = XLColor.LightGreen;
      ++rowIndex;
      this.AddLegendRow(sheet, rowIndex, "Weekly Off").Style.Fill.BackgroundColor = XLColor.Yellow;
      ++rowIndex;
      this.AddLegendRow(sheet, rowIndex, "Timesheet Deduction").Style.Font.FontColor = XLColor.Magenta;
      ++rowIndex;
      this.AddLegendRow(sheet, rowIndex, "Latemark").Style.Font.FontColor = XLColor.Orange;
      ++rowIndex;
      this.AddLegendRow(sheet, rowIndex, "Early going").Style.Font.FontColor = XLColor.Green;
      ++rowIndex;
      this.AddLegendRow(sheet, rowIndex, "Total Hrs Not Completed").Style.Font.FontColor = XLColor.Blue;
      ++rowIndex;
      this.AddLegendRow(sheet, rowIndex, "Error").Style.Font.FontColor = XLColor.Red;
      ++rowIndex;
      this.AddLegendRow(sheet, rowIndex, "MTL - Meeting, GL - General Leave, WFH - Work From Home").Style.Font.FontColor = XLColor.Black;
      ++rowIndex;
      this.AddLegendRow(sheet, rowIndex, "NO ATTD - Attendance/Leave/Meeting Not Found").Style.Font.FontColor = XLColor.Black;
      ++rowIndex;
      this.AddLegendRow(sheet, rowIndex, "Attendance Missing Deduction").Style.Font.FontColor = XLColor.MediumTurquoise;
      ++rowIndex;
      sheet.Cell(rowIndex, 2).SetValue("");
      ++rowIndex;
      sheet.Cell(rowIndex, 2).SetValue("");
      ++rowIndex;

      // Add employee name
      sheet.Cell(rowIndex, columnIndex).SetValue("Emlployee Name");
      sheet.Cell(rowIndex, columnIndex).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
      sheet.Cell(rowIndex, columnIndex).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
      sheet.Cell(rowIndex, columnIndex).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

      // Header pass: column 1 holds names, and each day inside the range takes the next column, so
      // with fromDate on the 20th of a 31-day month, columns 2 to 13 hold days 20 to 31.
      for (DateTime currentDate = monthStart; currentDate <= monthEnd; currentDate = currentDate.AddDays(1))
      {
        if (currentDate >= fromDate && currentDate <= toDate)
        {
          ++columnIndex;
          IXLCell sheetCell = sheet.Cell(rowIndex, columnIndex);
          this.applyCommonStyle(ref sheetCell);
          sheetCell.SetValue(currentDate.ToString("d-ddd"));
          // && binds tighter than ||, so this marks every Sunday and every Saturday other than the
          // working Saturday.
          if (currentDate.DayOfWeek == DayOfWeek.Sunday || currentDate.DayOfWeek == DayOfWeek.Saturday && currentDate.Day != workingSaturday.Day)
            sheetCell.Style.Fill.BackgroundColor = XLColor.Yellow;
          // Holidays are matched by short date string, ignoring time of day. A public holiday gets
          // "*" and an optional holiday gets "**", and green replaces the weekend yellow set just
          // above.
          if (holidayList.Where(x => x.holidayDate.ToShortDateString() == currentDate.ToShortDateString() && x.holidayType != "Working Saturday" && x.holidayType != "Optional Holiday").FirstOrDefault() != null)
          {
            sheetCell.Style.Fill.BackgroundColor = XLColor.LightGreen;
            sheetCell.SetValue(Convert.ToString(sheetCell.Value) + "*");
          }
          else if (holidayList.Where(x => x.holidayDate.ToShortDateString() == currentDate.ToShortDateString() && x.holidayType == "Optional Holiday").FirstOrDefault() != null)
          {
            sheetCell.Style.Fill.BackgroundColor = XLColor.LightGreen;
            sheetCell.SetValue(Convert.ToString(sheetCell.Value) + "**");
          }
        }
      }
      // The auto-filter spans the name column and every day column written in the header.
      sheet.Range(rowIndex, 1, rowIndex, columnIndex).SetAutoFilter();

      foreach (string emp in empList)
      {
        ++rowIndex;
        // Restarts at column 1 so the day cells below line up with the header columns, because
        // both loops skip the same out-of-range days.
        int dayColumnIndex = 1;

        // Add employee name slot
        sheet.Cell(rowIndex, dayColumnIndex).SetValue(emp);
        sheet.Cell(rowIndex, dayColumnIndex).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
        sheet.Cell(rowIndex, dayColumnIndex).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

        for (DateTime currentDate = monthStart; currentDate <= monthEnd; currentDate = currentDate.AddDays(1))
        {
          if (currentDate >= fromDate && currentDate <= toDate)
          {
            dayColumnIndex = dayColumnIndex + 1;
            IXLCell sheetCell = sheet.Cell(rowIndex, dayColumnIndex);
            this.applyCommonStyle(ref sheetCell);
            bool isHoliday = false;
            bool isWeekDay = false;
            // Looks up this employee's record by exact logDate match, so a stored date with a time
            // component would not match.
            tranEsslTimesheetData esslTimesheetData = esslTimesheetDataList.FirstOrDefault(x => x.logDate == currentDate && x.employeeName == emp);
            TimeSpan outEsslFromTime;
            TimeSpan outEsslToTime;
            TimeSpan outEsslTotalTime;
            TimeSpan outTsTotalTime;
            // Each value is formatted and parsed back with the "g" format; when parsing fails the
            // out value is TimeSpan.Zero, which the later checks treat as no time recorded.
            TimeSpan.TryParseExact(esslTimesheetData.esslFromTime.ToString(), "g", CultureInfo.CurrentCulture, out outEsslFromTime);
            TimeSpan.TryParseExact(esslTimesheetData.esslToTime.ToString(), "g", CultureInfo.CurrentCulture, out outEsslToTime);
            TimeSpan.TryParseExact(esslTimesheetData.esslTotalTime.ToString(), "g", CultureInfo.CurrentCulture, out outEsslTotalTime);
            TimeSpan.TryParseExact(esslTimesheetData.tsTotalTime.ToString(), "g", CultureInfo.CurrentCulture, out outTsTotalTime);
            IXLRichText currentCellRichText = sheetCell.CreateRichText();
            // Only the first leave and the first meeting covering this day are used.
            tranLeaveApplication leaveFound = leaveApplications.FirstOrDefault(x => x.employeeName == emp && currentDate >= x.fromDate && currentDate <= x.toDate);
            TranMeetings tranMeetings = allMeetings.Where(x => x.employeeName == emp && currentDate >= x.fromDate && currentDate <= x.toDate).FirstOrDefault();
            // Unlike the header, optional holidays also count here; the weekend check runs after
            // it, so a weekend holiday ends up yellow.
            if (holidayList.Where(x => x.holidayDate.ToShortDateString() == currentDate.ToShortDateString() && x.holidayType != "Working Saturday").FirstOrDefault() != null)
            {
              sheetCell.Style.Fill.BackgroundColor = XLColor.LightGreen;
              isHoliday = true;
            }
            if (currentDate.DayOfWeek == DayOfWeek.Sunday || currentDate.DayOfWeek == DayOfWeek.Saturday && currentDate.Day != workingSaturday.Day)
            {
              sheetCell.Style.Fill.BackgroundColor = XLColor.Yellow;
              isWeekDay = true;
            }
            // Days after the current time get no punch times, timesheet hours or deductions,
            // though leave and meeting text below is still added.
            if (currentDate <= DateTime.Now)
            {
              this.DailyInOutStyling(ref currentCellRichText, currentDate, outEsslFromTime, 
                outEsslToTime, 
                outEsslTotalTime, 
                isWeekDay, 
                isHoliday, 
                leaveFound, 
                esslTimesheetData.isEsslDeductionApplicable, 
                esslTimesheetData.esslEarlyGoiningDeduction,
                esslTimesheetData.esslLateMarkDeduction,
                esslTimesheetData.esslTotalHoursNotCompleted
                );
              // DailyInOutStyling ends each of its lines with a new line, so the timesheet hours
              // become the fourth line of the cell.
              string timesheetText = this.timesheetData(outTsTotalTime, isWeekDay, isHoliday, leaveFound);
              if (!string.IsNullOrEmpty(timesheetText))
                currentCellRichText.AddText(timesheetText);
              // Each deduction is added on its own line, coloured to match its legend entry.
              if (esslTimesheetData.tsLeaveDeduction > 0)
                currentCellRichText.AddNewLine().AddText(esslTimesheetData.tsLeaveDeduction.ToString()).SetBold().SetFontColor(XLColor.Magenta);
              if (esslTimesheetData.esslLateMarkDeduction > 0)
                currentCellRichText.AddNewLine().AddText(esslTimesheetData.esslLateMarkDeduction.ToString()).SetBold().SetFontColor(XLColor.Orange);
              if (esslTimesheetData.esslEarlyGoiningDeduction > 0)
                currentCellRichText.AddNewLine().AddText(esslTimesheetData.esslEarlyGoiningDeduction.ToString()).SetBold().SetFontColor(XLColor.Green);
              if (esslTimesheetData.esslTotalHoursNotCompleted > 0)
                currentCellRichText.AddNewLine().AddText(esslTimesheetData.esslTotalHoursNotCompleted.ToString()).SetBold().SetFontColor(XLColor.Blue);
            }
            string leaveText;
            if (leaveFound != null)
            {
              // A leave prefixed with "H-" marks a half day on its first or last date, for example
              // "H-" plus the leave type on a half-day start date.
              leaveText = (leaveFound.fromDayType == "Half" && leaveFound.fromDate.ToShortDateString() == currentDate.ToShortDateString() 
                ? "H-" 
                : leaveFound.toDayType == "Half" && leaveFound.toDate.ToShortDateString() == currentDate.ToShortDateString() 
                ? "H-" : "") + leaveFound.leaveType;
            }
            else
              leaveText = "";
            // Leave text equal to "TD" is not shown in the cell.
            if (!string.IsNullOrEmpty(leaveText) && leaveText != "TD")
              currentCellRichText.AddNewLine().AddText(leaveText);
            if (tranMeetings != null)
              currentCellRichText.AddNewLine().AddText(tranMeetings != null ? "MTL" : "");

            // Four "00:00" lines with nothing else mean zero in, out, total and timesheet time.
            // The literal's breaks are rewritten to Environment.NewLine so it can match the breaks
            // added above. A positive esslInOutMissing also wipes the cell and shows that count
            // instead.
            if (currentCellRichText.Text == "00:00\r\n00:00\r\n00:00\r\n00:00".Replace("\r\n", Environment.NewLine) || esslTimesheetData.esslInOutMissing > 0)
            {
              currentCellRichText.ClearText();
              if (esslTimesheetData.esslInOutMissing > 0)
                currentCellRichText.AddText(esslTimesheetData.esslInOutMissing.ToString()).SetBold().SetFontColor(XLColor.MediumTurquoise);
              else
                currentCellRichText.AddText("NO").AddNewLine().AddText("ATTD");
            }
          }
        }

        // Sizing runs after each employee row, so the last pass fits the whole sheet; with no
        // employees no sizing is done.
        sheet.Columns().AdjustToContents();
        sheet.Rows().AdjustToContents();
      }
      
    }

    /// <summary>
    /// Writes the text in column C and merges C to L; the merged range is returned so the caller
    /// can colour the whole legend line.
    /// </summary>
    private IXLRange AddLegendRow(IXLWorksheet sheet, int rowIndex, string text)
    {
      sheet.Cell(rowIndex, 3).SetValue(text);
      return sheet.Range(sheet.Cell(rowIndex, 3), sheet.Cell(rowIndex, 12)).Merge();
    }

    private void applyCommonStyle(ref IXLCell cell)
    {
      cell.Style.Alignment.WrapText = true;
      cell.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
      cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
      cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
    }

    /// <summary>
    /// Adds three lines to the cell, for in time, out time and total, each followed by a new line.
    /// Nothing is added for a weekend, holiday or leave day with no out time.
    /// </summary>
    private void DailyInOutStyling(
      ref IXLRichText currentCellRichText,
      DateTime logDate,
      TimeSpan esslFromTime,
      TimeSpan esslToTime,
      TimeSpan esslTotal,
      bool isWeekDay,
      bool isHoliday,
      tranLeaveApplication leaveFound,
      bool isEsslDeductionApplicable,
      decimal esslEarlyGoiningDeduction,
      decimal esslLateMarkDeduction,
      decimal esslTotalHoursNotCompleted)
    {
      bool hideTimes = false;
      XLColor fontColor = XLColor.Black;
      // Red marks a day where deductions apply but no total time was recorded.
      if (isEsslDeductionApplicable && esslTotal == this.zeroTimesspan)
        fontColor = XLColor.Red;
      if ((isWeekDay || isHoliday) && esslToTime == this.zeroTimesspan)
        hideTimes = true;
      if (leaveFound != null && esslToTime == this.zeroTimesspan)
        hideTimes = true;
      if (hideTimes)
        return;
      // The "hh\:mm" format shows hours and minutes only, for example 8h15m as "08:15"; any whole
      // days are not shown.
      currentCellRichText.AddText(esslFromTime.ToString("hh\\:mm")).SetFontColor(fontColor).AddNewLine();
      currentCellRichText.AddText(esslToTime.ToString("hh\\:mm")).SetFontColor(fontColor).AddNewLine();
      currentCellRichText.AddText(esslTotal.ToString("hh\\:mm")).SetFontColor(fontColor).AddNewLine();
    }

    /// <summary>
    /// Returns the timesheet hours as text, or an empty string when they should not appear in the
    /// cell.
    /// </summary>
    private string timesheetData(
      TimeSpan tsTime,
      bool isWeekDay,
      bool isHoliday,
      tranLeaveApplication leaveFound)
    {
      // On leave other than a timesheet deduction, a zero timesheet is left blank.
      if (leaveFound != null && leaveFound.leaveTypeId != (int)leaveType.TimesheetDeduction && tsTime == this.zeroTimesspan)
        return "";
      // Working days always show their hours, even "00:00", while weekends and holidays show them
      // only when some time was logged.
      return (!isWeekDay && !isHoliday) || ((isWeekDay || isHoliday) && tsTime > this.zeroTimesspan)
        ? tsTime.ToString("hh\\:mm")
        : "";
    }

    public string GenerateMusterReport()
    {
      using XLWorkbook workBook = new XLWorkbook();
      // Adds four sample sheets in the order "Sheet 3" to "Sheet 0", fills each with fixed
      // rich-text cells and saves the result to a fixed path.
      for (int sheetNumber = 3; sheetNumber >= 0; --sheetNumber)
      {
        IXLWorksheet xlWorksheet = workBook.Worksheets.Add("Sheet " + sheetNumber.ToString());
        xlWorksheet.Cell(1, 1).SetValue("Emlployee Name");
        for (int column = 2; column < 30; ++column)
          xlWorksheet.Cell(1, column).SetValue(column);
        for (int row = 2; row < 30; ++row)
        {
          for (int column = 1; column < 30; ++column)
          {
            if (column == 1)
            {
              xlWorksheet.Cell(row, column).SetValue("ABC " + column.ToString());
            }
            else
            {
              xlWorksheet.Cell(row, column).CreateRichText().AddText("12:33").SetFontColor(XLColor.Red).AddNewLine().AddText("20:48").SetFontColor(XLColor.Blue).SetBold().AddNewLine().AddText("08:15").SetFontColor(XLColor.Red).AddNewLine().AddText("00:00").SetFontColor(XLColor.Red).AddNewLine().AddText("0.25").SetFontColor(XLColor.Orange);
              xlWorksheet.Cell(row, column).Style.Alignment.WrapText = true;
            }
          }
        }
        xlWorksheet.Columns().AdjustToContents();
        xlWorksheet.Rows().AdjustToContents();
      }
      workBook.SaveAs("D:\\output.xlsx");
      return "";
    }

    /// <summary>
    /// Appends the exception to App_Data/ExceptionLog.txt and creates the folder when needed. Any
    /// failure while logging is swallowed so Report's catch block still builds its error response.
    /// </summary>
    private void LogExceptionToFile(Exception ex)
    {
      try
      {
        string path = HostingEnvironment.MapPath("~/App_Data");
        if (!Directory.Exists(path))
          Directory.CreateDirectory(path);
        
        string fullpath = System.IO.Path.Combine(path, "ExceptionLog.txt");
        // Each entry is one timestamped line followed by the full exception text, including its
        // stack trace.
        string logEntry = string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}\r\n", DateTime.Now, ex.ToString());
        File.AppendAllText(fullpath, logEntry);
      }
      catch
      {
      }
    }
  }
}
