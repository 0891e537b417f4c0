-- DorneDex (MariaDB): the data layer's own runs (no controller calls them): installment reminder mails, pending invoice mails,
-- the eSSL import and its deductions, the timesheet deductions, and the EL/invoice reports. Re-runnable.
-- Uses the tables of 01_masters.sql, 02_leave.sql and 03_transactions.sql.

-- the mail runs (DALEmailActivity.ActivityStamp): one row a run, open (endDateTime NULL) while it is under way
CREATE TABLE IF NOT EXISTS tranEmailActivity (id BIGINT AUTO_INCREMENT PRIMARY KEY, tranType VARCHAR(100) NOT NULL,
  startDateTime DATETIME NOT NULL, endDateTime DATETIME, KEY ix_tranEmailActivity_type (tranType, endDateTime));
-- the scheduled eSSL runs (manageCronJobActivity): start, end, error flag and the run's notes
CREATE TABLE IF NOT EXISTS tblCronJobActivity (id INT AUTO_INCREMENT PRIMARY KEY, activityType VARCHAR(100), startDateTime DATETIME NOT NULL,
  endDateTime DATETIME, isErrorOccoured TINYINT(1) NOT NULL DEFAULT 0, error LONGTEXT);
-- the in-time after which a day is a late mark and its deduction: for a designation (userDesignation) or a user (userId);
-- a row without toDate is the designation's basic timing from fromDate on
CREATE TABLE IF NOT EXISTS tranUserLateMarkTimings (id INT AUTO_INCREMENT PRIMARY KEY, userId BIGINT NOT NULL DEFAULT 0, userDesignation VARCHAR(100),
  fromDate DATE NOT NULL, toDate DATE, logTime TIME NOT NULL, direcation VARCHAR(10) NOT NULL DEFAULT 'IN',
  timingType VARCHAR(50) NOT NULL DEFAULT 'lateMark', deduction DECIMAL(18,2) NOT NULL DEFAULT 0.5, isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  CONSTRAINT uc_tranUserLateMarkTimings UNIQUE (userId, userDesignation, fromDate, direcation, timingType));
-- a user's earlier designations with their dates (GetDesignationHistory reads it as T-SQL text); kept by the trigger below
CREATE TABLE IF NOT EXISTS tblUserDesignationHistory (Id INT AUTO_INCREMENT PRIMARY KEY, UserId BIGINT NOT NULL, UserDesignation VARCHAR(100),
  FromDate DATE NOT NULL, ToDate DATE, KEY ix_tblUserDesignationHistory_user (UserId, FromDate));

