-- DorneDex (MariaDB): users, roles, menus and rights, login history, the masters; their procedures and seed.
-- Re-runnable. Columns are named as the model properties the data layer maps them into.

CREATE TABLE IF NOT EXISTS MSTRoles (roleId INT AUTO_INCREMENT PRIMARY KEY, roleName VARCHAR(100) NOT NULL, roleType VARCHAR(100));
CREATE TABLE IF NOT EXISTS MSTMenus (menuId INT AUTO_INCREMENT PRIMARY KEY, menuName VARCHAR(100), parentOrderBy INT, subMenuOrderBy INT,
  subMenuName VARCHAR(100), urlpath VARCHAR(200), parentIcon VARCHAR(100), childIcon VARCHAR(100));
CREATE TABLE IF NOT EXISTS MSTRoleRights (roleId INT NOT NULL, menuId INT NOT NULL, PRIMARY KEY (roleId, menuId));
CREATE TABLE IF NOT EXISTS MSTUser (userId BIGINT AUTO_INCREMENT PRIMARY KEY, username VARCHAR(100), passwords VARCHAR(200), fullName VARCHAR(200),
  mobileno VARCHAR(50), emailId VARCHAR(200), roleId INT, gender VARCHAR(20), loginDetailsAdded TINYINT(1) NOT NULL DEFAULT 0,
  loginActive TINYINT(1) NOT NULL DEFAULT 1, additionalLeaveApprover VARCHAR(200), userDesignation VARCHAR(100), isTimesheetApplicable TINYINT(1),
  intimationPartner VARCHAR(200), joiningDate DATETIME, teamType VARCHAR(100), isEsslDeductionApplicable TINYINT(1) NOT NULL DEFAULT 0,
  resignDate DATETIME, dobDate DATETIME, createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedBy BIGINT, modifiedDateTime DATETIME,
  isDeleted TINYINT(1) NOT NULL DEFAULT 0, deletedBy BIGINT, deletedDateTime DATETIME, CONSTRAINT uc_emailId UNIQUE (emailId)) AUTO_INCREMENT = 11;
CREATE TABLE IF NOT EXISTS tranLoginHistory (id BIGINT AUTO_INCREMENT PRIMARY KEY, userId BIGINT NOT NULL, ipAddress VARCHAR(100),
  loginDate DATETIME NOT NULL DEFAULT NOW(), KEY ix_tranLoginHistory_user (userId));

-- the masters: every one has id, its own columns, who made/changed/deleted it (deletion only marks isDeleted)
CREATE TABLE IF NOT EXISTS MSTInvoiceTypes (id INT AUTO_INCREMENT PRIMARY KEY, names VARCHAR(200) NOT NULL, typeFor VARCHAR(200),
  createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedBy BIGINT, modifiedDateTime DATETIME, isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  deletedBy BIGINT, deletedDateTime DATETIME, CONSTRAINT uc_MSTInvoiceTypes_InvoiceTypes UNIQUE (names));
CREATE TABLE IF NOT EXISTS MSTEmailAccounts (id INT AUTO_INCREMENT PRIMARY KEY, emailId VARCHAR(200) NOT NULL, passwords VARCHAR(200), host VARCHAR(200),
  sendingPort VARCHAR(10), eableSSL TINYINT(1) NOT NULL DEFAULT 0, isActive TINYINT(1) NOT NULL DEFAULT 1, isDefault TINYINT(1) NOT NULL DEFAULT 0,
  createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedBy BIGINT, modifiedDateTime DATETIME, isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  deletedBy BIGINT, deletedDateTime DATETIME, CONSTRAINT uc_MSTEmailAccounts_emailId UNIQUE (emailId));
CREATE TABLE IF NOT EXISTS MSTClient (id INT AUTO_INCREMENT PRIMARY KEY, names VARCHAR(300) NOT NULL, addresss TEXT, emailIds TEXT, kindAttnName VARCHAR(200),
  giftCityAddress TEXT, gstNo VARCHAR(50),
  createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedBy BIGINT, modifiedDateTime DATETIME, isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  deletedBy BIGINT, deletedDateTime DATETIME, CONSTRAINT uc_MSTClient_ClientName UNIQUE (names));
