-- Engagement letters (with installments, team and Word/PDF files) and invoices (with installments).
-- Numbers: elTextNo "LOE/<n>/<financial year>", invoiceTextNo "<partner code>/<n>/<financial year>" (n counts within the year).

CREATE TABLE IF NOT EXISTS TranEngagementLetter (
  elID BIGINT AUTO_INCREMENT PRIMARY KEY, elautoID BIGINT, elTextNo VARCHAR(100), finYear CHAR(7), financilId INT,
  elDate DATETIME, clientID INT, elPatternID INT, elInvoicePatternID INT, emailMasterID INT, partnerID INT,
  totalFees DECIMAL(18,2), noOfInstallments INT, ccMembers LONGTEXT, wordInputSection LONGTEXT, currencyId INT,
  expiryDate DATETIME, reminderDate DATETIME, remarksAny LONGTEXT, clientName VARCHAR(500), clientEmail LONGTEXT,
  clientAddress LONGTEXT, createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW(), modifiedDate DATETIME,
  isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  CONSTRAINT uc_TranEngagementLetter_elTextNo UNIQUE (elTextNo));

CREATE TABLE IF NOT EXISTS TranELInstallments (
  elInstallMentID BIGINT AUTO_INCREMENT PRIMARY KEY, elID BIGINT NOT NULL, orderBy INT, installMentDate DATETIME,
  installMentAmt DECIMAL(18,2), reminderDate DATETIME, installmentText LONGTEXT,
  installMentStatus VARCHAR(20) NOT NULL DEFAULT 'Pending', isInvoiceCreated TINYINT(1) NOT NULL DEFAULT 0, invoiceId BIGINT,
  paidDate DATETIME, isMailSend TINYINT(1) NOT NULL DEFAULT 0, nextEmailSendDate DATETIME,
  createdDateTime DATETIME DEFAULT NOW(), KEY ix_TranELInstallments_elID (elID));

CREATE TABLE IF NOT EXISTS TranELTeam (elID BIGINT NOT NULL, userId BIGINT NOT NULL, PRIMARY KEY (elID, userId));

CREATE TABLE IF NOT EXISTS TranELDocuments (
  elID BIGINT PRIMARY KEY, elWordFile LONGTEXT, elPDFFile LONGTEXT, elWordFileName VARCHAR(500), elPDFFileName VARCHAR(500),
  createdBy BIGINT, createdDateTime DATETIME DEFAULT NOW());

CREATE TABLE IF NOT EXISTS TranInvoice (
  invoiceID BIGINT AUTO_INCREMENT PRIMARY KEY, invoiceAutoID BIGINT, invoiceTextNo VARCHAR(100), finYear CHAR(7),
  elID BIGINT, elInstallMentID VARCHAR(1000), invoicePatternID INT, invoiceDate DATETIME, invoiceAmt DECIMAL(18,2),
  partnerID INT, clientID INT, currencyID INT, gstNo VARCHAR(100), taxNo VARCHAR(100), narration LONGTEXT,
  tdsAmt DECIMAL(18,2), invoiceFinalAmt DECIMAL(18,2), invoiceOutStandingAmt DECIMAL(18,2), teamIds VARCHAR(1000),
  isTdsApplicable TINYINT(1) NOT NULL DEFAULT 0, clientName VARCHAR(500), clientEmail LONGTEXT, clientAddress LONGTEXT,
  invoiceCreatedFrom VARCHAR(20), recieptList LONGTEXT, opeAmount DECIMAL(18,2), kindAttnName VARCHAR(500),
  documentType VARCHAR(50) NOT NULL DEFAULT 'Invoice', isInvoiceCanceled TINYINT(1) NOT NULL DEFAULT 0, remarks LONGTEXT,
  invoiceRecipt TINYINT(1) NOT NULL DEFAULT 0, invoicePaymentReciptDate DATETIME, createdBy BIGINT,
  createdDateTime DATETIME DEFAULT NOW(), modifiedDate DATETIME,
  CONSTRAINT uc_TranInvoice_invoiceTextNo UNIQUE (invoiceTextNo));

