-- Stand-in for a company database made by the accounting program: the database `Simply`
-- of a small sample company (version 15001, country 1 = English Canada, one archived
-- year), with user sysadmin and an empty password. Loaded by stubs/new-company into a
-- fresh MariaDB data directory (the company's .SAJ folder). Only a small set of the
-- program's tables, with the column names and types the verifier reads.

CREATE DATABASE Simply;
USE Simply;

-- The program's login: sysadmin with an empty password, from anywhere.
CREATE USER 'sysadmin'@'localhost' IDENTIFIED BY '';
CREATE USER 'sysadmin'@'127.0.0.1' IDENTIFIED BY '';
CREATE USER 'sysadmin'@'%' IDENTIFIED BY '';
GRANT ALL PRIVILEGES ON *.* TO 'sysadmin'@'localhost';
GRANT ALL PRIVILEGES ON *.* TO 'sysadmin'@'127.0.0.1';
GRANT ALL PRIVILEGES ON *.* TO 'sysadmin'@'%';
FLUSH PRIVILEGES;

-- Version of the company file and its data type (country).
CREATE TABLE tFileVer (
    nVers SMALLINT NOT NULL,
    nDataType SMALLINT NOT NULL,
    PRIMARY KEY (nVers)
) ENGINE=InnoDB;
INSERT INTO tFileVer (nVers, nDataType) VALUES (15001, 1);

-- Company settings: nActHistSt is the number of historical years stored.
CREATE TABLE tCompOth (
    lId INT NOT NULL PRIMARY KEY,
    nActHistSt SMALLINT NOT NULL,
    sCompName VARCHAR(52)
) ENGINE=InnoDB;
INSERT INTO tCompOth (lId, nActHistSt, sCompName) VALUES (1, 1, 'Sample Company');

-- Data dictionary: one binary description per table (table number, name padded to 9
-- bytes, column count, then a type and size byte per column, zero-padded to 32 bytes).
CREATE TABLE DATADICT (
    TABLENAME VARCHAR(20) NOT NULL PRIMARY KEY,
    TABLEDATA BLOB
) ENGINE=InnoDB;
INSERT INTO DATADICT (TABLENAME, TABLEDATA) VALUES
    ('tFileVer', 0x010000007446696C655665722002020202020000000000000000000000000000),
    ('tCompOth', 0x0200000074436F6D704F74682003030402020A34000000000000000000000000),
    ('tNxtPIds', 0x03000000744E78745049647320060304070807080A140A140304000000000000),
    ('tITRec', 0x040000007449545265632020200403040A280A14020200000000000000000000),
    ('tJourEnt', 0x05000000744A6F7572456E742004030407080A28020200000000000000000000),
    ('tJEntAct', 0x06000000744A456E744163742004030402020304050800000000000000000000),
    ('tJEH01', 0x07000000744A4548303120202004030407080A28020200000000000000000000),
    ('tJEAH01', 0x08000000744A4541483031202004030402020304050800000000000000000000);

-- ID counters, each with an audit stamp.
CREATE TABLE tNxtPIds (
    lId INT NOT NULL PRIMARY KEY,
    dtASDate DATETIME,
    tmASTime DATETIME,
    sASUserId VARCHAR(20),
    sASOrgId VARCHAR(20),
    lNextId INT NOT NULL
) ENGINE=InnoDB;
INSERT INTO tNxtPIds (lId, dtASDate, tmASTime, sASUserId, sASOrgId, lNextId) VALUES
    (1, '2015-01-05 00:00:00', '1899-12-30 09:15:00', 'sysadmin', 'Sample', 100),
    (2, '2015-01-05 00:00:00', '1899-12-30 09:16:00', 'sysadmin', 'Sample', 250),
    (3, '2015-01-06 00:00:00', '1899-12-30 10:02:00', 'sysadmin', 'Sample', 3),
    (4, '2015-01-07 00:00:00', '1899-12-30 11:40:00', 'sysadmin', 'Sample', 12),
    (5, '2015-01-08 00:00:00', '1899-12-30 14:05:00', 'sysadmin', 'Sample', 7);

-- Transaction records.
CREATE TABLE tITRec (
    lId INT NOT NULL PRIMARY KEY,
    sRef VARCHAR(40),
    sSource3 VARCHAR(20),
    nJournal SMALLINT NOT NULL
) ENGINE=InnoDB;
INSERT INTO tITRec (lId, sRef, sSource3, nJournal) VALUES
    (1, 'Invoice 1001', 'INV', 1),
    (2, 'CHQ-2001', 'PAY', 12),
    (3, 'CHQ-2002', 'PAY', 12),
    (4, 'Deposit 15', 'DEP', 3);

-- Current general ledger: journal entry headers and their lines.
CREATE TABLE tJourEnt (
    lId INT NOT NULL PRIMARY KEY,
    dtJourDate DATETIME,
    sComment VARCHAR(40),
    nJournal SMALLINT
) ENGINE=InnoDB;
INSERT INTO tJourEnt (lId, dtJourDate, sComment, nJournal) VALUES
    (1, '2015-01-05 00:00:00', 'Opening balance', 1),
    (2, '2015-01-06 00:00:00', 'Office supplies', 12),
    (3, '2015-01-08 00:00:00', 'Customer deposit', 3);

CREATE TABLE tJEntAct (
    lJEntId INT NOT NULL,
    nLineNum SMALLINT NOT NULL,
    lAcctId INT,
    dAmount DOUBLE,
    PRIMARY KEY (lJEntId, nLineNum)
) ENGINE=InnoDB;
INSERT INTO tJEntAct (lJEntId, nLineNum, lAcctId, dAmount) VALUES
    (1, 1, 1060, 5000.00),
    (1, 2, 3560, -5000.00),
    (2, 1, 5300, 125.50),
    (2, 2, 1060, -125.50),
    (3, 1, 1060, 300.00),
    (3, 2, 2150, -300.00);

-- The archived year 01: the same shape as the current general ledger.
CREATE TABLE tJEH01 (
    lId INT NOT NULL PRIMARY KEY,
    dtJourDate DATETIME,
    sComment VARCHAR(40),
    nJournal SMALLINT
) ENGINE=InnoDB;
INSERT INTO tJEH01 (lId, dtJourDate, sComment, nJournal) VALUES
    (1, '2013-03-14 00:00:00', 'Rent March', 12),
    (2, '2013-06-30 00:00:00', 'Sales June', 1);

CREATE TABLE tJEAH01 (
    lJEntId INT NOT NULL,
    nLineNum SMALLINT NOT NULL,
    lAcctId INT,
    dAmount DOUBLE,
    PRIMARY KEY (lJEntId, nLineNum)
) ENGINE=InnoDB;
INSERT INTO tJEAH01 (lJEntId, nLineNum, lAcctId, dAmount) VALUES
    (1, 1, 5610, 1200.00),
    (1, 2, 1060, -1200.00),
    (2, 1, 1200, 2400.00),
    (2, 2, 4020, -2400.00);
