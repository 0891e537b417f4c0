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
    private ResponseErrorDetails responseErrorDetails;
    private tokenDetails _tokenData;
    private TimeSpan zeroTimesspan = TimeSpan.Parse("0");

    public DALMusterCustomReport(tokenDetails token)
    {
      this._tokenData = token;
      this.responseErrorDetails = new ResponseErrorDetails();
    }

    public ResponseErrorDetails Report(string trackingId)
    {
      dynamic jDocument = JObject.Parse(trackingId.ToBase64ToString());
      this.responseErrorDetails = new ResponseErrorDetails();
      try
      {
        List<string> stringList1 = this.ConvertToListString(Convert.ToString(jDocument.teamType));
        List<string> stringList2 = this.ConvertToListString(Convert.ToString(jDocument.teamIds));
        this.responseErrorDetails.statusCode = 200;
        DateTime fromDate = Convert.ToDateTime(jDocument.fromDate);
        DateTime toDate = Convert.ToDateTime(jDocument.toDate);
        responseErrorDetails.responseContent = JsonConvert.SerializeObject((object) new
        {
          url = this.PrepareMusterReport(fromDate, toDate,
            ((IEnumerable<string>)stringList2).Count<string>() > 0 ? stringList2.Select<string, long>((Func<string, long>)(long.Parse)).ToList<long>() : new List<long>(),
            stringList1)
        });
      }
      catch (Exception ex)
      {
        this.LogExceptionToFile(ex);
        this.responseErrorDetails = this.responseErrorDetails.ReturnResponse(ex.Message);
      }
      return this.responseErrorDetails;
    }

    private List<string> ConvertToListString(string value)
    {
      return string.IsNullOrEmpty(value)?
        new List<string>() : 
        ((IEnumerable<string>) ((IEnumerable<string>) value.Split(','))
        .ToArray<string>()).ToList<string>();
    }

    public string PrepareMusterReport(DateTime fromDate, 
      DateTime toDate,
      List<long> userIdsList, 
      List<string> teamTypeList
      )
    {
      string fileExtenstion = ".xlsx";
      XLWorkbook xlWorkbook = new XLWorkbook();
      string new_file_path = $"/DownloadFiles/Muster_{fromDate.ToString("dd_MMM_yyy")}_To_{toDate.ToString("dd_MMM_yyy")}_{DateTime.Now.ToBinary().ToString().Substring(2, 10)}{fileExtenstion}";
      string physical_path = HostingEnvironment.MapPath("~" + new_file_path);
      DateTime dateTime = fromDate;
      DateTime end = new DateTime(toDate.Year, toDate.Month, DateTime.DaysInMonth(toDate.Year, toDate.Month));
      do
      {
        this.GenerateMusterReport(ref xlWorkbook, fromDate, toDate, dateTime.Month, dateTime.Year, userIdsList, teamTypeList);
        dateTime = dateTime.AddMonths(1);
      }
      while (dateTime <= end);
      xlWorkbook.SaveAs(physical_path);
      return new_file_path;
    }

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
      DateTime fromDate1 = new DateTime(year, month, 1);
      DateTime endDate = new DateTime(year, month, DateTime.DaysInMonth(year, month));
      DALManageLeave ManageLeaveLeave = new DALManageLeave(this._tokenData);
      List<tranEsslTimesheetData> esslTimesheetDataList = ManageLeaveLeave.getEsslTimesheetDataForMuster(month, year);
      List<tranLeaveApplication> leaveApplications = ManageLeaveLeave.getLeaveApplicationForMuster(month, year);
      List<MSTHoliday> holidayList = new DALGetMasters(this._tokenData).GetHolidayByMonthYear(month, year);
      List<TranMeetings> allMeetings = ManageLeaveLeave.GetMeetingMonthWise(month, year);
      List<string> empList;
      if (((IEnumerable<long>)userIdsList).Count<long>() > 0)
        empList = esslTimesheetDataList
            .Where(x => userIdsList.Contains(x.userId))
            .Select(x => x.employeeName)
            .Distinct()
            .ToList<string>();
      else if (((IEnumerable<string>)teamTypeList).Count<string>() > 0)
      {
        empList = esslTimesheetDataList
            .Where(x => teamTypeList.Contains(x.teamType))
            .Select(x => x.employeeName)
            .Distinct()
            .ToList<string>();
      }
      else
        empList = esslTimesheetDataList.Select(x => x.employeeName).Distinct().ToList<string>();

      DateTime personInTime = this.GetSecondSatruday(month, year);
      MSTHoliday mstHoliday = holidayList.Where(x => x.holidayType == "Working Saturday").ToList().Count > 0 ? holidayList.Where(x => x.holidayType == "Working Saturday").FirstOrDefault() : (MSTHoliday)null;
      if (mstHoliday != null)
        personInTime = mstHoliday.holidayDate;
      IXLWorksheet sheet = workbook.Worksheets.Add(fromDate1.ToString("MMMM yyy"));
      int columnIndex = 1;
      int rowIndex = 1;
      sheet.Cell(rowIndex, 2).SetValue<string>("");
      ++rowIndex;

      // Report title
      IXLCell titleCell = sheet.Cell(rowIndex, 3);
      titleCell.SetValue<string>("Muster Report " + fromDate1.ToString("MMMM yyy"));
      titleCell.Style.Font.Bold = true;
      titleCell.Style.Font.FontSize = 16.0;
      titleCell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
      titleCell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
      sheet.Range(sheet.Cell(rowIndex, 3), sheet.Cell(rowIndex, 12)).Merge();
      sheet.Row(rowIndex).Height = 35.0;
      ++rowIndex;
      sheet.Cell(rowIndex, 2).SetValue<string>("");
      ++rowIndex;
      sheet.Cell(rowIndex, 2).SetValue<string>("");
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
      sheet.Cell(rowIndex, 2).SetValue<string>("");
      ++rowIndex;
      sheet.Cell(rowIndex, 2).SetValue<string>("");
      ++rowIndex;

      // Add employee name
      sheet.Cell(rowIndex, columnIndex).SetValue<string>("Emlployee Name");
      sheet.Cell(rowIndex, columnIndex).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
      sheet.Cell(rowIndex, columnIndex).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
      sheet.Cell(rowIndex, columnIndex).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

      for (DateTime currentDate = fromDate1; currentDate <= endDate; currentDate = currentDate.AddDays(1.0))
      {
        if (currentDate >= fromDate && currentDate <= toDate)
        {
          ++columnIndex;
          IXLCell sheetCell = sheet.Cell(rowIndex, columnIndex);
          this.applyCommonStyle(ref sheetCell);
          sheetCell.SetValue<string>(Convert.ToString(currentDate.ToString("d-ddd")));
          if (currentDate.DayOfWeek == DayOfWeek.Sunday || currentDate.DayOfWeek == DayOfWeek.Saturday && currentDate.Day != personInTime.Day)
            sheetCell.Style.Fill.BackgroundColor = XLColor.Yellow;
          if (holidayList.Where<MSTHoliday>((Func<MSTHoliday, bool>)(x => x.holidayDate.ToShortDateString() == currentDate.ToShortDateString() && x.holidayType != "Working Saturday" && x.holidayType != "Optional Holiday")).FirstOrDefault<MSTHoliday>() != null)
          {
            sheetCell.Style.Fill.BackgroundColor = XLColor.LightGreen;
            sheetCell.SetValue<string>(Convert.ToString((object)sheetCell.Value) + "*");
          }
          else if (holidayList.Where<MSTHoliday>((Func<MSTHoliday, bool>)(x => x.holidayDate.ToShortDateString() == currentDate.ToShortDateString() && x.holidayType == "Optional Holiday")).FirstOrDefault<MSTHoliday>() != null)
          {
            sheetCell.Style.Fill.BackgroundColor = XLColor.LightGreen;
            sheetCell.SetValue<string>(Convert.ToString((object)sheetCell.Value) + "**");
          }
        }
      }
      sheet.Range(rowIndex, 1, rowIndex, columnIndex).SetAutoFilter();

      foreach (string emp in empList)
      {
        ++rowIndex;
        int num1 = 1;

        // Add employee name slot
        sheet.Cell(rowIndex, num1).SetValue<string>(emp);
        sheet.Cell(rowIndex, num1).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
        sheet.Cell(rowIndex, num1).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

        for (DateTime currentDate = fromDate1; currentDate <= endDate; currentDate = currentDate.AddDays(1.0))
        {
          if (currentDate >= fromDate && currentDate <= toDate)
          {
            num1 = num1 + 1;
            IXLCell sheetCell = sheet.Cell(rowIndex, num1);
            this.applyCommonStyle(ref sheetCell);
            bool isHoliday = false;
            bool isWeekDay = false;
            tranEsslTimesheetData esslTimesheetData = esslTimesheetDataList.FirstOrDefault<tranEsslTimesheetData>((Func<tranEsslTimesheetData, bool>)(x =>
            {
              DateTime? logDate = x.logDate;
              DateTime dateTime1 = currentDate;
              return logDate.HasValue && logDate.GetValueOrDefault() == dateTime1 && x.employeeName == emp;
            }));
            TimeSpan outEsslFromTime;
            TimeSpan outEsslToTime;
            TimeSpan outEsslTotalTime;
            TimeSpan outEsslTotalTime2;
            TimeSpan.TryParseExact(esslTimesheetData.esslFromTime.ToString(), "g", CultureInfo.CurrentCulture, out outEsslFromTime);
            TimeSpan.TryParseExact(esslTimesheetData.esslToTime.ToString(), "g", CultureInfo.CurrentCulture, out outEsslToTime);
            TimeSpan.TryParseExact(esslTimesheetData.esslTotalTime.ToString(), "g", CultureInfo.CurrentCulture, out outEsslTotalTime);
            TimeSpan.TryParseExact(esslTimesheetData.tsTotalTime.ToString(), "g", CultureInfo.CurrentCulture, out outEsslTotalTime2);
            IXLRichText currentCellRichText = sheetCell.CreateRichText();
            tranLeaveApplication leaveFound = leaveApplications.FirstOrDefault<tranLeaveApplication>((Func<tranLeaveApplication, bool>)(x => x.employeeName == emp && currentDate >= x.fromDate && currentDate <= x.toDate));
            TranMeetings tranMeetings = allMeetings.Where<TranMeetings>((Func<TranMeetings, bool>)(x => x.employeeName == emp && currentDate >= x.fromDate && currentDate <= x.toDate)).FirstOrDefault<TranMeetings>();
            if (holidayList.Where<MSTHoliday>((Func<MSTHoliday, bool>)(x => x.holidayDate.ToShortDateString() == currentDate.ToShortDateString() && x.holidayType != "Working Saturday")).FirstOrDefault<MSTHoliday>() != null)
            {
              sheetCell.Style.Fill.BackgroundColor = XLColor.LightGreen;
              isHoliday = true;
            }
            if (currentDate.DayOfWeek == DayOfWeek.Sunday || currentDate.DayOfWeek == DayOfWeek.Saturday && currentDate.Day != personInTime.Day)
            {
              sheetCell.Style.Fill.BackgroundColor = XLColor.Yellow;
              isWeekDay = true;
            }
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
              string str = this.timesheetData(outEsslTotalTime2, isWeekDay, isHoliday, leaveFound);
              if (!string.IsNullOrEmpty(str))
                currentCellRichText.AddText(str);
              if (esslTimesheetData.tsLeaveDeduction > Decimal.Zero)
                currentCellRichText.AddNewLine().AddText(esslTimesheetData.tsLeaveDeduction.ToString()).SetBold().SetFontColor(XLColor.Magenta);
              if (esslTimesheetData.esslLateMarkDeduction > Decimal.Zero)
                currentCellRichText.AddNewLine().AddText(esslTimesheetData.esslLateMarkDeduction.ToString()).SetBold().SetFontColor(XLColor.Orange);
              if (esslTimesheetData.esslEarlyGoiningDeduction > Decimal.Zero)
                currentCellRichText.AddNewLine().AddText(esslTimesheetData.esslEarlyGoiningDeduction.ToString()).SetBold().SetFontColor(XLColor.Green);
              if (esslTimesheetData.esslTotalHoursNotCompleted > Decimal.Zero)
                currentCellRichText.AddNewLine().AddText(esslTimesheetData.esslTotalHoursNotCompleted.ToString()).SetBold().SetFontColor(XLColor.Blue);
            }
            string str1;
            if (leaveFound != null)
            {
              str1 = (leaveFound.fromDayType == "Half" && leaveFound.fromDate.ToShortDateString() == currentDate.ToShortDateString() 
                ? "H-" 
                : leaveFound.toDayType == "Half" && leaveFound.toDate.ToShortDateString() == currentDate.ToShortDateString() 
                ? "H-" : "") + leaveFound.leaveType;
            }
            else
              str1 = "";
            if (!string.IsNullOrEmpty(str1) && str1 != "TD")
              currentCellRichText.AddNewLine().AddText(str1);
            if (tranMeetings != null)
              currentCellRichText.AddNewLine().AddText(tranMeetings != null ? "MTL" : "");

            if (currentCellRichText.Text == "00:00\r\n00:00\r\n00:00\r\n00:00".Replace("\r\n", Environment.NewLine) || esslTimesheetData.esslInOutMissing > Decimal.Zero)
            {
              currentCellRichText.ClearText();
              if (esslTimesheetData.esslInOutMissing > Decimal.Zero)
                currentCellRichText.AddText(esslTimesheetData.esslInOutMissing.ToString()).SetBold().SetFontColor(XLColor.MediumTurquoise);
              else
                currentCellRichText.AddText("NO").AddNewLine().AddText("ATTD");
            }
          }
        }

        sheet.Columns().AdjustToContents();
        sheet.Rows().AdjustToContents();
      }
      
    }

    private IXLRange AddLegendRow(IXLWorksheet sheet, int rowIndex, string text)
    {
      sheet.Cell(rowIndex, 3).SetValue<string>(text);
      return sheet.Range(sheet.Cell(rowIndex, 3), sheet.Cell(rowIndex, 12)).Merge();
    }

    private void applyCommonStyle(ref IXLCell cell)
    {
      cell.Style.Alignment.WrapText = true;
      cell.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
      cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
      cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
    }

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
      bool flag = false;
      XLColor fontColor = XLColor.Black;
      if (isEsslDeductionApplicable && esslTotal == this.zeroTimesspan)
        fontColor = XLColor.Red;
      if ((isWeekDay || isHoliday) && esslToTime == this.zeroTimesspan)
        flag = true;
      if (leaveFound != null && esslToTime == this.zeroTimesspan)
        flag = true;
      if (flag)
        return;
      currentCellRichText.AddText(esslFromTime.ToString("hh\\:mm")).SetFontColor(fontColor).AddNewLine();
      currentCellRichText.AddText(esslToTime.ToString("hh\\:mm")).SetFontColor(fontColor).AddNewLine();
      currentCellRichText.AddText(esslTotal.ToString("hh\\:mm")).SetFontColor(fontColor).AddNewLine();
    }

    private string timesheetData(
      TimeSpan tsTime,
      bool isWeekDay,
      bool isHoliday,
      tranLeaveApplication leaveFound)
    {
      if (leaveFound != null && leaveFound.leaveTypeId != 7 && tsTime == this.zeroTimesspan)
        return "";
      return (!isWeekDay && !isHoliday) || ((isWeekDay || isHoliday) && tsTime > this.zeroTimesspan)
        ? tsTime.ToString("hh\\:mm")
        : "";
    }

    public string GenerateMusterReport()
    {
      XLWorkbook workBook = new XLWorkbook();
      for (int index1 = 3; index1 >= 0; --index1)
      {
        IXLWorksheet xlWorksheet = workBook.Worksheets.Add("Sheet " + index1.ToString());
        xlWorksheet.Cell(1, 1).SetValue<string>("Emlployee Name");
        for (int index2 = 2; index2 < 30; ++index2)
          xlWorksheet.Cell(1, index2).SetValue<int>(index2);
        for (int index3 = 2; index3 < 30; ++index3)
        {
          for (int index4 = 1; index4 < 30; ++index4)
          {
            if (index4 == 1)
            {
              xlWorksheet.Cell(index3, index4).SetValue<string>("ABC " + index4.ToString());
            }
            else
            {
              xlWorksheet.Cell(index3, index4).CreateRichText().AddText("12:33").SetFontColor(XLColor.Red).AddNewLine().AddText("20:48").SetFontColor(XLColor.Blue).SetBold().AddNewLine().AddText("08:15").SetFontColor(XLColor.Red).AddNewLine().AddText("00:00").SetFontColor(XLColor.Red).AddNewLine().AddText("0.25").SetFontColor(XLColor.Orange);
              xlWorksheet.Cell(index3, index4).Style.Alignment.WrapText = true;
            }
          }
        }
        xlWorksheet.Columns().AdjustToContents();
        xlWorksheet.Rows().AdjustToContents();
      }
      workBook.SaveAs("D:\\output.xlsx");
      return "";
    }

    private void LogExceptionToFile(Exception ex)
    {
      try
      {
        string path = HostingEnvironment.MapPath("~/App_Data");
        if (!Directory.Exists(path))
          Directory.CreateDirectory(path);
        
        string fullpath = System.IO.Path.Combine(path, "ExceptionLog.txt");
        string logEntry = string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}\r\n", DateTime.Now, ex.ToString());
        File.AppendAllText(fullpath, logEntry);
      }
      catch
      {
      }
    }
  }
}