CREATE TABLE IF NOT EXISTS TranInvoiceInstallments (
  invInstallMentID BIGINT AUTO_INCREMENT PRIMARY KEY, invoiceId BIGINT NOT NULL, elInstallMentID BIGINT, elID BIGINT,
  installMentAmt DECIMAL(18,2), installmentText LONGTEXT, rowType VARCHAR(50), createdDateTime DATETIME DEFAULT NOW(),
  KEY ix_TranInvoiceInstallments_invoiceId (invoiceId));

DELIMITER $$

-- letters with their client, partner, currency, pattern, team and files' presence
DROP VIEW IF EXISTS vw_TranEngagementLetter $$
CREATE VIEW vw_TranEngagementLetter AS
SELECT e.elID, e.elautoID, e.elTextNo, e.elDate, e.clientID, e.elPatternID, e.elInvoicePatternID, e.emailMasterID,
  e.partnerID, e.totalFees, e.noOfInstallments, e.ccMembers, e.wordInputSection, e.currencyId, e.expiryDate,
  e.financilId, e.modifiedDate, e.reminderDate, e.remarksAny, e.createdBy, e.createdDateTime,
  (SELECT GROUP_CONCAT(t.userId ORDER BY t.userId) FROM TranELTeam t WHERE t.elID = e.elID) AS teamIds,
  COALESCE(NULLIF(e.clientName, ''), c.names) AS clientName, COALESCE(NULLIF(e.clientEmail, ''), c.emailIds) AS clientEmail,
  COALESCE(NULLIF(e.clientAddress, ''), c.addresss) AS clientAddress, p.names AS partnerName, p.code AS partnerCode,
  cu.names AS currencyName, cu.symbol AS currencySymbol, it.names AS patternName,
  d.elWordFileName, d.elPDFFileName, d.elWordFile IS NOT NULL AS isWordFilePresent, d.elPDFFile IS NOT NULL AS isPDFFilePresent
FROM TranEngagementLetter e LEFT JOIN MSTClient c ON c.id = e.clientID LEFT JOIN MSTPartners p ON p.id = e.partnerID
  LEFT JOIN MSTCurrency cu ON cu.id = e.currencyId LEFT JOIN MSTInvoiceTypes it ON it.id = e.elPatternID
  LEFT JOIN TranELDocuments d ON d.elID = e.elID
WHERE e.isDeleted = 0 $$