CREATE TABLE IF NOT EXISTS MSTPartners (id INT AUTO_INCREMENT PRIMARY KEY, names VARCHAR(200) NOT NULL, designation VARCHAR(200), emailIds TEXT,
  code VARCHAR(20) NOT NULL, displayDesignation VARCHAR(200), displayDesignationPrefix VARCHAR(100),
  createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedBy BIGINT, modifiedDateTime DATETIME, isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  deletedBy BIGINT, deletedDateTime DATETIME, CONSTRAINT uc_MSTPartners_PartnerNames UNIQUE (names), CONSTRAINT uc_MSTPartners_PartnerPrefix UNIQUE (code));
CREATE TABLE IF NOT EXISTS MSTCurrency (id INT AUTO_INCREMENT PRIMARY KEY, names VARCHAR(100) NOT NULL, code VARCHAR(20) NOT NULL, symbol VARCHAR(20),
  createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedBy BIGINT, modifiedDateTime DATETIME, isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  deletedBy BIGINT, deletedDateTime DATETIME, CONSTRAINT uc_MSTCurrency_CurrencyCode UNIQUE (code), CONSTRAINT uc_MSTCurrency_CurrencyName UNIQUE (names));
CREATE TABLE IF NOT EXISTS MSTInputFormat (id INT AUTO_INCREMENT PRIMARY KEY, names VARCHAR(200) NOT NULL, textInput LONGTEXT,
  createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedBy BIGINT, modifiedDateTime DATETIME, isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  deletedBy BIGINT, deletedDateTime DATETIME, CONSTRAINT uc_MSTInputFormat_InvoiceTypes UNIQUE (names));
CREATE TABLE IF NOT EXISTS MSTLeaveType (id INT AUTO_INCREMENT PRIMARY KEY, names VARCHAR(100) NOT NULL, code VARCHAR(20),
  createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedBy BIGINT, modifiedDateTime DATETIME, isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  deletedBy BIGINT, deletedDateTime DATETIME, CONSTRAINT uc_MSTLeaveType_LeaveType UNIQUE (names));
CREATE TABLE IF NOT EXISTS MSTHoliday (id INT AUTO_INCREMENT PRIMARY KEY, names VARCHAR(200) NOT NULL, holidayDate DATETIME NOT NULL, finYear VARCHAR(7),
  holidayType VARCHAR(100),
  createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedBy BIGINT, modifiedDateTime DATETIME, isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  deletedBy BIGINT, deletedDateTime DATETIME);

DELIMITER $$

