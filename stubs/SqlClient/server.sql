-- The SQL Server stand-in's own databases (stubs/SqlClient works over MariaDB): master with
-- sysdatabases(name), as the wizard's "SELECT name FROM master.dbo.sysdatabases" reads it, and
-- pubs (below).
-- Run by ./site start with the mariadb client; re-runs cleanly.
CREATE DATABASE IF NOT EXISTS master;
CREATE OR REPLACE VIEW master.sysdatabases AS
    SELECT SCHEMA_NAME AS name FROM information_schema.SCHEMATA;

-- pubs: what the wizard's e-mail test calls there. SQL Server built a CDO.Message through OLE
-- Automation (sp_OACreate, sp_OASetProperty, sp_OAMethod, sp_OADestroy); here the object is a row
-- of OAObject, its properties rows of OAProperty, and its 'Send' method records the message in
-- EmailOutbox (nothing sends it further). A T-SQL return status is the last OUT RETURN_VALUE.
CREATE DATABASE IF NOT EXISTS pubs CHARACTER SET utf8mb4;
CREATE TABLE IF NOT EXISTS pubs.OAObject (
    Token INT AUTO_INCREMENT PRIMARY KEY,
    ProgId VARCHAR(255) NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS pubs.OAProperty (
    Token INT NOT NULL,
    Name VARCHAR(255) NOT NULL,
    Value VARCHAR(4000) NULL,
    PRIMARY KEY (Token, Name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS pubs.EmailOutbox (
    IdEmail INT AUTO_INCREMENT PRIMARY KEY,
    Sender VARCHAR(255) NULL,
    Recipient VARCHAR(1000) NULL,
    Subject VARCHAR(1000) NULL,
    Body LONGTEXT NULL,
    SmtpServer VARCHAR(255) NULL,
    UserName VARCHAR(255) NULL,
    Password VARCHAR(255) NULL,
    CreatedOn DATETIME NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
DELIMITER $$
-- Only CDO.Message can be created; any other ProgID gives 0x800401F3 (invalid class string).
CREATE OR REPLACE PROCEDURE pubs.sp_OACreate(IN progid VARCHAR(255), OUT objecttoken INT, OUT RETURN_VALUE INT)
BEGIN
    IF progid = 'CDO.Message' THEN
        INSERT INTO pubs.OAObject (ProgId) VALUES (progid);
        SET objecttoken = LAST_INSERT_ID(), RETURN_VALUE = 0;
    ELSE
        SET objecttoken = NULL, RETURN_VALUE = -2147221005;
    END IF;
END$$
CREATE OR REPLACE PROCEDURE pubs.sp_OASetProperty(IN objecttoken INT, IN propertyname VARCHAR(255), IN newvalue VARCHAR(4000), OUT RETURN_VALUE INT)
BEGIN
    REPLACE INTO pubs.OAProperty (Token, Name, Value) VALUES (objecttoken, propertyname, newvalue);
    SET RETURN_VALUE = 0;
END$$
-- 'Send' records the message, or with no SMTP server set fails as CDO does, 0x80040213 (the
-- transport failed to connect to the server); other methods (Configuration.Fields.Update) do nothing.
CREATE OR REPLACE PROCEDURE pubs.sp_OAMethod(IN objecttoken INT, IN methodname VARCHAR(255), IN returnvalue VARCHAR(4000), OUT RETURN_VALUE INT)
BEGIN
    SET RETURN_VALUE = 0;
    IF methodname = 'Send' AND NOT EXISTS (SELECT 1 FROM pubs.OAProperty p
            WHERE p.Token = objecttoken AND p.Name LIKE '%/smtpserver").Value' AND p.Value <> '') THEN
        SET RETURN_VALUE = -2147220973;
    ELSEIF methodname = 'Send' THEN
        INSERT INTO pubs.EmailOutbox (Sender, Recipient, Subject, Body, SmtpServer, UserName, Password, CreatedOn)
        SELECT MAX(IF(p.Name = 'From', p.Value, NULL)), MAX(IF(p.Name = 'To', p.Value, NULL)),
            MAX(IF(p.Name = 'Subject', p.Value, NULL)), MAX(IF(p.Name = 'TextBody', p.Value, NULL)),
            MAX(IF(p.Name LIKE '%/smtpserver").Value', p.Value, NULL)),
            MAX(IF(p.Name LIKE '%/sendusername").Value', p.Value, NULL)),
            MAX(IF(p.Name LIKE '%/sendpassword").Value', p.Value, NULL)), NOW()
        FROM pubs.OAProperty p WHERE p.Token = objecttoken;
    END IF;
END$$
CREATE OR REPLACE PROCEDURE pubs.sp_OADestroy(IN objecttoken INT)
BEGIN
    DELETE FROM pubs.OAProperty WHERE Token = objecttoken;
    DELETE FROM pubs.OAObject WHERE Token = objecttoken;
END$$
DELIMITER ;
