-- DorneDex (MariaDB): leave allocations and applications, meetings, each user's day-by-day attendance, the muster.
-- Re-runnable. Columns are named as the model properties the data layer maps them into.

CREATE TABLE IF NOT EXISTS tranLeaveAllocation (leaveAllocationId INT AUTO_INCREMENT PRIMARY KEY, userId BIGINT NOT NULL, finYear VARCHAR(7) NOT NULL,
  leaveTypeId INT NOT NULL, allocatedLeaves DECIMAL(18,2) NOT NULL DEFAULT 0, createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(),
  modifiedBy BIGINT, modifiedDateTime DATETIME, isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  CONSTRAINT uc_tranLeaveAllocation UNIQUE (userId, finYear, leaveTypeId));
CREATE TABLE IF NOT EXISTS tranLeaveApplication (applicationId INT AUTO_INCREMENT PRIMARY KEY, userId BIGINT NOT NULL, finYear VARCHAR(7),
  leaveTypeId INT NOT NULL, fromDate DATE NOT NULL, toDate DATE NOT NULL, fromDayType VARCHAR(20), toDayType VARCHAR(20), reason LONGTEXT,
  approverComment LONGTEXT, applicationStatus VARCHAR(30), approverId BIGINT, totalLeaveTakenDays DECIMAL(18,2),
  halfFirstDayFromTime TIME, halfFirstDayToTime TIME, halfLastDayFromTime TIME, halfLastDayToTime TIME,
  createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedBy BIGINT, modifiedDateTime DATETIME, isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  KEY ix_tranLeaveApplication_user (userId, fromDate));
-- one row per user of a meeting; the users of one meeting share groupId
CREATE TABLE IF NOT EXISTS tranMeetings (id INT AUTO_INCREMENT PRIMARY KEY, groupId VARCHAR(64) NOT NULL, userId BIGINT NOT NULL, finYear VARCHAR(7),
  fromDate DATE NOT NULL, toDate DATE NOT NULL, isAllDay TINYINT(1) NOT NULL DEFAULT 0, fromTime TIME, toTime TIME, meetingNote LONGTEXT,
  mlocation VARCHAR(500), isEmailSendToPartner TINYINT(1) NOT NULL DEFAULT 0, createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(),
  modifiedBy BIGINT, modifiedDateTime DATETIME, isDeleted TINYINT(1) NOT NULL DEFAULT 0, KEY ix_tranMeetings_group (groupId), KEY ix_tranMeetings_date (fromDate));
-- a user's day: eSSL in/out, timesheet time, their manual adjustments and the day's deductions
CREATE TABLE IF NOT EXISTS tranEsslTimesheetData (esslId BIGINT AUTO_INCREMENT PRIMARY KEY, userId BIGINT NOT NULL, logDate DATE NOT NULL,
  esslFromTime TIME, esslToTime TIME, esslTotalTime TIME,
  esslManulAdjust TINYINT(1) NOT NULL DEFAULT 0, esslManualFromTime TIME, esslManualToTime TIME, esslManualTotalTime TIME, esslManualAdjustReason LONGTEXT,
  tsTotalTime TIME, tsManualAdjust TINYINT(1) NOT NULL DEFAULT 0, tsManualAdjustReason LONGTEXT, tsManulTime TIME, lateMarkTiming TIME,
  esslLateMarkDeduction DECIMAL(18,2) NOT NULL DEFAULT 0, esslEarlyGoiningDeduction DECIMAL(18,2) NOT NULL DEFAULT 0,
  esslTotalHoursNotCompleted DECIMAL(18,2) NOT NULL DEFAULT 0, tsLeaveDeduction DECIMAL(18,2) NOT NULL DEFAULT 0, esslInOutMissing DECIMAL(18,2) NOT NULL DEFAULT 0,
  createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedBy BIGINT, modifiedDateTime DATETIME,
  CONSTRAINT uc_tranEsslTimesheetData_userDay UNIQUE (userId, logDate));