-- invoices with their client, partner, currency and installments (JSON)
DROP VIEW IF EXISTS vw_TranInvoice $$
CREATE VIEW vw_TranInvoice AS
SELECT i.invoiceID, i.invoiceAutoID, i.invoiceTextNo, i.elID, i.elInstallMentID, i.invoicePatternID, i.invoiceDate,
  i.invoiceAmt, i.partnerID, i.clientID, i.currencyID, i.narration, i.tdsAmt, i.invoiceFinalAmt,
  i.invoiceOutStandingAmt, i.teamIds, i.isTdsApplicable, i.invoiceCreatedFrom, i.recieptList, i.opeAmount,
  i.documentType, i.isInvoiceCanceled, i.remarks, i.invoiceRecipt, i.invoicePaymentReciptDate, i.createdDateTime,
  i.modifiedDate, i.taxNo, COALESCE(NULLIF(i.gstNo, ''), c.gstNo) AS gstNo,
  COALESCE(NULLIF(i.kindAttnName, ''), c.kindAttnName) AS kindAttnName,
  COALESCE(NULLIF(i.clientName, ''), c.names) AS clientName, COALESCE(NULLIF(i.clientEmail, ''), c.emailIds) AS clientEmail,
  COALESCE(NULLIF(i.clientAddress, ''), IF(i.documentType = 'Gift City Invoice', NULLIF(c.giftCityAddress, ''), NULL), c.addresss) AS clientAddress,
  IF(i.isInvoiceCanceled, 'Yes', 'No') AS isInvoiceCanceledDisplay,
  IF(i.invoiceOutStandingAmt > 0 AND NOT i.isInvoiceCanceled, 'Yes', 'No') AS paymentPending,
  IF(i.invoiceOutStandingAmt > 0, DATEDIFF(NOW(), i.invoiceDate), 0) AS outstandingDays,
  p.names AS partnerName, p.code AS partnercode, p.displayDesignation, p.displayDesignationPrefix,
  cu.names AS currencyName, cu.code AS currencyCode, cu.symbol AS currencySymbol,
  (SELECT JSON_ARRAYAGG(JSON_OBJECT('invInstallMentID', x.invInstallMentID, 'elInstallMentID', x.elInstallMentID,
     'elID', x.elID, 'installMentAmt', x.installMentAmt, 'invoiceId', x.invoiceId, 'createdDateTime', x.createdDateTime,
     'installmentText', x.installmentText, 'rowType', x.rowType) ORDER BY x.invInstallMentID)
   FROM TranInvoiceInstallments x WHERE x.invoiceId = i.invoiceID) AS installMentDetailsList
FROM TranInvoice i LEFT JOIN MSTClient c ON c.id = i.clientID LEFT JOIN MSTPartners p ON p.id = i.partnerID
  LEFT JOIN MSTCurrency cu ON cu.id = i.currencyID $$

-- a letter's installments as JSON
DROP FUNCTION IF EXISTS fn_tranELInstallments $$
CREATE FUNCTION fn_tranELInstallments(id BIGINT) RETURNS LONGTEXT READS SQL DATA
RETURN (SELECT JSON_ARRAYAGG(JSON_OBJECT('elInstallMentID', x.elInstallMentID, 'elID', x.elID,
    'installMentStatus', x.installMentStatus, 'installMentDate', x.installMentDate, 'installMentAmt', x.installMentAmt,
    'reminderDate', x.reminderDate, 'isInvoiceCreated', x.isInvoiceCreated, 'invoiceId', x.invoiceId,
    'createdDateTime', x.createdDateTime, 'paidDate', IFNULL(x.paidDate, '0001-01-01 00:00:00'), 'invoiceNo', i.invoiceTextNo,
    'invoiceDate', i.invoiceDate, 'installmentText', x.installmentText, 'orderBy', x.orderBy) ORDER BY x.orderBy, x.elInstallMentID)
  FROM TranELInstallments x LEFT JOIN TranInvoice i ON i.invoiceID = x.invoiceId WHERE x.elID = id) $$