-- ---------------------------------------------------------------- account
DROP PROCEDURE IF EXISTS usp_LoginStatus $$
CREATE PROCEDURE usp_LoginStatus(IN username VARCHAR(100), IN password VARCHAR(200), IN ipAddress VARCHAR(100),
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  DECLARE v_userId BIGINT DEFAULT NULL;
  SELECT u.userId INTO v_userId FROM MSTUser u
   WHERE u.username = username AND BINARY u.passwords = BINARY password AND u.loginActive = 1 AND u.isDeleted = 0 LIMIT 1;
  IF v_userId IS NOT NULL THEN
    INSERT INTO tranLoginHistory (userId, ipAddress, loginDate) VALUES (v_userId, ipAddress, NOW());
  END IF;
  SET statusCode = 200, displayMsg = IF(v_userId IS NULL, 'Invalid username or password', 'Loged In Successfully');
  SELECT u.userId, u.roleId, r.roleName, ipAddress AS ipAddress, NOW() + INTERVAL 1 DAY AS expierdDateTime, NOW() AS createdDateTime
    FROM MSTUser u LEFT JOIN MSTRoles r ON r.roleId = u.roleId WHERE u.userId = v_userId;
END $$

DROP PROCEDURE IF EXISTS usp_getUserRights $$
CREATE PROCEDURE usp_getUserRights(IN userid BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SET statusCode = 200;
  SELECT u.userId, u.username, u.fullName, u.emailId, u.mobileno, u.roleId, r.roleName,
         (SELECT h.ipAddress FROM tranLoginHistory h WHERE h.userId = u.userId ORDER BY h.id DESC LIMIT 1) AS ip,
         (SELECT MAX(h.loginDate) FROM tranLoginHistory h WHERE h.userId = u.userId) AS lastLoginDate,
         (r.roleName = 'Admin' OR EXISTS (SELECT 1 FROM MSTUser a WHERE a.isDeleted = 0
            AND FIND_IN_SET(u.userId, REPLACE(a.additionalLeaveApprover, ' ', '')) > 0)) AS isLeaveApprover
    FROM MSTUser u LEFT JOIN MSTRoles r ON r.roleId = u.roleId WHERE u.userId = userid AND u.isDeleted = 0;
  SELECT m.menuName, m.parentOrderBy, m.subMenuOrderBy, m.subMenuName, m.urlpath, m.parentIcon, m.childIcon
    FROM MSTUser u JOIN MSTRoleRights rr ON rr.roleId = u.roleId JOIN MSTMenus m ON m.menuId = rr.menuId
   WHERE u.userId = userid ORDER BY m.parentOrderBy, m.subMenuOrderBy;
END $$

DROP PROCEDURE IF EXISTS usp_getUserLoginHistory $$
CREATE PROCEDURE usp_getUserLoginHistory(IN userid BIGINT)
BEGIN
  SELECT h.userId, DATE_FORMAT(h.loginDate, '%Y-%m-%d %H:%i:%s') AS loginDate, h.ipAddress
    FROM tranLoginHistory h WHERE h.userId = userid ORDER BY h.id DESC LIMIT 100;
END $$

DROP PROCEDURE IF EXISTS usp_getEditUserDetails $$
CREATE PROCEDURE usp_getEditUserDetails(IN userid BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SET statusCode = 200;
  SELECT u.*, r.roleName FROM MSTUser u LEFT JOIN MSTRoles r ON r.roleId = u.roleId
   WHERE u.userId = userid AND u.isDeleted = 0;
END $$

-- refuses a wrong old password through its output message
DROP PROCEDURE IF EXISTS usp_updateUserPassword $$
CREATE PROCEDURE usp_updateUserPassword(IN oldpass VARCHAR(200), IN passwords VARCHAR(200), IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  IF EXISTS (SELECT 1 FROM MSTUser u WHERE u.userId = createdBy AND u.isDeleted = 0 AND BINARY u.passwords = BINARY oldpass) THEN
    UPDATE MSTUser u SET u.passwords = passwords, u.modifiedBy = createdBy, u.modifiedDateTime = NOW() WHERE u.userId = createdBy;
    SET statusCode = 200, displayMsg = 'Password changed successfully';
  ELSE
    SET statusCode = 400, errorMsg = 'wrong old password', displayMsg = 'Old password is incorrect';
  END IF;
END $$

-- ---------------------------------------------------------------- masters: save (id 0 adds, another id changes that row)
DROP PROCEDURE IF EXISTS usp_saveInvoiceTypes $$
CREATE PROCEDURE usp_saveInvoiceTypes(IN id INT, IN names VARCHAR(200), IN typeFor VARCHAR(200), IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  IF IFNULL(id, 0) = 0 THEN
    INSERT INTO MSTInvoiceTypes (names, typeFor, createdBy) VALUES (names, typeFor, createdBy);
  ELSE
    UPDATE MSTInvoiceTypes t SET t.names = names, t.typeFor = typeFor, t.modifiedBy = createdBy, t.modifiedDateTime = NOW() WHERE t.id = id;
  END IF;
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

DROP PROCEDURE IF EXISTS usp_saveEmailAccount $$
CREATE PROCEDURE usp_saveEmailAccount(IN id INT, IN emailId VARCHAR(200), IN passwords VARCHAR(200), IN host VARCHAR(200), IN sendingPort VARCHAR(10),
  IN eableSSL TINYINT(1), IN isActive TINYINT(1), IN isDefault TINYINT(1), IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  IF IFNULL(id, 0) = 0 THEN
    INSERT INTO MSTEmailAccounts (emailId, passwords, host, sendingPort, eableSSL, isActive, isDefault, createdBy)
    VALUES (emailId, passwords, host, sendingPort, IFNULL(eableSSL, 0), IFNULL(isActive, 0), IFNULL(isDefault, 0), createdBy);
  ELSE
    UPDATE MSTEmailAccounts t SET t.emailId = emailId, t.passwords = passwords, t.host = host, t.sendingPort = sendingPort,
      t.eableSSL = IFNULL(eableSSL, 0), t.isActive = IFNULL(isActive, 0), t.isDefault = IFNULL(isDefault, 0),
      t.modifiedBy = createdBy, t.modifiedDateTime = NOW() WHERE t.id = id;
  END IF;
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

DROP PROCEDURE IF EXISTS usp_saveClient $$
CREATE PROCEDURE usp_saveClient(IN id INT, IN names VARCHAR(300), IN addressss TEXT, IN emailIds TEXT, IN giftCityAddress TEXT, IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  IF IFNULL(id, 0) = 0 THEN
    INSERT INTO MSTClient (names, addresss, emailIds, giftCityAddress, createdBy) VALUES (names, addressss, emailIds, giftCityAddress, createdBy);
  ELSE
    UPDATE MSTClient t SET t.names = names, t.addresss = addressss, t.emailIds = emailIds, t.giftCityAddress = giftCityAddress,
      t.modifiedBy = createdBy, t.modifiedDateTime = NOW() WHERE t.id = id;
  END IF;
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

DROP PROCEDURE IF EXISTS usp_savePartners $$
CREATE PROCEDURE usp_savePartners(IN id INT, IN names VARCHAR(200), IN designation VARCHAR(200), IN emailIds TEXT, IN code VARCHAR(20),
  IN displayDesignation VARCHAR(200), IN displayDesignationPrefix VARCHAR(100), IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  IF IFNULL(id, 0) = 0 THEN
    INSERT INTO MSTPartners (names, designation, emailIds, code, displayDesignation, displayDesignationPrefix, createdBy)
    VALUES (names, designation, emailIds, code, displayDesignation, displayDesignationPrefix, createdBy);
  ELSE
    UPDATE MSTPartners t SET t.names = names, t.designation = designation, t.emailIds = emailIds, t.code = code,
      t.displayDesignation = displayDesignation, t.displayDesignationPrefix = displayDesignationPrefix,
      t.modifiedBy = createdBy, t.modifiedDateTime = NOW() WHERE t.id = id;
  END IF;
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

DROP PROCEDURE IF EXISTS usp_saveCurrency $$
CREATE PROCEDURE usp_saveCurrency(IN id INT, IN names VARCHAR(100), IN code VARCHAR(20), IN sysmbol VARCHAR(20), IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  IF IFNULL(id, 0) = 0 THEN
    INSERT INTO MSTCurrency (names, code, symbol, createdBy) VALUES (names, code, sysmbol, createdBy);
  ELSE
    UPDATE MSTCurrency t SET t.names = names, t.code = code, t.symbol = sysmbol, t.modifiedBy = createdBy, t.modifiedDateTime = NOW() WHERE t.id = id;
  END IF;
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

-- an empty password keeps the stored one (the lists and the edit don't hand it out)
DROP PROCEDURE IF EXISTS usp_saveUser $$
CREATE PROCEDURE usp_saveUser(IN userId BIGINT, IN emailId VARCHAR(200), IN fullName VARCHAR(200), IN gender VARCHAR(20), IN loginActive TINYINT(1),
  IN mobileno VARCHAR(50), IN passwords VARCHAR(200), IN roleId INT, IN username VARCHAR(100), IN loginDetailsAdded TINYINT(1),
  IN additionalLeaveApprover VARCHAR(200), IN userDesignation VARCHAR(100), IN isTimesheetApplicable TINYINT(1), IN intimationPartner VARCHAR(200),
  IN joiningDate DATETIME, IN teamType VARCHAR(100), IN isEsslDeductionApplicable TINYINT(1), IN resignDate DATETIME, IN dobDate DATETIME,
  IN createdBy BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  IF IFNULL(userId, 0) = 0 THEN
    INSERT INTO MSTUser (username, passwords, fullName, mobileno, emailId, roleId, gender, loginDetailsAdded, loginActive, additionalLeaveApprover,
      userDesignation, isTimesheetApplicable, intimationPartner, joiningDate, teamType, isEsslDeductionApplicable, resignDate, dobDate, createdBy)
    VALUES (username, passwords, fullName, mobileno, emailId, roleId, gender, IFNULL(loginDetailsAdded, 0), IFNULL(loginActive, 0), additionalLeaveApprover,
      userDesignation, isTimesheetApplicable, intimationPartner, joiningDate, teamType, IFNULL(isEsslDeductionApplicable, 0), resignDate, dobDate, createdBy);
  ELSE
    UPDATE MSTUser t SET t.username = username, t.passwords = IF(IFNULL(passwords, '') = '', t.passwords, passwords), t.fullName = fullName,
      t.mobileno = mobileno, t.emailId = emailId, t.roleId = roleId, t.gender = gender, t.loginDetailsAdded = IFNULL(loginDetailsAdded, 0),
      t.loginActive = IFNULL(loginActive, 0), t.additionalLeaveApprover = additionalLeaveApprover, t.userDesignation = userDesignation,
      t.isTimesheetApplicable = isTimesheetApplicable, t.intimationPartner = intimationPartner, t.joiningDate = joiningDate, t.teamType = teamType,
      t.isEsslDeductionApplicable = IFNULL(isEsslDeductionApplicable, 0), t.resignDate = resignDate, t.dobDate = dobDate,
      t.modifiedBy = createdBy, t.modifiedDateTime = NOW() WHERE t.userId = userId;
  END IF;
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

DROP PROCEDURE IF EXISTS usp_saveInputFormat $$
CREATE PROCEDURE usp_saveInputFormat(IN id INT, IN names VARCHAR(200), IN textInput LONGTEXT, IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  IF IFNULL(id, 0) = 0 THEN
    INSERT INTO MSTInputFormat (names, textInput, createdBy) VALUES (names, textInput, createdBy);
  ELSE
    UPDATE MSTInputFormat t SET t.names = names, t.textInput = textInput, t.modifiedBy = createdBy, t.modifiedDateTime = NOW() WHERE t.id = id;
  END IF;
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

DROP PROCEDURE IF EXISTS usp_saveLeaveType $$
CREATE PROCEDURE usp_saveLeaveType(IN id INT, IN names VARCHAR(100), IN code VARCHAR(20), IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  IF IFNULL(id, 0) = 0 THEN
    INSERT INTO MSTLeaveType (names, code, createdBy) VALUES (names, code, createdBy);
  ELSE
    UPDATE MSTLeaveType t SET t.names = names, t.code = code, t.modifiedBy = createdBy, t.modifiedDateTime = NOW() WHERE t.id = id;
  END IF;
  SET statusCode = 200, displayMsg = 'Saved Successfully';
END $$

-- one holiday a day: another on a taken date is refused through the output message SaveHoliday reads
DROP PROCEDURE IF EXISTS usp_saveHoliday $$
CREATE PROCEDURE usp_saveHoliday(IN id INT, IN names VARCHAR(200), IN holidayDate DATETIME, IN finYear VARCHAR(7), IN holidayType VARCHAR(100),
  IN createdBy BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SET statusCode = 200;
  IF EXISTS (SELECT 1 FROM MSTHoliday t WHERE t.isDeleted = 0 AND DATE(t.holidayDate) = DATE(holidayDate) AND t.id <> IFNULL(id, 0)) THEN
    SET errorMsg = 'exists error', displayMsg = 'Holiday already exists on this date, please try with other date';
  ELSEIF IFNULL(id, 0) = 0 THEN
    INSERT INTO MSTHoliday (names, holidayDate, finYear, holidayType, createdBy) VALUES (names, holidayDate, finYear, holidayType, createdBy);
    SET displayMsg = 'Saved Successfully';
  ELSE
    UPDATE MSTHoliday t SET t.names = names, t.holidayDate = holidayDate, t.finYear = finYear, t.holidayType = holidayType,
      t.modifiedBy = createdBy, t.modifiedDateTime = NOW() WHERE t.id = id;
    SET displayMsg = 'Saved Successfully';
  END IF;
END $$

-- ---------------------------------------------------------------- masters: get, delete, other lists
-- the master by any of its names (mastersShotNames.masteres) -> its canonical name
DROP FUNCTION IF EXISTS fn_masterKey $$
CREATE FUNCTION fn_masterKey(m VARCHAR(100)) RETURNS VARCHAR(20) DETERMINISTIC
RETURN CASE
  WHEN m IN ('invoice', 'invoiceMaster', 'INVTYP') THEN 'invoice'
  WHEN m IN ('email', 'emailAccMaster', 'EMLACC', 'MSTEmailAccount', 'emailAccountMaster') THEN 'email'
  WHEN m IN ('client', 'clientMaster', 'CLMD') THEN 'client'
  WHEN m IN ('partner', 'partnerMaster', 'PRTMD') THEN 'partner'
  WHEN m IN ('currency', 'currencyMaster', 'CURSTP') THEN 'currency'
  WHEN m IN ('user', 'userMaster', 'USESTP', 'MSTUser') THEN 'user'
  WHEN m IN ('inputFormat', 'formatMaster', 'FORMTYP', 'MSTInputFormats') THEN 'format'
  WHEN m IN ('leaveType', 'LEATYP', 'leaveTypeMaster') THEN 'leaveType'
  WHEN m IN ('holiday', 'holidayMaster', 'HOLDTY', 'MSTHoliday') THEN 'holiday'
  ELSE m END $$

-- a caller's "where ..."/"order by ..." snippet (T-SQL) as a MariaDB clause
DROP FUNCTION IF EXISTS fn_sqlClause $$
CREATE FUNCTION fn_sqlClause(s LONGTEXT, kw VARCHAR(20)) RETURNS LONGTEXT DETERMINISTIC
BEGIN
  SET s = TRIM(IFNULL(s, ''));
  SET s = REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(s, 'datepart(mm,', 'MONTH('), 'datepart(month,', 'MONTH('),
          'datepart(year,', 'YEAR('), 'datepart(yy,', 'YEAR('), 'ISNULL(', 'IFNULL('), 'getdate()', 'NOW()'),
          'datepart(dd,', 'DAY(');
  IF s = '' OR s LIKE CONCAT(kw, ' %') THEN RETURN s; END IF;
  IF s LIKE 'and %' THEN RETURN CONCAT('where 1=1 ', s); END IF;
  RETURN CONCAT(kw, ' ', s);
END $$

-- rows of one master with the caller's whereClause ("where ..." T-SQL) and orderBy ("col asc"); deleted rows only with loadAllData
DROP PROCEDURE IF EXISTS usp_getMasters $$
CREATE PROCEDURE usp_getMasters(IN marterName VARCHAR(100), IN orderBy LONGTEXT, IN whereClause LONGTEXT, IN loadAllData TINYINT(1),
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  DECLARE k VARCHAR(20) DEFAULT fn_masterKey(marterName);
  DECLARE src TEXT;
  DECLARE w LONGTEXT DEFAULT fn_sqlClause(whereClause, 'where');
  DECLARE o LONGTEXT DEFAULT fn_sqlClause(orderBy, 'order by');
  SET src = CASE k
    WHEN 'invoice' THEN 'MSTInvoiceTypes' WHEN 'email' THEN 'MSTEmailAccounts' WHEN 'client' THEN 'MSTClient'
    WHEN 'partner' THEN 'MSTPartners' WHEN 'currency' THEN 'MSTCurrency' WHEN 'format' THEN 'MSTInputFormat'
    WHEN 'leaveType' THEN 'MSTLeaveType' WHEN 'holiday' THEN 'MSTHoliday'
    WHEN 'user' THEN '(SELECT u.*, r.roleName FROM MSTUser u LEFT JOIN MSTRoles r ON r.roleId = u.roleId)' END;
  IF src IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown master';
  END IF;
  IF NOT IFNULL(loadAllData, 0) THEN SET w = IF(w = '', 'WHERE isDeleted = 0', CONCAT('WHERE isDeleted = 0 AND (', SUBSTRING(w, 6), ')')); END IF;
  SET @sqlGetMasters = CONCAT('SELECT t.*, COUNT(*) OVER () AS RecordCount FROM ', src, ' t ', w, ' ', o);
  PREPARE stmt FROM @sqlGetMasters;
  EXECUTE stmt;
  DEALLOCATE PREPARE stmt;
  SET statusCode = 200;
END $$

-- a master, a leave application or a meeting (tables of 02_leave.sql) is marked deleted
DROP PROCEDURE IF EXISTS usp_deleteMasters $$
CREATE PROCEDURE usp_deleteMasters(IN id BIGINT, IN marterName VARCHAR(100), IN deletedBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  DECLARE k VARCHAR(20) DEFAULT fn_masterKey(marterName);
  DECLARE tbl VARCHAR(64) DEFAULT CASE k
    WHEN 'invoice' THEN 'MSTInvoiceTypes' WHEN 'email' THEN 'MSTEmailAccounts' WHEN 'client' THEN 'MSTClient'
    WHEN 'partner' THEN 'MSTPartners' WHEN 'currency' THEN 'MSTCurrency' WHEN 'format' THEN 'MSTInputFormat'
    WHEN 'leaveType' THEN 'MSTLeaveType' WHEN 'holiday' THEN 'MSTHoliday' WHEN 'user' THEN 'MSTUser'
    WHEN 'leaveApplication' THEN 'tranLeaveApplication' WHEN 'meetingsList' THEN 'tranMeetings' END;
  IF tbl IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown master';
  END IF;
  SET @delId = id, @delBy = deletedBy;
  SET @sqlDelete = CONCAT('UPDATE ', tbl, ' SET isDeleted = 1, ',
    IF(k IN ('leaveApplication', 'meetingsList'), 'modifiedBy = ?, modifiedDateTime', 'deletedBy = ?, deletedDateTime'), ' = NOW() WHERE ',
    CASE k WHEN 'user' THEN 'userId' WHEN 'leaveApplication' THEN 'applicationId' ELSE 'id' END, ' = ?');
  PREPARE stmt FROM @sqlDelete;
  EXECUTE stmt USING @delBy, @delId;
  DEALLOCATE PREPARE stmt;
  SET statusCode = 200, displayMsg = 'Deleted Successfully';
END $$

-- getOtherMasters (usp_get<name>, in MSTPartner's columns): the users the transaction forms pick a team (teamIds) and CC members from
DROP PROCEDURE IF EXISTS usp_getTeamMembers $$
CREATE PROCEDURE usp_getTeamMembers(OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SET statusCode = 200;
  SELECT u.userId AS id, u.fullName AS names, u.userDesignation AS designation, u.emailId AS emailIds, u.username AS code
    FROM MSTUser u WHERE u.isDeleted = 0 AND u.loginActive = 1 ORDER BY u.fullName;
END $$

-- the roles a user is given in the user master
DROP PROCEDURE IF EXISTS usp_getRoles $$
CREATE PROCEDURE usp_getRoles(OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SET statusCode = 200;
  SELECT r.roleId AS id, r.roleName AS names, r.roleType AS designation FROM MSTRoles r ORDER BY r.roleId;
END $$

DELIMITER ;

-- ---------------------------------------------------------------- seed
INSERT IGNORE INTO MSTRoles (roleId, roleName, roleType) VALUES (1, 'Admin', 'Admin'), (2, 'User', 'User');
INSERT IGNORE INTO MSTMenus (menuId, menuName, parentOrderBy, subMenuOrderBy, subMenuName, urlpath, parentIcon, childIcon) VALUES
  (1, 'Masters', 1, 1, 'Invoice Type', '/masters/invoice-type', 'settings', 'receipt'),
  (2, 'Masters', 1, 2, 'Email Account', '/masters/email-account', 'settings', 'mail'),
  (3, 'Masters', 1, 3, 'Client', '/masters/client', 'settings', 'business'),
  (4, 'Masters', 1, 4, 'Partner', '/masters/partner', 'settings', 'person'),
  (5, 'Masters', 1, 5, 'Currency', '/masters/currency', 'settings', 'payments'),
  (6, 'Masters', 1, 6, 'User', '/masters/user', 'settings', 'group'),
  (7, 'Masters', 1, 7, 'Input Format', '/masters/input-format', 'settings', 'description'),
  (8, 'Masters', 1, 8, 'Leave Type', '/masters/leave-type', 'settings', 'event_note'),
  (9, 'Masters', 1, 9, 'Holiday', '/masters/holiday', 'settings', 'event'),
  (10, 'Transactions', 2, 1, 'Engagement Letter', '/transactions/engagement-letter', 'work', 'article'),
  (11, 'Transactions', 2, 2, 'Invoice', '/transactions/invoice', 'work', 'request_quote'),
  (12, 'Leave', 3, 1, 'Leave Allocation', '/leave/allocation', 'event_available', 'playlist_add'),
  (13, 'Leave', 3, 2, 'Leave Application', '/leave/application', 'event_available', 'edit_calendar'),
  (14, 'Leave', 3, 3, 'Meetings', '/leave/meetings', 'event_available', 'groups'),
  (15, 'Attendance', 4, 1, 'Import Timesheet', '/attendance/import-timesheet', 'schedule', 'upload'),
  (16, 'Attendance', 4, 2, 'Manage Attendance', '/attendance/manage', 'schedule', 'edit'),
  (17, 'Reports', 5, 1, 'Muster', '/reports/muster', 'assessment', 'table_chart'),
  (18, 'Account', 6, 1, 'Change Password', '/account/change-password', 'account_circle', 'lock');
INSERT IGNORE INTO MSTRoleRights (roleId, menuId) SELECT 1, menuId FROM MSTMenus;
INSERT IGNORE INTO MSTRoleRights (roleId, menuId) SELECT 2, menuId FROM MSTMenus WHERE menuId IN (13, 14, 18);
INSERT IGNORE INTO MSTUser (userId, username, passwords, fullName, emailId, roleId, gender, loginDetailsAdded, loginActive, userDesignation,
  isTimesheetApplicable, teamType, createdBy) VALUES (1, 'admin', 'admin@123', 'Administrator', 'admin@company.example', 1, 'Male', 1, 1, 'Admin', 0, 'Admin Team', 1);
INSERT IGNORE INTO MSTLeaveType (id, names, code, createdBy) VALUES (1, 'Earned Leave', 'EL', 1), (2, 'Sick Leave', 'SL', 1), (7, 'Timesheet Deduction', 'TD', 1);
-- the local SMTP receiver of the start command (127.0.0.1:2525, no SSL), the default account of the mail jobs
INSERT IGNORE INTO MSTEmailAccounts (id, emailId, passwords, host, sendingPort, eableSSL, isActive, isDefault, createdBy)
  VALUES (1, 'mailer@company.example', 'mailer', '127.0.0.1', '2525', 0, 1, 1, 1);