-- basic late-mark timings of the designations (the code's own default is 11:30 and half a day)
INSERT IGNORE INTO tranUserLateMarkTimings (userId, userDesignation, fromDate, logTime, deduction) VALUES
  (0, 'Admin', '2000-01-01', '10:30', 0.5), (0, 'Head-HR', '2000-01-01', '10:30', 0.5), (0, 'Associate', '2000-01-01', '10:30', 0.5),
  (0, 'Article', '2000-01-01', '10:30', 0.5), (0, 'Manager', '2000-01-01', '11:30', 0.5);
-- the reminder mail's text (SendEmailDailyForEL fills its @@ fields)
INSERT IGNORE INTO MSTInputFormat (names, textInput, createdBy) VALUES ('Email-Input-Format',
  '<p>Dear @@CLIENTNAME,</p><p>As per our engagement letter @@ELTEXTNO dated @@ELDATE, the installment of @@Date is due.</p>@@InstallmentTable<p>Kindly arrange the payment by @@ReminderDate.</p><p>Thank You.</p>', 1);

DELIMITER $$

-- a changed designation goes to the history with the dates it held
DROP TRIGGER IF EXISTS trg_MSTUser_designationHistory $$
CREATE TRIGGER trg_MSTUser_designationHistory AFTER UPDATE ON MSTUser FOR EACH ROW
BEGIN
  IF IFNULL(OLD.userDesignation, '') <> '' AND NOT (OLD.userDesignation <=> NEW.userDesignation) THEN
    INSERT INTO tblUserDesignationHistory (UserId, UserDesignation, FromDate, ToDate)
    SELECT OLD.userId, OLD.userDesignation, IFNULL(MAX(h.ToDate) + INTERVAL 1 DAY, DATE(IFNULL(OLD.joiningDate, OLD.createdDateTime))),
           CURDATE() - INTERVAL 1 DAY
      FROM tblUserDesignationHistory h WHERE h.UserId = OLD.userId;
  END IF;
END $$

-- ---------------------------------------------------------------- mails
-- isStart: statusCode 200 when the run may start (none of tranType under way; a run open for over an hour is taken as dead), 409 when not;
-- otherwise the open run is closed
DROP PROCEDURE IF EXISTS usp_updateEmailActivity $$
CREATE PROCEDURE usp_updateEmailActivity(IN isStart TINYINT(1), IN tranType VARCHAR(100), OUT statusCode INT)
BEGIN
  IF isStart THEN
    IF EXISTS (SELECT 1 FROM tranEmailActivity a WHERE a.tranType = tranType AND a.endDateTime IS NULL AND a.startDateTime > NOW() - INTERVAL 1 HOUR) THEN
      SET statusCode = 409;
    ELSE
      UPDATE tranEmailActivity a SET a.endDateTime = NOW() WHERE a.tranType = tranType AND a.endDateTime IS NULL;
      INSERT INTO tranEmailActivity (tranType, startDateTime) VALUES (tranType, NOW());
      SET statusCode = 200;
    END IF;
  ELSE
    UPDATE tranEmailActivity a SET a.endDateTime = NOW() WHERE a.tranType = tranType AND a.endDateTime IS NULL;
    SET statusCode = 200;
  END IF;
END $$

-- installments whose reminder is due (reminder date, else installment date, reached; not invoiced, not mailed): for each such letter,
-- its installments up to the last due one (that one last), with the client's and CC addresses (';' between them)
DROP PROCEDURE IF EXISTS usp_getEmailList $$
CREATE PROCEDURE usp_getEmailList(IN callDate DATETIME)
BEGIN
  SELECT e.elTextNo, x.elInstallMentID, x.elID, x.installMentStatus, x.installMentDate, x.installMentAmt, x.isInvoiceCreated, x.invoiceId,
         x.isMailSend, x.paidDate, x.orderBy, x.nextEmailSendDate, REPLACE(IFNULL(e.ccMembers, ''), ',', ';') AS ccMembers,
         REPLACE(IFNULL(e.clientEmail, ''), ',', ';') AS toEmailIds, e.clientName, e.elDate, i.invoiceTextNo
    FROM TranELInstallments x JOIN vw_TranEngagementLetter e ON e.elID = x.elID
    JOIN (SELECT d.elID, MAX(d.orderBy) AS lastDue FROM TranELInstallments d
           WHERE d.isMailSend = 0 AND d.isInvoiceCreated = 0 AND IFNULL(d.nextEmailSendDate, d.installMentDate) < DATE(IFNULL(callDate, NOW())) + INTERVAL 1 DAY
           GROUP BY d.elID) due ON due.elID = x.elID AND x.orderBy <= due.lastDue
    LEFT JOIN TranInvoice i ON i.invoiceID = x.invoiceId
   ORDER BY x.elID, x.orderBy;
END $$

-- the due installments of the letters mailed ("3,5") are marked sent
DROP PROCEDURE IF EXISTS usp_updateEmailSendStatus $$
CREATE PROCEDURE usp_updateEmailSendStatus(IN elIds LONGTEXT)
BEGIN
  UPDATE TranELInstallments x SET x.isMailSend = 1
   WHERE FIND_IN_SET(x.elID, REPLACE(IFNULL(elIds, ''), ' ', '')) AND x.isMailSend = 0 AND x.isInvoiceCreated = 0
     AND IFNULL(x.nextEmailSendDate, x.installMentDate) < CURDATE() + INTERVAL 1 DAY;
END $$

-- invoices not cancelled with an amount outstanding
DROP PROCEDURE IF EXISTS usp_getPaymentPendingInvoice $$
CREATE PROCEDURE usp_getPaymentPendingInvoice()
BEGIN
  SELECT v.* FROM vw_TranInvoice v WHERE v.paymentPending = 'Yes' ORDER BY v.invoiceDate, v.invoiceID;
END $$

-- ---------------------------------------------------------------- eSSL and timesheet runs
-- id 0: a run starts (its id back); else the run ends, with its notes or error
DROP PROCEDURE IF EXISTS usp_saveCronJobActivityTime $$
CREATE PROCEDURE usp_saveCronJobActivityTime(IN id INT, IN activityType VARCHAR(100), IN isErrorOccoured TINYINT(1), IN error LONGTEXT)
BEGIN
  IF IFNULL(id, 0) = 0 THEN
    INSERT INTO tblCronJobActivity (activityType, startDateTime, isErrorOccoured, error) VALUES (activityType, NOW(), IFNULL(isErrorOccoured, 0), error);
    SELECT LAST_INSERT_ID() AS id;
  ELSE
    UPDATE tblCronJobActivity c SET c.endDateTime = NOW(), c.isErrorOccoured = IFNULL(isErrorOccoured, 0), c.error = CONCAT_WS('; ', c.error, error)
     WHERE c.id = id;
    SELECT id AS id;
  END IF;
END $$

-- in March (both years given) each user's allocations of the ending financial year are given again for the new one
DROP PROCEDURE IF EXISTS usp_automaticLeaveAllocation $$
CREATE PROCEDURE usp_automaticLeaveAllocation(IN lastYear VARCHAR(7), IN newYear VARCHAR(7))
BEGIN
  IF IFNULL(lastYear, '') <> '' AND IFNULL(newYear, '') <> '' THEN
    INSERT IGNORE INTO tranLeaveAllocation (userId, finYear, leaveTypeId, allocatedLeaves, createdBy, createdDateTime)
    SELECT a.userId, newYear, a.leaveTypeId, a.allocatedLeaves, 0, NOW()
      FROM tranLeaveAllocation a JOIN MSTUser u ON u.userId = a.userId
     WHERE a.finYear = lastYear AND a.isDeleted = 0 AND u.isDeleted = 0;
  END IF;
END $$

-- eSSL days [{logDate, EmployeeName (the user's fullName), logInDateTime, logOutDateTime}]: the day's first and last punch
DROP PROCEDURE IF EXISTS usp_importEsslData $$
CREATE PROCEDURE usp_importEsslData(IN data LONGTEXT)
BEGIN
  INSERT INTO tranEsslTimesheetData (userId, logDate, esslFromTime, esslToTime, esslTotalTime, createdBy, createdDateTime)
  SELECT u.userId, DATE(j.d), TIME(j.i), TIME(j.o), TIMEDIFF(TIME(j.o), TIME(j.i)), 0, NOW()
    FROM (SELECT CAST(REPLACE(LEFT(t.d, 19), 'T', ' ') AS DATETIME) AS d, TRIM(t.n) AS n,
                 CAST(REPLACE(LEFT(t.i, 19), 'T', ' ') AS DATETIME) AS i, CAST(REPLACE(LEFT(t.o, 19), 'T', ' ') AS DATETIME) AS o
            FROM JSON_TABLE(IFNULL(data, '[]'), '$[*]' COLUMNS (d VARCHAR(40) PATH '$.logDate', n VARCHAR(200) PATH '$.EmployeeName',
              i VARCHAR(40) PATH '$.logInDateTime', o VARCHAR(40) PATH '$.logOutDateTime')) t) j
    JOIN MSTUser u ON u.fullName = j.n AND u.isDeleted = 0
   WHERE j.d IS NOT NULL
  ON DUPLICATE KEY UPDATE esslFromTime = VALUES(esslFromTime), esslToTime = VALUES(esslToTime), esslTotalTime = VALUES(esslTotalTime),
    modifiedBy = 0, modifiedDateTime = NOW();
END $$

-- the days' eSSL deductions [{esslId, esslLateMarkDeduction, esslEarlyGoiningDeduction, esslTotalHoursNotCompleted, tsLeaveDeduction, esslInOutMissing}]
DROP PROCEDURE IF EXISTS usp_updateEsslDeduction $$
CREATE PROCEDURE usp_updateEsslDeduction(IN data LONGTEXT)
BEGIN
  UPDATE tranEsslTimesheetData t JOIN JSON_TABLE(IFNULL(data, '[]'), '$[*]' COLUMNS (id BIGINT PATH '$.esslId',
      lm DECIMAL(18,2) PATH '$.esslLateMarkDeduction', eg DECIMAL(18,2) PATH '$.esslEarlyGoiningDeduction',
      hn DECIMAL(18,2) PATH '$.esslTotalHoursNotCompleted', ts DECIMAL(18,2) PATH '$.tsLeaveDeduction', io DECIMAL(18,2) PATH '$.esslInOutMissing')) j
      ON j.id = t.esslId
    SET t.esslLateMarkDeduction = IFNULL(j.lm, 0), t.esslEarlyGoiningDeduction = IFNULL(j.eg, 0), t.esslTotalHoursNotCompleted = IFNULL(j.hn, 0),
        t.tsLeaveDeduction = IFNULL(j.ts, 0), t.esslInOutMissing = IFNULL(j.io, 0);
END $$

-- the days' timesheet deductions [{esslId, tsLeaveDeduction}]
DROP PROCEDURE IF EXISTS usp_updateTimesheetDeduction $$
CREATE PROCEDURE usp_updateTimesheetDeduction(IN data LONGTEXT, IN createdBy BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  UPDATE tranEsslTimesheetData t JOIN JSON_TABLE(IFNULL(data, '[]'), '$[*]' COLUMNS (id BIGINT PATH '$.esslId',
      ts DECIMAL(18,2) PATH '$.tsLeaveDeduction')) j ON j.id = t.esslId
    SET t.tsLeaveDeduction = IFNULL(j.ts, 0), t.modifiedBy = createdBy, t.modifiedDateTime = NOW();
  SET statusCode = 200, displayMsg = 'Updated Successfully';
END $$

DROP PROCEDURE IF EXISTS usp_GetDesignatinoWiseLateMarkDeduction $$
CREATE PROCEDURE usp_GetDesignatinoWiseLateMarkDeduction()
BEGIN
  SELECT t.* FROM tranUserLateMarkTimings t WHERE t.isDeleted = 0 AND IFNULL(t.userDesignation, '') <> '' ORDER BY t.userDesignation, t.fromDate;
END $$

DROP PROCEDURE IF EXISTS usp_getLateMarkTimeDeductions $$
CREATE PROCEDURE usp_getLateMarkTimeDeductions(IN direcation VARCHAR(10), IN timingType VARCHAR(50), OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT t.* FROM tranUserLateMarkTimings t
   WHERE t.isDeleted = 0 AND (IFNULL(direcation, '') = '' OR t.direcation = direcation) AND (IFNULL(timingType, '') = '' OR t.timingType = timingType)
   ORDER BY t.userId, t.userDesignation, t.fromDate;
  SET statusCode = 200;
END $$

-- ---------------------------------------------------------------- reports
-- the letters of the period (elDate), their team, their installments with the invoice of each
DROP PROCEDURE IF EXISTS usp_getELLOEReport $$
CREATE PROCEDURE usp_getELLOEReport(IN fromDate DATETIME, IN toDate DATETIME, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE tmp_loeEL AS
    SELECT e.elID FROM TranEngagementLetter e
     WHERE e.isDeleted = 0 AND (fromDate IS NULL OR e.elDate >= DATE(fromDate)) AND (toDate IS NULL OR e.elDate < DATE(toDate) + INTERVAL 1 DAY);
  SELECT v.elTextNo, v.elDate, v.clientName, v.clientAddress, v.clientEmail, v.patternName AS loepattern, v.partnerName AS partnername,
         v.totalFees, v.elID, v.noOfInstallments, v.elautoID
    FROM vw_TranEngagementLetter v JOIN tmp_loeEL t ON t.elID = v.elID ORDER BY v.elDate, v.elID;
  SELECT g.elID, u.userId, u.fullName FROM TranELTeam g JOIN tmp_loeEL t ON t.elID = g.elID JOIN MSTUser u ON u.userId = g.userId
   ORDER BY g.elID, u.fullName;
  SELECT x.elInstallMentID, x.elID, x.installMentStatus, x.installMentDate, x.installMentAmt, x.reminderDate, x.isInvoiceCreated, x.invoiceId,
         x.createdDateTime, x.paidDate, i.invoiceTextNo AS invoiceNo, i.invoiceDate, x.installmentText, x.orderBy
    FROM TranELInstallments x JOIN tmp_loeEL t ON t.elID = x.elID LEFT JOIN TranInvoice i ON i.invoiceID = x.invoiceId
   ORDER BY x.elID, x.orderBy;
  DROP TEMPORARY TABLE tmp_loeEL;
  SET statusCode = 200;
END $$

-- invoices (not cancelled) of the period, of the partners in id ("2,5"; empty: all), a row for each receipt of recieptList
DROP PROCEDURE IF EXISTS usp_getInvoiceReportByPartner $$
CREATE PROCEDURE usp_getInvoiceReportByPartner(IN id VARCHAR(1000), IN fromDate DATETIME, IN toDate DATETIME,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT ROW_NUMBER() OVER (ORDER BY v.partnerName, v.invoiceDate, v.invoiceID, r.ord) AS SrNo, v.invoiceID, v.invoiceTextNo, v.invoiceDate,
         v.clientName, v.clientEmail, v.clientAddress, v.partnerID, v.partnerName, v.partnercode AS partnerCode, v.currencyName, v.currencySymbol,
         v.invoiceAmt, v.opeAmount, v.tdsAmt, v.invoiceFinalAmt, v.invoiceOutStandingAmt, v.outstandingDays, v.gstNo, v.taxNo,
         DAY(v.invoiceDate) AS Day, MONTH(v.invoiceDate) AS Month, YEAR(v.invoiceDate) AS Year,
         DAY(v.invoiceDate) AS dday, MONTH(v.invoiceDate) AS mmonth, YEAR(v.invoiceDate) AS yyear, e.elTextNo, e.elDate,
         r.ord AS invoiceRecieptID, r.recieptDate, r.recieptAmt, r.mode, r.chequeNo, r.chequeDate, r.drawnOnBank, r.diffAmt,
         r.tranFerOrDeposit, r.remark, v.createdDateTime
    FROM vw_TranInvoice v LEFT JOIN TranEngagementLetter e ON e.elID = v.elID
    LEFT JOIN JSON_TABLE(IF(JSON_VALID(v.recieptList), v.recieptList, '[]'), '$[*]' COLUMNS (ord FOR ORDINALITY,
      recieptDate VARCHAR(40) PATH '$.recieptDate', recieptAmt DECIMAL(18,2) PATH '$.recieptAmt', mode VARCHAR(100) PATH '$.mode',
      chequeNo VARCHAR(100) PATH '$.chequeNo', chequeDate VARCHAR(40) PATH '$.chequeDate', drawnOnBank VARCHAR(200) PATH '$.drawnOnBank',
      diffAmt DECIMAL(18,2) PATH '$.diffAmt', tranFerOrDeposit VARCHAR(100) PATH '$.tranFerOrDeposit', remark VARCHAR(1000) PATH '$.remark')) r ON TRUE
   WHERE NOT v.isInvoiceCanceled AND (IFNULL(id, '') IN ('', '0') OR FIND_IN_SET(v.partnerID, REPLACE(id, ' ', '')))
     AND (fromDate IS NULL OR v.invoiceDate >= DATE(fromDate)) AND (toDate IS NULL OR v.invoiceDate < DATE(toDate) + INTERVAL 1 DAY)
   ORDER BY SrNo;
  SET statusCode = 200;
END $$

-- every partner's invoices (not cancelled) of the period, one row each
DROP PROCEDURE IF EXISTS usp_getAllPartnerInvoiceReport $$
CREATE PROCEDURE usp_getAllPartnerInvoiceReport(IN fromDate DATETIME, IN toDate DATETIME, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT v.invoiceTextNo, v.invoiceDate, v.clientName, v.clientEmail, v.clientAddress, v.partnerID, v.partnerName, v.currencyName, v.currencySymbol,
         v.invoiceAmt, v.opeAmount, v.tdsAmt, v.invoiceFinalAmt, v.invoiceOutStandingAmt, v.outstandingDays, v.gstNo, v.taxNo,
         DAY(v.invoiceDate) AS Day, MONTH(v.invoiceDate) AS Month, YEAR(v.invoiceDate) AS Year, e.elTextNo, e.elDate
    FROM vw_TranInvoice v LEFT JOIN TranEngagementLetter e ON e.elID = v.elID
   WHERE NOT v.isInvoiceCanceled AND (fromDate IS NULL OR v.invoiceDate >= DATE(fromDate)) AND (toDate IS NULL OR v.invoiceDate < DATE(toDate) + INTERVAL 1 DAY)
   ORDER BY v.partnerName, v.invoiceDate, v.invoiceID;
  SET statusCode = 200;
END $$

-- invoices (not cancelled) of the period with what is received and outstanding; paidStatus 'Paid' or 'Unpaid' narrows them
DROP PROCEDURE IF EXISTS usp_getInvoicePaymentDetails $$
CREATE PROCEDURE usp_getInvoicePaymentDetails(IN fromDate DATETIME, IN toDate DATETIME, IN paidStatus VARCHAR(20))
BEGIN
  SELECT v.invoiceTextNo, v.invoiceDate, v.clientName, v.partnerName, v.currencyName, v.invoiceFinalAmt, v.tdsAmt,
         v.invoiceFinalAmt - IFNULL(v.invoiceOutStandingAmt, 0) AS receivedAmt, v.invoiceOutStandingAmt,
         IF(v.paymentPending = 'Yes', 'Unpaid', 'Paid') AS paidStatus, v.invoicePaymentReciptDate, v.outstandingDays
    FROM vw_TranInvoice v
   WHERE NOT v.isInvoiceCanceled AND v.invoiceDate >= DATE(fromDate) AND v.invoiceDate < DATE(toDate) + INTERVAL 1 DAY
     AND (IFNULL(paidStatus, '') NOT IN ('Paid', 'Unpaid') OR paidStatus = IF(v.paymentPending = 'Yes', 'Unpaid', 'Paid'))
   ORDER BY v.invoiceDate, v.invoiceID;
END $$

DELIMITER ;