DROP PROCEDURE IF EXISTS usp_saveEL $$
CREATE PROCEDURE usp_saveEL(IN elID BIGINT, IN elDate DATETIME, IN clientID INT, IN elPatternID INT,
  IN elInvoicePatternID INT, IN emailMasterID INT, IN partnerID INT, IN totalFees DECIMAL(18,2), IN noOfInstallments INT,
  IN ccMembers LONGTEXT, IN wordInputSection LONGTEXT, IN currencyId INT, IN expiryDate DATETIME, IN teamIds LONGTEXT,
  IN installMentJson LONGTEXT, IN remarksAny LONGTEXT, IN clientName LONGTEXT, IN clientEmail LONGTEXT,
  IN clientAddress LONGTEXT, IN createdBy BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  DECLARE v_id BIGINT DEFAULT IFNULL(elID, 0);
  DECLARE v_fy CHAR(7) DEFAULT fn_finYear(IFNULL(elDate, NOW()));
  DECLARE v_n BIGINT;
  IF v_id = 0 THEN
    SELECT IFNULL(MAX(e.elautoID), 0) + 1 INTO v_n FROM TranEngagementLetter e WHERE e.finYear = v_fy;
    INSERT INTO TranEngagementLetter (elautoID, elTextNo, finYear, financilId, createdBy, createdDateTime)
    VALUES (v_n, CONCAT('LOE/', LPAD(v_n, 3, '0'), '/', v_fy), v_fy, LEFT(v_fy, 4), createdBy, NOW());
    SET v_id = LAST_INSERT_ID();
  END IF;
  UPDATE TranEngagementLetter e SET e.elDate = IFNULL(elDate, NOW()), e.clientID = clientID, e.elPatternID = elPatternID,
    e.elInvoicePatternID = elInvoicePatternID, e.emailMasterID = emailMasterID, e.partnerID = partnerID,
    e.totalFees = totalFees, e.noOfInstallments = noOfInstallments, e.ccMembers = ccMembers,
    e.wordInputSection = wordInputSection, e.currencyId = currencyId, e.expiryDate = expiryDate, e.remarksAny = remarksAny,
    e.clientName = clientName, e.clientEmail = clientEmail, e.clientAddress = clientAddress, e.modifiedDate = NOW()
  WHERE e.elID = v_id;
  -- installments: those in the JSON with their id are changed, the others added; the missing ones not invoiced go
  CREATE OR REPLACE TEMPORARY TABLE tmp_elInst AS
    SELECT IFNULL(j.id, 0) AS id, j.ord - 1 AS ord, CAST(REPLACE(LEFT(j.d, 19), 'T', ' ') AS DATETIME) AS d,
      IFNULL(j.amt, 0) AS amt, CAST(REPLACE(LEFT(j.r, 19), 'T', ' ') AS DATETIME) AS r, j.txt
    FROM JSON_TABLE(IFNULL(NULLIF(installMentJson, ''), '[]'), '$[*]' COLUMNS (ord FOR ORDINALITY,
      id BIGINT PATH '$.elInstallMentID', d VARCHAR(40) PATH '$.installMentDate', amt DECIMAL(18,2) PATH '$.installMentAmt',
      r VARCHAR(40) PATH '$.reminderDate', txt LONGTEXT PATH '$.installmentText')) j;
  DELETE x FROM TranELInstallments x WHERE x.elID = v_id AND x.isInvoiceCreated = 0
    AND x.elInstallMentID NOT IN (SELECT t.id FROM tmp_elInst t);
  UPDATE TranELInstallments x JOIN tmp_elInst t ON t.id = x.elInstallMentID
    SET x.orderBy = t.ord, x.installMentDate = t.d, x.installMentAmt = t.amt, x.reminderDate = t.r, x.installmentText = t.txt
  WHERE x.elID = v_id;
  INSERT INTO TranELInstallments (elID, orderBy, installMentDate, installMentAmt, reminderDate, installmentText, nextEmailSendDate)
    SELECT v_id, t.ord, t.d, t.amt, t.r, t.txt, t.r FROM tmp_elInst t
    WHERE t.id NOT IN (SELECT x.elInstallMentID FROM TranELInstallments x WHERE x.elID = v_id);
  DROP TEMPORARY TABLE tmp_elInst;
  DELETE FROM TranELTeam WHERE TranELTeam.elID = v_id;
  INSERT IGNORE INTO TranELTeam (elID, userId)
    SELECT v_id, j.u FROM JSON_TABLE(CONCAT('[', TRIM(BOTH ',' FROM
      REGEXP_REPLACE(REGEXP_REPLACE(IFNULL(teamIds, ''), '[^0-9,]', ''), ',+', ',')), ']'), '$[*]'
      COLUMNS (u BIGINT PATH '$')) j WHERE j.u > 0;
  SET statusCode = 200, displayMsg = 'Saved successfully';
  SELECT v_id AS elID, e.elTextNo FROM TranEngagementLetter e WHERE e.elID = v_id;
END $$

DROP PROCEDURE IF EXISTS usp_saveELDocuments $$
CREATE PROCEDURE usp_saveELDocuments(IN elID BIGINT, IN elWordFile LONGTEXT, IN elPDFFile LONGTEXT,
  IN elWordFileName VARCHAR(500), IN elPDFFileName VARCHAR(500), IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  INSERT INTO TranELDocuments (elID, elWordFile, elPDFFile, elWordFileName, elPDFFileName, createdBy)
  VALUES (elID, elWordFile, elPDFFile, elWordFileName, elPDFFileName, createdBy)
  ON DUPLICATE KEY UPDATE elWordFile = IFNULL(VALUES(elWordFile), TranELDocuments.elWordFile),
    elPDFFile = IFNULL(VALUES(elPDFFile), TranELDocuments.elPDFFile),
    elWordFileName = IFNULL(VALUES(elWordFileName), TranELDocuments.elWordFileName),
    elPDFFileName = IFNULL(VALUES(elPDFFileName), TranELDocuments.elPDFFileName), createdDateTime = NOW();
  SET statusCode = 200, displayMsg = 'Saved successfully';
END $$

DROP PROCEDURE IF EXISTS usp_getELListnew $$
CREATE PROCEDURE usp_getELListnew(IN orderBy LONGTEXT, IN whereClause LONGTEXT, IN loadAllData TINYINT(1),
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SET @tranSql = CONCAT('SELECT v.*, COUNT(*) OVER () AS RecordCount FROM vw_TranEngagementLetter v ',
    fn_sqlClause(whereClause, 'where'), ' ', IFNULL(NULLIF(fn_sqlClause(orderBy, 'order by'), ''), 'order by elID desc'));
  PREPARE stmt FROM @tranSql; EXECUTE stmt; DEALLOCATE PREPARE stmt;
  SET statusCode = 200;
END $$

DROP PROCEDURE IF EXISTS usp_getELEdit $$
CREATE PROCEDURE usp_getELEdit(IN id BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT v.*, fn_tranELInstallments(v.elID) AS installMentJson, d.elWordFile, d.elPDFFile
  FROM vw_TranEngagementLetter v LEFT JOIN TranELDocuments d ON d.elID = v.elID WHERE v.elID = id;
  SET statusCode = 200;
END $$

DROP PROCEDURE IF EXISTS usp_getELWordDetails $$
CREATE PROCEDURE usp_getELWordDetails(IN id BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT v.elTextNo, v.elDate, v.clientName, v.clientAddress, v.totalFees,
    fn_tranELInstallments(v.elID) AS elInstallmentsString FROM vw_TranEngagementLetter v WHERE v.elID = id;
  SET statusCode = 200;
END $$

-- the letter's installments due by today and not invoiced yet, with what their invoice needs
DROP PROCEDURE IF EXISTS usp_getELInstallMentDetails $$
CREATE PROCEDURE usp_getELInstallMentDetails(IN id BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT x.elInstallMentID, x.elID, x.installMentAmt, v.clientID, v.elPatternID, v.emailMasterID, v.partnerID,
    v.currencyId, v.teamIds AS teamId, v.elInvoicePatternID
  FROM TranELInstallments x JOIN vw_TranEngagementLetter v ON v.elID = x.elID
  WHERE x.elID = id AND x.isInvoiceCreated = 0 AND x.installMentDate < CURDATE() + INTERVAL 1 DAY
  ORDER BY x.orderBy, x.elInstallMentID;
  SET statusCode = 200;
END $$

DROP PROCEDURE IF EXISTS usp_saveInvoiceNew $$
CREATE PROCEDURE usp_saveInvoiceNew(IN invoiceID BIGINT, IN elID BIGINT, IN elInstallMentID LONGTEXT,
  IN invoicePatternID INT, IN invoiceDate DATETIME, IN invoiceAmt DECIMAL(18,2), IN partnerID INT, IN clientID INT,
  IN currencyID INT, IN gstNo VARCHAR(100), IN taxNo VARCHAR(100), IN narration LONGTEXT, IN tdsAmt DECIMAL(18,2),
  IN invoiceFinalAmt DECIMAL(18,2), IN invoiceOutStandingAmt DECIMAL(18,2), IN teamIds LONGTEXT,
  IN isTdsApplicable TINYINT(1), IN clientName LONGTEXT, IN clientEmail LONGTEXT, IN clientAddress LONGTEXT,
  IN invoiceCreatedFrom VARCHAR(20), IN recieptList LONGTEXT, IN opeAmount DECIMAL(18,2),
  IN installMentDetailsList LONGTEXT, IN kindAttnName VARCHAR(500), IN documentType VARCHAR(50),
  IN isInvoiceCanceled TINYINT(1), IN remarks LONGTEXT, IN createdBy BIGINT,
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  DECLARE v_id BIGINT DEFAULT IFNULL(invoiceID, 0);
  DECLARE v_fy CHAR(7) DEFAULT fn_finYear(IFNULL(invoiceDate, NOW()));
  DECLARE v_n BIGINT;
  IF v_id = 0 THEN
    SELECT IFNULL(MAX(i.invoiceAutoID), 0) + 1 INTO v_n FROM TranInvoice i WHERE i.finYear = v_fy;
    INSERT INTO TranInvoice (invoiceAutoID, invoiceTextNo, finYear, createdBy, createdDateTime)
    VALUES (v_n, CONCAT(IFNULL((SELECT p.code FROM MSTPartners p WHERE p.id = partnerID), ''), '/', LPAD(v_n, 3, '0'), '/', v_fy),
      v_fy, createdBy, NOW());
    SET v_id = LAST_INSERT_ID();
  END IF;
  UPDATE TranInvoice i SET i.elID = elID, i.elInstallMentID = elInstallMentID, i.invoicePatternID = invoicePatternID,
    i.invoiceDate = IFNULL(invoiceDate, CURDATE()), i.invoiceAmt = invoiceAmt, i.partnerID = partnerID,
    i.clientID = clientID, i.currencyID = currencyID, i.gstNo = gstNo, i.taxNo = taxNo, i.narration = narration,
    i.tdsAmt = IFNULL(tdsAmt, 0), i.invoiceFinalAmt = IFNULL(invoiceFinalAmt, invoiceAmt),
    i.invoiceOutStandingAmt = IFNULL(invoiceOutStandingAmt, IFNULL(invoiceFinalAmt, invoiceAmt)), i.teamIds = teamIds,
    i.isTdsApplicable = IFNULL(isTdsApplicable, 0), i.clientName = clientName, i.clientEmail = clientEmail,
    i.clientAddress = clientAddress, i.invoiceCreatedFrom = invoiceCreatedFrom, i.recieptList = recieptList,
    i.opeAmount = opeAmount, i.kindAttnName = kindAttnName, i.documentType = IFNULL(NULLIF(documentType, ''), 'Invoice'),
    i.isInvoiceCanceled = IFNULL(isInvoiceCanceled, 0), i.remarks = remarks, i.modifiedDate = NOW(),
    i.invoicePaymentReciptDate = IF(i.invoiceOutStandingAmt <= 0, IFNULL(i.invoicePaymentReciptDate, NOW()), NULL),
    i.invoiceRecipt = i.invoiceOutStandingAmt <= 0
  WHERE i.invoiceID = v_id;
  -- installments: from the list, or else from the letter's installments named in elInstallMentID
  UPDATE TranELInstallments x SET x.isInvoiceCreated = 0, x.invoiceId = NULL, x.installMentStatus = 'Pending', x.paidDate = NULL
  WHERE x.invoiceId = v_id;
  DELETE FROM TranInvoiceInstallments WHERE TranInvoiceInstallments.invoiceId = v_id;
  INSERT INTO TranInvoiceInstallments (invoiceId, elInstallMentID, elID, installMentAmt, installmentText, rowType)
    SELECT v_id, NULLIF(j.eid, 0), NULLIF(j.lid, 0), j.amt, j.txt, j.rt
    FROM JSON_TABLE(IFNULL(NULLIF(installMentDetailsList, ''), '[]'), '$[*]' COLUMNS (ord FOR ORDINALITY,
      eid BIGINT PATH '$.elInstallMentID', lid BIGINT PATH '$.elID', amt DECIMAL(18,2) PATH '$.installMentAmt',
      txt LONGTEXT PATH '$.installmentText', rt VARCHAR(50) PATH '$.rowType')) j ORDER BY j.ord;
  IF ROW_COUNT() <= 0 THEN
    INSERT INTO TranInvoiceInstallments (invoiceId, elInstallMentID, elID, installMentAmt, installmentText, rowType)
      SELECT v_id, x.elInstallMentID, x.elID, x.installMentAmt, x.installmentText, 'EL' FROM TranELInstallments x
      WHERE FIND_IN_SET(x.elInstallMentID, REPLACE(IFNULL(elInstallMentID, ''), ' ', '')) ORDER BY x.orderBy;
  END IF;
  -- the letter's installments it invoices are marked so (unless the invoice is cancelled)
  UPDATE TranELInstallments x JOIN TranInvoice i ON i.invoiceID = v_id
    SET x.isInvoiceCreated = 1, x.invoiceId = v_id, x.installMentStatus = IF(i.invoiceRecipt, 'Paid', 'Unpaid'),
      x.paidDate = IF(i.invoiceRecipt, i.invoicePaymentReciptDate, NULL)
  WHERE NOT i.isInvoiceCanceled AND (FIND_IN_SET(x.elInstallMentID, REPLACE(IFNULL(elInstallMentID, ''), ' ', ''))
    OR x.elInstallMentID IN (SELECT t.elInstallMentID FROM TranInvoiceInstallments t WHERE t.invoiceId = v_id));
  SET statusCode = 200, displayMsg = 'Saved successfully';
  SELECT v_id AS id, i.invoiceTextNo AS names FROM TranInvoice i WHERE i.invoiceID = v_id;
END $$

DROP PROCEDURE IF EXISTS usp_getInvoiceListnew $$
CREATE PROCEDURE usp_getInvoiceListnew(IN orderBy LONGTEXT, IN whereClause LONGTEXT, IN loadAllData TINYINT(1),
  OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SET @tranSql = CONCAT('SELECT v.*, COUNT(*) OVER () AS RecordCount FROM vw_TranInvoice v ',
    fn_sqlClause(whereClause, 'where'), ' ', IFNULL(NULLIF(fn_sqlClause(orderBy, 'order by'), ''), 'order by invoiceID desc'));
  PREPARE stmt FROM @tranSql; EXECUTE stmt; DEALLOCATE PREPARE stmt;
  SET statusCode = 200;
END $$

DROP PROCEDURE IF EXISTS usp_getInvoiceEdit $$
CREATE PROCEDURE usp_getInvoiceEdit(IN id BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT v.* FROM vw_TranInvoice v WHERE v.invoiceID = id;
  SET statusCode = 200;
END $$

DROP PROCEDURE IF EXISTS usp_getInvoiceWordDetails $$
CREATE PROCEDURE usp_getInvoiceWordDetails(IN id BIGINT, OUT statusCode INT, OUT errorMsg LONGTEXT, OUT displayMsg LONGTEXT)
BEGIN
  SELECT v.*, v.installMentDetailsList AS invoiceInstallmentsString FROM vw_TranInvoice v WHERE v.invoiceID = id;
  SET statusCode = 200;
END $$

DELIMITER ;