DELIMITER $$

DROP FUNCTION IF EXISTS fn_finYear $$
CREATE FUNCTION fn_finYear(d DATE) RETURNS VARCHAR(7) DETERMINISTIC
RETURN CONCAT(YEAR(d) - (MONTH(d) < 4), '-', RIGHT(YEAR(d) + (MONTH(d) > 3), 2)) $$

-- ---------------------------------------------------------------- leave allocation
DROP PROCEDURE IF EXISTS usp_saveLeaveAllocation $$
CREATE PROCEDURE usp_saveLeaveAllocation(IN data LONGTEXT, IN createdBy BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  INSERT INTO tranLeaveAllocation (userId, finYear, leaveTypeId, allocatedLeaves, createdBy, createdDateTime)
  SELECT j.userId, j.finYear, j.leaveTypeId, IFNULL(j.allocatedLeaves, 0), createdBy, NOW()
    FROM JSON_TABLE(data, '$[*]' COLUMNS (userId BIGINT PATH '$.userId', finYear VARCHAR(7) PATH '$.finYear',
      leaveTypeId INT PATH '$.leaveTypeId', allocatedLeaves DECIMAL(18,2) PATH '$.allocatedLeaves')) j
   WHERE j.userId > 0 AND j.leaveTypeId > 0 AND IFNULL(j.finYear, '') <> ''
  ON DUPLICATE KEY UPDATE allocatedLeaves = VALUES(allocatedLeaves), isDeleted = 0, modifiedBy = createdBy, modifiedDateTime = NOW();
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

-- every user and leave type (narrowed by the filters given): allocated, taken (approved applications) and balance
DROP PROCEDURE IF EXISTS usp_getLeaveAllocation $$
CREATE PROCEDURE usp_getLeaveAllocation(IN finYear VARCHAR(7), IN leaveTypeId VARCHAR(20), IN userId BIGINT, IN userDesignation VARCHAR(100),
  IN createdBy BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT IFNULL(a.leaveAllocationId, 0) AS leaveAllocationId, u.userId, finYear AS finYear, lt.id AS leaveTypeId,
         IFNULL(a.allocatedLeaves, 0) AS allocatedLeaves, IFNULL(t.taken, 0) AS leaveTakenDays,
         IFNULL(a.allocatedLeaves, 0) - IFNULL(t.taken, 0) AS leaveBalance, lt.names AS leaveType, lt.code AS leaveCode,
         u.fullName AS employeeName, u.userDesignation, u.joiningDate, u.gender, a.createdBy, a.createdDateTime, a.modifiedBy, a.modifiedDateTime
    FROM MSTUser u CROSS JOIN MSTLeaveType lt
    LEFT JOIN tranLeaveAllocation a ON a.userId = u.userId AND a.leaveTypeId = lt.id AND a.finYear = finYear AND a.isDeleted = 0
    LEFT JOIN (SELECT la.userId, la.leaveTypeId, SUM(la.totalLeaveTakenDays) AS taken FROM tranLeaveApplication la
                WHERE la.finYear = finYear AND la.isDeleted = 0 AND la.applicationStatus = 'Approved' GROUP BY la.userId, la.leaveTypeId) t
      ON t.userId = u.userId AND t.leaveTypeId = lt.id
   WHERE u.isDeleted = 0 AND lt.isDeleted = 0 AND (IFNULL(userId, 0) = 0 OR u.userId = userId)
     AND (IFNULL(leaveTypeId, '') IN ('', '0') OR lt.id = leaveTypeId)
     AND (IFNULL(userDesignation, '') = '' OR u.userDesignation = userDesignation)
   ORDER BY u.fullName, lt.id;
  SET statusCode = 200;
END $$

-- ---------------------------------------------------------------- leave applications
DROP PROCEDURE IF EXISTS usp_saveLeaveApplication $$
CREATE PROCEDURE usp_saveLeaveApplication(IN id INT, IN userId BIGINT, IN finYear VARCHAR(7), IN leaveTypeId INT, IN fromDate DATETIME, IN toDate DATETIME,
  IN fromDayType VARCHAR(20), IN toDayType VARCHAR(20), IN reason LONGTEXT, IN approverComment LONGTEXT, IN applicationStatus VARCHAR(30),
  IN totalLeaveTakenDays DECIMAL(18,2), IN halfFirstDayFromTime TIME, IN halfFirstDayToTime TIME, IN halfLastDayFromTime TIME, IN halfLastDayToTime TIME,
  IN createdBy BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  DECLARE fy VARCHAR(7) DEFAULT IFNULL(NULLIF(finYear, ''), fn_finYear(fromDate));
  DECLARE st VARCHAR(30) DEFAULT IFNULL(NULLIF(applicationStatus, ''), 'Pending');
  IF IFNULL(id, 0) > 0 THEN
    UPDATE tranLeaveApplication a SET a.userId = userId, a.finYear = fy, a.leaveTypeId = leaveTypeId, a.fromDate = fromDate, a.toDate = toDate,
      a.fromDayType = fromDayType, a.toDayType = toDayType, a.reason = reason, a.approverComment = approverComment, a.applicationStatus = st,
      a.totalLeaveTakenDays = totalLeaveTakenDays, a.halfFirstDayFromTime = halfFirstDayFromTime, a.halfFirstDayToTime = halfFirstDayToTime,
      a.halfLastDayFromTime = halfLastDayFromTime, a.halfLastDayToTime = halfLastDayToTime, a.modifiedBy = createdBy, a.modifiedDateTime = NOW()
     WHERE a.applicationId = id;
  ELSE
    INSERT INTO tranLeaveApplication (userId, finYear, leaveTypeId, fromDate, toDate, fromDayType, toDayType, reason, approverComment, applicationStatus,
      totalLeaveTakenDays, halfFirstDayFromTime, halfFirstDayToTime, halfLastDayFromTime, halfLastDayToTime, createdBy, createdDateTime)
    VALUES (userId, fy, leaveTypeId, fromDate, toDate, fromDayType, toDayType, reason, approverComment, st,
      totalLeaveTakenDays, halfFirstDayFromTime, halfFirstDayToTime, halfLastDayFromTime, halfLastDayToTime, createdBy, NOW());
  END IF;
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

DROP PROCEDURE IF EXISTS usp_getLeaveApplicationList $$
CREATE PROCEDURE usp_getLeaveApplicationList(IN finYear VARCHAR(7), IN leaveTypeId INT, IN userId BIGINT, IN applicationStatus VARCHAR(30),
  IN createdBy BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT a.*, IFNULL(lt.code, lt.names) AS leaveType, u.fullName AS employeeName, IF(a.leaveTypeId = 7, a.totalLeaveTakenDays, 0) AS deductionInput
    FROM tranLeaveApplication a LEFT JOIN MSTLeaveType lt ON lt.id = a.leaveTypeId LEFT JOIN MSTUser u ON u.userId = a.userId
   WHERE a.isDeleted = 0 AND (IFNULL(finYear, '') = '' OR a.finYear = finYear) AND (IFNULL(leaveTypeId, 0) = 0 OR a.leaveTypeId = leaveTypeId)
     AND (IFNULL(userId, 0) = 0 OR a.userId = userId) AND (IFNULL(applicationStatus, '') = '' OR a.applicationStatus = applicationStatus)
   ORDER BY a.fromDate DESC, a.applicationId DESC;
  SET statusCode = 200;
END $$

DROP PROCEDURE IF EXISTS usp_getLeaveEdit $$
CREATE PROCEDURE usp_getLeaveEdit(IN id BIGINT, IN createdBy BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT a.*, IFNULL(lt.code, lt.names) AS leaveType, u.fullName AS employeeName, IF(a.leaveTypeId = 7, a.totalLeaveTakenDays, 0) AS deductionInput
    FROM tranLeaveApplication a LEFT JOIN MSTLeaveType lt ON lt.id = a.leaveTypeId LEFT JOIN MSTUser u ON u.userId = a.userId
   WHERE a.applicationId = id;
  SET statusCode = 200;
END $$

DROP PROCEDURE IF EXISTS usp_updateLeaveApplicationStatus $$
CREATE PROCEDURE usp_updateLeaveApplicationStatus(IN leaveapplicationId INT, IN status VARCHAR(30), IN userId BIGINT, IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM tranLeaveApplication a WHERE a.applicationId = leaveapplicationId AND a.isDeleted = 0) THEN
    SET statusCode = 404, errorMsg = 'no such application', displayMsg = 'Leave application not found';
  ELSE
    UPDATE tranLeaveApplication a SET a.applicationStatus = status, a.approverId = createdBy, a.modifiedBy = createdBy, a.modifiedDateTime = NOW()
     WHERE a.applicationId = leaveapplicationId;
    SET statusCode = 200, displayMsg = 'Updated Successfully';
  END IF;
END $$

-- applications of the month shown on the muster (all but rejected or cancelled ones)
DROP PROCEDURE IF EXISTS usp_getMusterLeaveApplicationData $$
CREATE PROCEDURE usp_getMusterLeaveApplicationData(IN month INT, IN year INT, IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  DECLARE d1 DATE DEFAULT MAKEDATE(year, 1) + INTERVAL (month - 1) MONTH;
  SELECT a.*, IFNULL(lt.code, lt.names) AS leaveType, u.fullName AS employeeName
    FROM tranLeaveApplication a LEFT JOIN MSTLeaveType lt ON lt.id = a.leaveTypeId JOIN MSTUser u ON u.userId = a.userId
   WHERE a.isDeleted = 0 AND IFNULL(a.applicationStatus, '') NOT IN ('Rejected', 'Cancelled') AND a.fromDate <= LAST_DAY(d1) AND a.toDate >= d1
   ORDER BY u.fullName, a.fromDate;
  SET statusCode = 200;
END $$

-- ---------------------------------------------------------------- meetings
-- one row for each of userIds ("3,4"), under groupId (a new one when empty; a given one is replaced)
DROP PROCEDURE IF EXISTS usp_saveMeeting $$
CREATE PROCEDURE usp_saveMeeting(IN fromDate DATETIME, IN toDate DATETIME, IN isAllDay TINYINT(1), IN fromTime TIME, IN toTime TIME, IN meetingNote LONGTEXT,
  IN userIds LONGTEXT, IN mlocation VARCHAR(500), IN groupId VARCHAR(64), IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  DECLARE g VARCHAR(64) DEFAULT IFNULL(NULLIF(TRIM(groupId), ''), UUID());
  DECLARE ids LONGTEXT DEFAULT TRIM(IFNULL(userIds, ''));
  DELETE FROM tranMeetings WHERE tranMeetings.groupId = g;
  INSERT INTO tranMeetings (groupId, userId, finYear, fromDate, toDate, isAllDay, fromTime, toTime, meetingNote, mlocation, createdBy, createdDateTime)
  SELECT g, j.uid, fn_finYear(fromDate), fromDate, IFNULL(toDate, fromDate), IFNULL(isAllDay, 0), fromTime, toTime, meetingNote, mlocation, createdBy, NOW()
    FROM JSON_TABLE(IF(ids LIKE '[%', ids, CONCAT('[', ids, ']')), '$[*]' COLUMNS (uid BIGINT PATH '$')) j WHERE j.uid > 0;
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

-- one row per meeting (group): its users and their names; userId ('' or 0: all), fromDate, toDate ('': open) as text
DROP PROCEDURE IF EXISTS usp_getMeetingListGroupBy $$
CREATE PROCEDURE usp_getMeetingListGroupBy(IN userId VARCHAR(50), IN fromDate VARCHAR(50), IN toDate VARCHAR(50), IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  DECLARE u1 BIGINT DEFAULT IFNULL(NULLIF(TRIM(userId), ''), 0);
  DECLARE d1 DATE DEFAULT DATE(NULLIF(TRIM(fromDate), ''));
  DECLARE d2 DATE DEFAULT DATE(NULLIF(TRIM(toDate), ''));
  SELECT MIN(m.id) AS meetingId, m.groupId, MAX(m.finYear) AS finYear, MIN(m.fromDate) AS fromDate, MAX(m.toDate) AS toDate, MAX(m.isAllDay) AS isAllDay,
         MIN(m.fromTime) AS fromTime, MAX(m.toTime) AS toTime, MAX(m.meetingNote) AS meetingNote, MAX(m.mlocation) AS mlocation,
         GROUP_CONCAT(m.userId ORDER BY m.userId) AS userIds, GROUP_CONCAT(u.fullName ORDER BY m.userId SEPARATOR ', ') AS employeeName,
         IF(MAX(m.isAllDay) = 1, 'All Day', CONCAT(TIME_FORMAT(MIN(m.fromTime), '%H:%i'), ' - ', TIME_FORMAT(MAX(m.toTime), '%H:%i'))) AS meetingTime,
         MIN(m.createdBy) AS createdBy, MIN(m.createdDateTime) AS createdDateTime
    FROM tranMeetings m LEFT JOIN MSTUser u ON u.userId = m.userId
   WHERE m.isDeleted = 0 AND (d1 IS NULL OR m.toDate >= d1) AND (d2 IS NULL OR m.fromDate <= d2)
     AND (u1 = 0 OR m.groupId IN (SELECT x.groupId FROM tranMeetings x WHERE x.userId = u1))
   GROUP BY m.groupId ORDER BY MIN(m.fromDate) DESC, MIN(m.id) DESC;
  SET statusCode = 200;
END $$

DROP PROCEDURE IF EXISTS usp_getMeetingList $$
CREATE PROCEDURE usp_getMeetingList(IN userId VARCHAR(50), IN fromDate VARCHAR(50), IN toDate VARCHAR(50), IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  DECLARE u1 BIGINT DEFAULT IFNULL(NULLIF(TRIM(userId), ''), 0);
  DECLARE d1 DATE DEFAULT DATE(NULLIF(TRIM(fromDate), ''));
  DECLARE d2 DATE DEFAULT DATE(NULLIF(TRIM(toDate), ''));
  SELECT m.id AS meetingId, m.*, u.fullName AS employeeName,
         IF(m.isAllDay = 1, 'All Day', CONCAT(TIME_FORMAT(m.fromTime, '%H:%i'), ' - ', TIME_FORMAT(m.toTime, '%H:%i'))) AS meetingTime
    FROM tranMeetings m LEFT JOIN MSTUser u ON u.userId = m.userId
   WHERE m.isDeleted = 0 AND (u1 = 0 OR m.userId = u1) AND (d1 IS NULL OR m.toDate >= d1) AND (d2 IS NULL OR m.fromDate <= d2)
   ORDER BY m.fromDate DESC, m.id DESC;
  SET statusCode = 200;
END $$

DROP PROCEDURE IF EXISTS usp_getMeetingFromToList $$
CREATE PROCEDURE usp_getMeetingFromToList(IN fromDate DATETIME, IN toDate DATETIME, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT m.id AS meetingId, m.*, u.fullName AS employeeName
    FROM tranMeetings m JOIN MSTUser u ON u.userId = m.userId
   WHERE m.isDeleted = 0 AND m.fromDate <= DATE(toDate) AND m.toDate >= DATE(fromDate)
   ORDER BY u.fullName, m.fromDate;
  SET statusCode = 200;
END $$

-- ---------------------------------------------------------------- attendance
-- the timesheet import: [{employeeName (the user's fullName), logDate, totalTime ("hh:mm" or hours)}]
DROP PROCEDURE IF EXISTS usp_importTimesheetData $$
CREATE PROCEDURE usp_importTimesheetData(IN data LONGTEXT, IN createdBy BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  INSERT INTO tranEsslTimesheetData (userId, logDate, tsTotalTime, createdBy, createdDateTime)
  SELECT u.userId, DATE(j.logDate), IF(j.totalTime LIKE '%:%', CAST(j.totalTime AS TIME), SEC_TO_TIME(ROUND(j.totalTime * 3600))), createdBy, NOW()
    FROM JSON_TABLE(data, '$[*]' COLUMNS (employeeName VARCHAR(200) PATH '$.employeeName', logDate VARCHAR(40) PATH '$.logDate',
      totalTime VARCHAR(20) PATH '$.totalTime')) j
    JOIN MSTUser u ON u.fullName = TRIM(j.employeeName) AND u.isDeleted = 0
   WHERE DATE(j.logDate) IS NOT NULL
  ON DUPLICATE KEY UPDATE tsTotalTime = VALUES(tsTotalTime), modifiedBy = createdBy, modifiedDateTime = NOW();
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

DROP PROCEDURE IF EXISTS usp_getManualAdjustAttendanceList $$
CREATE PROCEDURE usp_getManualAdjustAttendanceList(IN Year VARCHAR(10), IN month INT, IN userId BIGINT, IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT t.*, u.fullName AS employeeName, u.isEsslDeductionApplicable, u.teamType, u.userDesignation
    FROM tranEsslTimesheetData t JOIN MSTUser u ON u.userId = t.userId
   WHERE YEAR(t.logDate) = Year AND MONTH(t.logDate) = month AND (IFNULL(userId, 0) = 0 OR t.userId = userId)
   ORDER BY u.fullName, t.logDate;
  SET statusCode = 200;
END $$

DROP PROCEDURE IF EXISTS usp_getManualAdjustAttendance $$
CREATE PROCEDURE usp_getManualAdjustAttendance(IN logDate DATETIME, IN userId BIGINT, IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT t.*, u.fullName AS employeeName
    FROM tranEsslTimesheetData t JOIN MSTUser u ON u.userId = t.userId WHERE t.userId = userId AND t.logDate = DATE(logDate);
  SET statusCode = 200;
END $$

DROP PROCEDURE IF EXISTS usp_saveManualAdjustAttendance $$
CREATE PROCEDURE usp_saveManualAdjustAttendance(IN logDate DATETIME, IN userId BIGINT, IN esslManualFromTime TIME, IN esslManualToTime TIME,
  IN esslManualTotalTime TIME, IN esslManualAdjustReason LONGTEXT, IN tsManulTime TIME, IN tsManualAdjustReason LONGTEXT,
  IN esslManulAdjust TINYINT(1), IN tsManualAdjust TINYINT(1), IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  INSERT INTO tranEsslTimesheetData (userId, logDate, esslManulAdjust, esslManualFromTime, esslManualToTime, esslManualTotalTime, esslManualAdjustReason,
    tsManualAdjust, tsManulTime, tsManualAdjustReason, createdBy, createdDateTime)
  VALUES (userId, DATE(logDate), IFNULL(esslManulAdjust, 0), esslManualFromTime, esslManualToTime,
    IFNULL(esslManualTotalTime, TIMEDIFF(esslManualToTime, esslManualFromTime)), esslManualAdjustReason,
    IFNULL(tsManualAdjust, 0), tsManulTime, tsManualAdjustReason, createdBy, NOW())
  ON DUPLICATE KEY UPDATE esslManulAdjust = VALUES(esslManulAdjust), esslManualFromTime = VALUES(esslManualFromTime),
    esslManualToTime = VALUES(esslManualToTime), esslManualTotalTime = VALUES(esslManualTotalTime), esslManualAdjustReason = VALUES(esslManualAdjustReason),
    tsManualAdjust = VALUES(tsManualAdjust), tsManulTime = VALUES(tsManulTime), tsManualAdjustReason = VALUES(tsManualAdjustReason),
    modifiedBy = createdBy, modifiedDateTime = NOW();
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

-- ---------------------------------------------------------------- muster
-- a row for each user (not deleted, joined by the month's end, not gone before it) and each day of the month;
-- the days are kept as rows so that the deduction runs can update them by esslId
DROP PROCEDURE IF EXISTS usp_getMusterData $$
CREATE PROCEDURE usp_getMusterData(IN month INT, IN year INT, IN createdBy BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  DECLARE d1 DATE DEFAULT MAKEDATE(year, 1) + INTERVAL (month - 1) MONTH;
  DECLARE d2 DATE DEFAULT LAST_DAY(d1);
  INSERT IGNORE INTO tranEsslTimesheetData (userId, logDate, createdBy, createdDateTime)
  WITH RECURSIVE days AS (SELECT d1 AS dt UNION ALL SELECT dt + INTERVAL 1 DAY FROM days WHERE dt < d2)
  SELECT u.userId, days.dt, IFNULL(createdBy, 0), NOW() FROM MSTUser u CROSS JOIN days
   WHERE u.isDeleted = 0 AND (u.joiningDate IS NULL OR DATE(u.joiningDate) <= d2) AND (u.resignDate IS NULL OR u.resignDate < '1901-01-01' OR u.resignDate >= d1);
  SELECT t.*, YEAR(t.logDate) AS Year, MONTH(t.logDate) AS month, u.fullName AS employeeName, u.isEsslDeductionApplicable, u.joiningDate,
         u.userDesignation, u.teamType
    FROM tranEsslTimesheetData t JOIN MSTUser u ON u.userId = t.userId
   WHERE t.logDate BETWEEN d1 AND d2 AND u.isDeleted = 0 AND (u.joiningDate IS NULL OR DATE(u.joiningDate) <= d2)
     AND (u.resignDate IS NULL OR u.resignDate < '1901-01-01' OR u.resignDate >= d1)
   ORDER BY u.fullName, u.userId, t.logDate;
  SET statusCode = 200;
END $$

-- a user's deductions summed from fromyear to toYear (years: the financial years' April to March; or dates)
DROP PROCEDURE IF EXISTS usp_getESSLUserSpecificDeductions $$
CREATE PROCEDURE usp_getESSLUserSpecificDeductions(IN id BIGINT, IN fromyear VARCHAR(30), IN toYear VARCHAR(30), IN createdBy BIGINT)
BEGIN
  DECLARE d1 DATE DEFAULT IF(LENGTH(TRIM(fromyear)) = 4, CONCAT(TRIM(fromyear), '-04-01'), DATE(fromyear));
  DECLARE d2 DATE DEFAULT IF(LENGTH(TRIM(toYear)) = 4, CONCAT(TRIM(toYear), '-03-31'), DATE(toYear));
  SELECT id AS userId, IFNULL(SUM(t.tsLeaveDeduction), 0) AS tsLeaveDeduction, IFNULL(SUM(t.esslEarlyGoiningDeduction), 0) AS esslEarlyGoiningDeduction,
         IFNULL(SUM(t.esslLateMarkDeduction), 0) AS esslLateMarkDeduction, IFNULL(SUM(t.esslTotalHoursNotCompleted), 0) AS esslTotalHoursNotCompleted,
         IFNULL(SUM(t.esslInOutMissing), 0) AS esslInOutMissing
    FROM tranEsslTimesheetData t WHERE t.userId = id AND t.logDate BETWEEN d1 AND d2;
END $$

DELIMITER ;
