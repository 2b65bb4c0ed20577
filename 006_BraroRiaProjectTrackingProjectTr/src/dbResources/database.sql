-- =====================================================================================
-- Project Tracking database script (MariaDB 10.11, standing in for SQL Server).
--
-- Loaded by the start script (mariadb client, with the separator lines turned into a
-- client delimiter) and embedded in the install wizard (part 006), which splits it on the
-- separator lines and runs each batch as one text command through stubs/SqlClient.
--
-- Rules for everyone who edits this file:
--   * CR LF line endings; batches are separated by a line holding only the separator word;
--     the file ends with that line and a CR LF. Each batch holds exactly one statement
--     (a whole routine with its BEGIN ... END counts as one) and at least one statement:
--     a batch of comments only fails ("Query was empty").
--   * Re-runnable ("repair"): CREATE TABLE IF NOT EXISTS; CREATE OR REPLACE for every
--     routine and view; seed rows are inserted only when missing.
--   * No DELIMITER, no USE (the loader picks the database), no square brackets, no
--     national character types, no vertical bar (the wizard splits on it), no question
--     mark, and the separator word never in upper case inside a line or a comment.
--   * Never write the words create and procedure next to each other without OR REPLACE
--     between them, not even in a comment: the wizard injects WITH ENCRYPTION there.
--   * Procedure parameters carry the names the C# code uses (without the at sign); the
--     stand-in matches them by name, ignoring case, and passes NULL for the ones the code
--     leaves out. A T-SQL RETURN n is a last parameter OUT RETURN_VALUE INT.
--     Inside routines every column is qualified by its table or alias, because an
--     unqualified name resolves to the parameter of the same name.
--   * Strings are utf8mb4 (tables and string parameters say so: the server default is latin1).
--
-- Layout:
--   PART 002/003  Authentication and common library
--     1. Tables
--     2. Functions and views
--     3. Procedures: login, roles and rights cache
--     4. Procedures: users
--     5. Procedures: roles and role assignment
--     6. Procedures: rights
--     7. Procedures: projects (ct and the shared sc ones)
--     8. Procedures: application properties and mail
--     9. Seed data
--   PART 004      SourceControl (appended later)
--   PART 005      TaskControl (appended later)
-- =====================================================================================

-- =====================================================================================
-- PART 002/003  AUTHENTICATION AND COMMON LIBRARY
-- =====================================================================================

-- -------------------------------------------------------------------------------------
-- 1. Tables
-- -------------------------------------------------------------------------------------

-- Users. Password is the MD5 of the password as 32 upper-case hex digits.
-- IPAddress empty or 0.0.0.0 = any address. Expires NULL = never expires.
CREATE TABLE IF NOT EXISTS ctUser (
  IdUser          INT AUTO_INCREMENT PRIMARY KEY,
  UserName        VARCHAR(50)  NOT NULL,
  Password        VARCHAR(50)  NOT NULL DEFAULT '',
  FirstName       VARCHAR(50)  NULL,
  LastName        VARCHAR(50)  NULL,
  Title           VARCHAR(50)  NULL,
  TimeZone        DECIMAL(5,2) NOT NULL DEFAULT 0,
  IPAddress       VARCHAR(50)  NULL,
  Email           VARCHAR(100) NULL,
  SendCredentials TINYINT(1)   NOT NULL DEFAULT 0,
  Expires         DATETIME     NULL,
  Active          TINYINT(1)   NOT NULL DEFAULT 1,
  UNIQUE KEY UQ_ctUser_UserName (UserName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Heartbeat of logged-on users (one row per user, renewed by every page; purged by age).
CREATE TABLE IF NOT EXISTS ctActiveUsers (
  UserId    INT      NOT NULL,
  TimeStamp DATETIME NOT NULL,
  KEY IX_ctActiveUsers_UserId (UserId),
  KEY IX_ctActiveUsers_TimeStamp (TimeStamp)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Roles. Ids 0-7 are the project roles of enum Role, 8-12 the global roles of enum
-- GlobalRole (both in 003 Roles.cs); IsGlobal tells them apart. Roles added on the
-- Roles page (inline INSERT of Description only) are project roles with ids above 12.
CREATE TABLE IF NOT EXISTS atRole (
  IdRole      INT AUTO_INCREMENT PRIMARY KEY,
  Description VARCHAR(50) NULL,
  IsGlobal    TINYINT(1)  NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Project roles of a user, per project.
CREATE TABLE IF NOT EXISTS atUserRole (
  UserId    INT NOT NULL,
  ProjectId INT NOT NULL,
  RoleId    INT NOT NULL,
  PRIMARY KEY (UserId, ProjectId, RoleId),
  KEY IX_atUserRole_RoleId (RoleId),
  KEY IX_atUserRole_ProjectId (ProjectId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Global (administrative) roles of a user.
CREATE TABLE IF NOT EXISTS atUserGlobalRole (
  UserId INT NOT NULL,
  RoleId INT NOT NULL,
  PRIMARY KEY (UserId, RoleId),
  KEY IX_atUserGlobalRole_RoleId (RoleId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Rights. Name is what the code checks (SourceControl page paths, TaskControl names);
-- unique, so that sp_atGetRoleRight returns each name as one run of rows.
CREATE TABLE IF NOT EXISTS atRight (
  IdRight     INT AUTO_INCREMENT PRIMARY KEY,
  Name        VARCHAR(200) NOT NULL,
  Description VARCHAR(255) NULL,
  UNIQUE KEY UQ_atRight_Name (Name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Rights granted to a role (project or global).
CREATE TABLE IF NOT EXISTS atRoleRight (
  RoleId  INT NOT NULL,
  RightId INT NOT NULL,
  PRIMARY KEY (RoleId, RightId),
  KEY IX_atRoleRight_RightId (RightId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Projects, shared by all parts. Active is a bit; the sc procedures of part 004 pass and
-- read it as the text 1 or 0 and convert.
CREATE TABLE IF NOT EXISTS ctProject (
  IdProject   INT AUTO_INCREMENT PRIMARY KEY,
  Name        VARCHAR(50) NOT NULL,
  Description TEXT        NULL,
  CreatedBy   INT         NULL,
  CreatedOn   DATETIME    NULL,
  Active      TINYINT(1)  NOT NULL DEFAULT 1,
  UNIQUE KEY UQ_ctProject_Name (Name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Application properties (licence, server, mail senders), written by the install wizard.
CREATE TABLE IF NOT EXISTS ctAppProperty (
  PropertyGroup VARCHAR(50)   NOT NULL,
  PropertyName  VARCHAR(50)   NOT NULL,
  PropertyValue VARCHAR(1000) NULL,
  PRIMARY KEY (PropertyGroup, PropertyName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Mail outbox. SQL Server sent mail itself; here sp_ctSendEmail (and the procedures
-- that call it) only queue the message.
CREATE TABLE IF NOT EXISTS ctEmailOutbox (
  IdEmail   INT AUTO_INCREMENT PRIMARY KEY,
  Sender    VARCHAR(255)  NULL,
  Recipient VARCHAR(1000) NULL,
  Subject   VARCHAR(1000) NULL,
  Body      LONGTEXT      NULL,
  BodyHtml  LONGTEXT      NULL,
  UserName  VARCHAR(255)  NULL,
  Password  VARCHAR(255)  NULL,
  CreatedOn DATETIME      NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- -------------------------------------------------------------------------------------
-- 2. Functions and views
--    T-SQL isnull(a,b) is not defined here: MariaDB accepts a stored function of that
--    name, but an unqualified call isnull(a,b) always reaches the native one-argument
--    ISNULL and fails; the native IFNULL(a,b) does the same job.
-- -------------------------------------------------------------------------------------

-- getdate(): the T-SQL current date and time.
CREATE OR REPLACE FUNCTION getdate() RETURNS DATETIME
NOT DETERMINISTIC NO SQL
RETURN NOW()
GO
-- fn_scGetAppProperty(group, name): the value of one application property, NULL if none.
-- The code calls it with the dbo schema prefix, which the stand-in drops.
CREATE OR REPLACE FUNCTION fn_scGetAppProperty(
  pGroup VARCHAR(50) CHARACTER SET utf8mb4,
  pName  VARCHAR(50) CHARACTER SET utf8mb4)
RETURNS VARCHAR(1000) CHARACTER SET utf8mb4
NOT DETERMINISTIC READS SQL DATA
RETURN (SELECT p.PropertyValue FROM ctAppProperty p
        WHERE p.PropertyGroup = pGroup AND p.PropertyName = pName
        LIMIT 1)
GO
-- vw_ctUser: the users that hold a seat (per-seat licence count): active, not expired.
CREATE OR REPLACE VIEW vw_ctUser AS
SELECT u.IdUser, u.UserName, u.FirstName, u.LastName, u.Title, u.TimeZone,
       u.IPAddress, u.Email, u.SendCredentials, u.Expires, u.Active
FROM ctUser u
WHERE u.Active = 1 AND (u.Expires IS NULL OR u.Expires > NOW())
GO
-- -------------------------------------------------------------------------------------
-- 3. Procedures: login, roles and rights cache (UserManagement, SetCacheRoleRight)
-- -------------------------------------------------------------------------------------

-- The user with this name and password hash, if active and not expired. The only place
-- where login refuses inactive or expired users.
CREATE OR REPLACE PROCEDURE sp_atLoginGetUser(
  IN UserName VARCHAR(50) CHARACTER SET utf8mb4,
  IN Password VARCHAR(50) CHARACTER SET utf8mb4)
BEGIN
  SELECT u.IdUser, u.UserName, u.FirstName, u.LastName, u.Password, u.Title,
         u.IPAddress, u.TimeZone, u.Email
  FROM ctUser u
  WHERE u.UserName = UserName
    AND u.Password = Password
    AND u.Active = 1
    AND (u.Expires IS NULL OR u.Expires > NOW());
END
GO
-- All (project, role) pairs of the user, grouped by project (the caller needs the runs).
CREATE OR REPLACE PROCEDURE sp_atGetUserProjectRoles(
  IN UserId INT)
BEGIN
  SELECT ur.ProjectId, ur.RoleId
  FROM atUserRole ur
  WHERE ur.UserId = UserId
  ORDER BY ur.ProjectId, ur.RoleId;
END
GO
-- The global roles of the user.
CREATE OR REPLACE PROCEDURE sp_atGetUserRoles(
  IN UserId INT)
BEGIN
  SELECT gr.RoleId
  FROM atUserGlobalRole gr
  WHERE gr.UserId = UserId
  ORDER BY gr.RoleId;
END
GO
-- How many of the user-management roles (UserManipulation 8, Administrator 12) the user holds.
CREATE OR REPLACE PROCEDURE sp_atUserIsUserManagementAdministrator(
  IN IdUser INT)
BEGIN
  SELECT COUNT(*) AS RoleCount
  FROM atUserGlobalRole gr
  WHERE gr.UserId = IdUser AND gr.RoleId IN (8, 12);
END
GO
-- RETURN_VALUE 1 when the user has expired (Expires reached) or does not exist, else 0.
CREATE OR REPLACE PROCEDURE sp_ctUserHasExpired(
  IN UserId INT,
  OUT RETURN_VALUE INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ctUser u
             WHERE u.IdUser = UserId
               AND (u.Expires IS NULL OR u.Expires > NOW())) THEN
    SET RETURN_VALUE = 0;
  ELSE
    SET RETURN_VALUE = 1;
  END IF;
END
GO
-- Every (right name, role) pair, ordered by right name (the right cache needs the runs).
CREATE OR REPLACE PROCEDURE sp_atGetRoleRight()
BEGIN
  SELECT r.Name, rr.RoleId
  FROM atRoleRight rr
  JOIN atRight r ON r.IdRight = rr.RightId
  ORDER BY r.Name, rr.RoleId;
END
GO
-- -------------------------------------------------------------------------------------
-- 4. Procedures: users (User pages, UserOverview, Roles/Assignment, TaskControl)
-- -------------------------------------------------------------------------------------

-- All users, for drop-down lists.
CREATE OR REPLACE PROCEDURE sp_tmGetUsers()
BEGIN
  SELECT u.IdUser, u.UserName
  FROM ctUser u
  ORDER BY u.UserName;
END
GO
-- One user (User/Update, User/ResetPassword, UserOverview read the name as Username).
CREATE OR REPLACE PROCEDURE sp_scUserGet(
  IN IdUser INT)
BEGIN
  SELECT u.IdUser, u.UserName AS Username, u.Password, u.FirstName, u.LastName, u.Title,
         u.TimeZone, u.IPAddress, u.Email, u.SendCredentials, u.Expires, u.Active
  FROM ctUser u
  WHERE u.IdUser = IdUser;
END
GO
-- All users with every column (User/Management grid: IdUser second, Active eleventh).
CREATE OR REPLACE PROCEDURE sp_scUserGetAll()
BEGIN
  SELECT u.IdUser, u.UserName, u.Password, u.FirstName, u.LastName, u.Title, u.TimeZone,
         u.IPAddress, u.Email, u.SendCredentials, u.Expires, u.Active
  FROM ctUser u
  ORDER BY u.UserName;
END
GO
-- New user, active. RETURN_VALUE 0 when the user name is taken, else the new IdUser.
CREATE OR REPLACE PROCEDURE sp_ctUserInsert(
  IN UserName        VARCHAR(50)  CHARACTER SET utf8mb4,
  IN Password        VARCHAR(50)  CHARACTER SET utf8mb4,
  IN FirstName       VARCHAR(50)  CHARACTER SET utf8mb4,
  IN LastName        VARCHAR(50)  CHARACTER SET utf8mb4,
  IN Title           VARCHAR(50)  CHARACTER SET utf8mb4,
  IN TimeZone        DECIMAL(5,2),
  IN IPAddress       VARCHAR(50)  CHARACTER SET utf8mb4,
  IN Email           VARCHAR(100) CHARACTER SET utf8mb4,
  IN SendCredentials TINYINT,
  IN Expires         DATETIME,
  OUT RETURN_VALUE   INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ctUser u WHERE u.UserName = UserName) THEN
    SET RETURN_VALUE = 0;
  ELSE
    INSERT INTO ctUser (UserName, Password, FirstName, LastName, Title, TimeZone,
                        IPAddress, Email, SendCredentials, Expires, Active)
    VALUES (UserName, IFNULL(Password, ''), FirstName, LastName, Title, IFNULL(TimeZone, 0),
            IFNULL(IPAddress, ''), Email, IFNULL(SendCredentials, 0), Expires, 1);
    SET RETURN_VALUE = LAST_INSERT_ID();
  END IF;
END
GO
-- Update everything but the password and the Active flag. Expires NULL = never expires.
-- RETURN_VALUE 0 when another user has the name, else 1.
CREATE OR REPLACE PROCEDURE sp_ctUserUpdate(
  IN IdUser          INT,
  IN UserName        VARCHAR(50)  CHARACTER SET utf8mb4,
  IN FirstName       VARCHAR(50)  CHARACTER SET utf8mb4,
  IN LastName        VARCHAR(50)  CHARACTER SET utf8mb4,
  IN Title           VARCHAR(50)  CHARACTER SET utf8mb4,
  IN TimeZone        DECIMAL(5,2),
  IN IPAddress       VARCHAR(50)  CHARACTER SET utf8mb4,
  IN Email           VARCHAR(100) CHARACTER SET utf8mb4,
  IN SendCredentials TINYINT,
  IN Expires         DATETIME,
  OUT RETURN_VALUE   INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ctUser u WHERE u.UserName = UserName AND u.IdUser <> IdUser) THEN
    SET RETURN_VALUE = 0;
  ELSE
    UPDATE ctUser u
    SET u.UserName        = UserName,
        u.FirstName       = FirstName,
        u.LastName        = LastName,
        u.Title           = Title,
        u.TimeZone        = IFNULL(TimeZone, 0),
        u.IPAddress       = IFNULL(IPAddress, ''),
        u.Email           = Email,
        u.SendCredentials = IFNULL(SendCredentials, 0),
        u.Expires         = Expires
    WHERE u.IdUser = IdUser;
    SET RETURN_VALUE = 1;
  END IF;
END
GO
-- Expire the user now (and free his seat).
CREATE OR REPLACE PROCEDURE sp_ctUserExpire(
  IN IdUser INT)
BEGIN
  UPDATE ctUser u SET u.Expires = NOW() WHERE u.IdUser = IdUser;
  DELETE FROM ctActiveUsers WHERE ctActiveUsers.UserId = IdUser;
END
GO
-- Activate or deactivate the user (a deactivated user also loses his seat).
CREATE OR REPLACE PROCEDURE sp_ctUserActivation(
  IN IdUser INT,
  IN Active TINYINT)
BEGIN
  UPDATE ctUser u SET u.Active = IFNULL(Active, 0) WHERE u.IdUser = IdUser;
  IF IFNULL(Active, 0) = 0 THEN
    DELETE FROM ctActiveUsers WHERE ctActiveUsers.UserId = IdUser;
  END IF;
END
GO
-- Set a new password hash.
CREATE OR REPLACE PROCEDURE sp_ctUserResetPassword(
  IN IdUser      INT,
  IN NewPassword VARCHAR(50) CHARACTER SET utf8mb4)
BEGIN
  UPDATE ctUser u SET u.Password = IFNULL(NewPassword, '') WHERE u.IdUser = IdUser;
END
GO
-- -------------------------------------------------------------------------------------
-- 5. Procedures: roles and role assignment (Roles.ascx, Roles/Assignment, Rights/Assignment)
-- -------------------------------------------------------------------------------------

-- Every role (project and global), for the role list of Rights/Assignment: rights can be
-- granted to both kinds (HasRight with and without a project).
CREATE OR REPLACE PROCEDURE sp_atRoleSelect()
BEGIN
  SELECT r.IdRole, r.Description
  FROM atRole r
  ORDER BY r.IsGlobal, r.IdRole;
END
GO
-- Delete an unused role with its rights. RETURN_VALUE 0 when a user holds it, else 1.
CREATE OR REPLACE PROCEDURE sp_atRoleDelete(
  IN RoleId INT,
  OUT RETURN_VALUE INT)
BEGIN
  IF EXISTS (SELECT 1 FROM atUserRole ur WHERE ur.RoleId = RoleId)
     OR EXISTS (SELECT 1 FROM atUserGlobalRole gr WHERE gr.RoleId = RoleId) THEN
    SET RETURN_VALUE = 0;
  ELSE
    DELETE FROM atRoleRight WHERE atRoleRight.RoleId = RoleId;
    DELETE FROM atRole WHERE atRole.IdRole = RoleId;
    SET RETURN_VALUE = 1;
  END IF;
END
GO
-- Every project role, flagged (Selected) when the user holds it in the project.
CREATE OR REPLACE PROCEDURE sp_atUserRoleSelect(
  IN UserId    INT,
  IN ProjectId INT)
BEGIN
  SELECT r.IdRole, r.Description,
         EXISTS (SELECT 1 FROM atUserRole ur
                 WHERE ur.UserId = UserId AND ur.ProjectId = ProjectId
                   AND ur.RoleId = r.IdRole) AS Selected
  FROM atRole r
  WHERE r.IsGlobal = 0
  ORDER BY r.IdRole;
END
GO
-- Every global role, flagged (Selected) when the user holds it.
CREATE OR REPLACE PROCEDURE sp_atUserGlobalRoleSelect(
  IN UserId INT)
BEGIN
  SELECT r.IdRole, r.Description,
         EXISTS (SELECT 1 FROM atUserGlobalRole gr
                 WHERE gr.UserId = UserId AND gr.RoleId = r.IdRole) AS Selected
  FROM atRole r
  WHERE r.IsGlobal = 1
  ORDER BY r.IdRole;
END
GO
-- Give the user a project role in a project (no error if he already has it).
CREATE OR REPLACE PROCEDURE sp_atUserRoleInsert(
  IN UserId    INT,
  IN ProjectId INT,
  IN RoleId    INT)
BEGIN
  INSERT IGNORE INTO atUserRole (UserId, ProjectId, RoleId)
  VALUES (UserId, ProjectId, RoleId);
END
GO
-- Give the user a global role (no error if he already has it).
CREATE OR REPLACE PROCEDURE sp_atUserGlobalRoleInsert(
  IN UserId       INT,
  IN GlobalRoleId INT)
BEGIN
  INSERT IGNORE INTO atUserGlobalRole (UserId, RoleId)
  VALUES (UserId, GlobalRoleId);
END
GO
-- -------------------------------------------------------------------------------------
-- 6. Procedures: rights (Rights/Management, Rights/Assignment)
-- -------------------------------------------------------------------------------------

-- All rights.
CREATE OR REPLACE PROCEDURE sp_atRightSelect()
BEGIN
  SELECT r.IdRight, r.Name, r.Description
  FROM atRight r
  ORDER BY r.Name;
END
GO
-- Set the description of a right.
CREATE OR REPLACE PROCEDURE sp_atRightUpdate(
  IN IdRight     INT,
  IN Description VARCHAR(255) CHARACTER SET utf8mb4)
BEGIN
  UPDATE atRight r SET r.Description = Description WHERE r.IdRight = IdRight;
END
GO
-- Every right, flagged (Selected) when the role grants it. Same order on every call.
CREATE OR REPLACE PROCEDURE sp_atRightsGetSelected(
  IN RoleId INT)
BEGIN
  SELECT r.IdRight, r.Name, r.Description,
         EXISTS (SELECT 1 FROM atRoleRight rr
                 WHERE rr.RoleId = RoleId AND rr.RightId = r.IdRight) AS Selected
  FROM atRight r
  ORDER BY r.Name, r.IdRight;
END
GO
-- Remove every right of the role.
CREATE OR REPLACE PROCEDURE sp_atRoleRightDeleteAll(
  IN RoleId INT)
BEGIN
  DELETE FROM atRoleRight WHERE atRoleRight.RoleId = RoleId;
END
GO
-- Grant a right to the role (no error if already granted).
CREATE OR REPLACE PROCEDURE sp_atRoleRightInsert(
  IN RoleId  INT,
  IN RightId INT)
BEGIN
  INSERT IGNORE INTO atRoleRight (RoleId, RightId)
  VALUES (RoleId, RightId);
END
GO
-- -------------------------------------------------------------------------------------
-- 7. Procedures: projects
--    ct procedures (part 002) pass and read Active as a bit; the sc procedures (part 004)
--    pass and read it as the text 1 or 0 (a bit, True or False is accepted too).
--    Part 004 should extend sp_scProjectGetUser here (RootPath, RightId) rather than
--    define it a second time further down.
-- -------------------------------------------------------------------------------------

-- One project (IdProject given) or all projects (IdProject NULL, the T-SQL default).
CREATE OR REPLACE PROCEDURE sp_ctProjectSelect(
  IN IdProject INT)
BEGIN
  IF IdProject IS NULL THEN
    SELECT p.IdProject, p.Name, p.Description, p.CreatedBy, p.CreatedOn, p.Active
    FROM ctProject p
    ORDER BY p.Name;
  ELSE
    SELECT p.IdProject, p.Name, p.Description, p.CreatedBy, p.CreatedOn, p.Active
    FROM ctProject p
    WHERE p.IdProject = IdProject;
  END IF;
END
GO
-- Update name, description and Active. RETURN_VALUE 0 when another project has the
-- name, else 1.
CREATE OR REPLACE PROCEDURE sp_ctProjectUpdate(
  IN IdProject   INT,
  IN Name        VARCHAR(50) CHARACTER SET utf8mb4,
  IN Description TEXT CHARACTER SET utf8mb4,
  IN Active      TINYINT,
  OUT RETURN_VALUE INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ctProject p WHERE p.Name = Name AND p.IdProject <> IdProject) THEN
    SET RETURN_VALUE = 0;
  ELSE
    UPDATE ctProject p
    SET p.Name        = Name,
        p.Description = Description,
        p.Active      = IFNULL(Active, p.Active)
    WHERE p.IdProject = IdProject;
    SET RETURN_VALUE = 1;
  END IF;
END
GO
-- New project. Active is text: 1, True, T, Y or Yes (any case) = active, other = inactive,
-- NULL = active. RETURN_VALUE 0 when the name is taken, else the new IdProject.
CREATE OR REPLACE PROCEDURE sp_scProjectInsert(
  IN Name        VARCHAR(50) CHARACTER SET utf8mb4,
  IN Description LONGTEXT CHARACTER SET utf8mb4,
  IN CreatedBy   INT,
  IN Active      VARCHAR(5) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ctProject p WHERE p.Name = Name) THEN
    SET RETURN_VALUE = 0;
  ELSE
    INSERT INTO ctProject (Name, Description, CreatedBy, CreatedOn, Active)
    VALUES (Name, Description, CreatedBy, NOW(),
            CASE WHEN Active IS NULL THEN 1
                 WHEN UPPER(TRIM(Active)) IN ('1', 'TRUE', 'T', 'Y', 'YES') THEN 1
                 ELSE 0 END);
    SET RETURN_VALUE = LAST_INSERT_ID();
  END IF;
END
GO
-- The active projects the user may work in: those where he holds any project role, or
-- all of them for holders of the global role ProjectManipulation (9) or Administrator (12).
-- Ordered by name; the first row is the default project (ProjectTrackingState.ProjectId).
-- Columns as 004 maps them (table sp_scProjectGetAll); Active as text 1 or 0.
-- RightId and RootPath are NULL until part 004 brings the tables behind them.
CREATE OR REPLACE PROCEDURE sp_scProjectGetUser(
  IN IdUser INT)
BEGIN
  SELECT p.IdProject, p.Name, p.Description, p.CreatedBy, p.CreatedOn,
         CASE WHEN p.Active = 1 THEN '1' ELSE '0' END AS Active,
         CAST(NULL AS INT) AS RightId,
         CAST(NULL AS CHAR(200)) AS RootPath,
         IdUser AS UserId
  FROM ctProject p
  WHERE p.Active = 1
    AND (EXISTS (SELECT 1 FROM atUserRole ur
                 WHERE ur.UserId = IdUser AND ur.ProjectId = p.IdProject)
         OR EXISTS (SELECT 1 FROM atUserGlobalRole gr
                    WHERE gr.UserId = IdUser AND gr.RoleId IN (9, 12)))
  ORDER BY p.Name;
END
GO
-- -------------------------------------------------------------------------------------
-- 8. Procedures: application properties and mail (Utility)
-- -------------------------------------------------------------------------------------

-- The value of one application property (no row when it does not exist).
CREATE OR REPLACE PROCEDURE sp_ctAppPropertySelect(
  IN PropertyGroup VARCHAR(50) CHARACTER SET utf8mb4,
  IN PropertyName  VARCHAR(50) CHARACTER SET utf8mb4)
BEGIN
  SELECT p.PropertyValue
  FROM ctAppProperty p
  WHERE p.PropertyGroup = PropertyGroup AND p.PropertyName = PropertyName;
END
GO
-- Queue a mail in ctEmailOutbox (nothing is sent from the database). UserName and
-- Password are the SMTP credentials of the sender, BodyHtml an optional HTML body.
CREATE OR REPLACE PROCEDURE sp_ctSendEmail(
  IN `From`   VARCHAR(255)  CHARACTER SET utf8mb4,
  IN `To`     VARCHAR(1000) CHARACTER SET utf8mb4,
  IN Subject  VARCHAR(1000) CHARACTER SET utf8mb4,
  IN Body     LONGTEXT      CHARACTER SET utf8mb4,
  IN UserName VARCHAR(255)  CHARACTER SET utf8mb4,
  IN Password VARCHAR(255)  CHARACTER SET utf8mb4,
  IN BodyHtml LONGTEXT      CHARACTER SET utf8mb4)
BEGIN
  INSERT INTO ctEmailOutbox (Sender, Recipient, Subject, Body, BodyHtml, UserName, Password, CreatedOn)
  VALUES (`From`, `To`, Subject, Body, BodyHtml, UserName, Password, NOW());
END
GO
-- -------------------------------------------------------------------------------------
-- 9. Seed data (inserted only when missing; a repair never overwrites edited values)
-- -------------------------------------------------------------------------------------

-- Roles with the ids of the enums Role (0-7) and GlobalRole (8-12) in 003 Roles.cs.
-- Id 0 needs NO_AUTO_VALUE_ON_ZERO, set for this one statement only.
SET STATEMENT sql_mode = CONCAT(@@sql_mode, ',NO_AUTO_VALUE_ON_ZERO') FOR
INSERT IGNORE INTO atRole (IdRole, Description, IsGlobal) VALUES
  (0,  'Project administrator', 0),
  (1,  'Developer',             0),
  (2,  'Task creator',          0),
  (3,  'Project manager',       0),
  (4,  'Business manager',      0),
  (5,  'Task assignability',    0),
  (6,  'Tester',                0),
  (7,  'Task report',           0),
  (8,  'User management',       1),
  (9,  'Project management',    1),
  (10, 'Roles management',      1),
  (11, 'Rights management',     1),
  (12, 'Administrator',         1)
GO
-- User admin, password admin (MD5 upper-case hex).
INSERT INTO ctUser (UserName, Password, FirstName, LastName, Title, TimeZone, IPAddress,
                    Email, SendCredentials, Expires, Active)
SELECT 'admin', '21232F297A57A5A743894A0E4A801FC3', 'Administrator', '', '', 0, '',
       'admin@localhost', 0, NULL, 1
FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM ctUser u WHERE u.UserName = 'admin')
GO
-- admin holds every global role (8-12).
INSERT IGNORE INTO atUserGlobalRole (UserId, RoleId)
SELECT u.IdUser, r.IdRole
FROM ctUser u
JOIN atRole r ON r.IsGlobal = 1 AND r.IdRole BETWEEN 8 AND 12
WHERE u.UserName = 'admin'
GO
-- Application properties that the install wizard updates (it only updates existing rows).
-- Licence as the wizard writes its Trial choice: one user at a time, no key.
-- The wizard matches the first ten by name alone, so those names must stay unique.
INSERT IGNORE INTO ctAppProperty (PropertyGroup, PropertyName, PropertyValue) VALUES
  ('License',      'LicenseType',        '0'),
  ('License',      'NumberOfLicenses',   '1'),
  ('License',      'FirstName',          'Trial'),
  ('License',      'LastName',           'Trial'),
  ('License',      'CompanyName',        'Trial'),
  ('License',      'LicenseKey',         'Trial'),
  ('Server',       'Application_Alias',  'localhost'),
  ('Server',       'ServerTimeZone',     '0'),
  ('Server',       'SMTPServer',         'localhost'),
  ('Server',       'SMTPAuthRequired',   '0'),
  ('Assignment',   'Email_From',         'projecttracking@localhost'),
  ('Build',        'Email_From',         'projecttracking@localhost'),
  ('Subscription', 'Email_From',         'projecttracking@localhost'),
  ('Comment',      'Email_From',         'projecttracking@localhost'),
  ('Subscription', 'Email_UserName',     ''),
  ('Subscription', 'Email_UserPassword', ''),
  ('Build',        'Email_UserName',     ''),
  ('Build',        'Email_UserPassword', ''),
  ('Assignment',   'Email_UserName',     ''),
  ('Assignment',   'Email_UserPassword', ''),
  ('Comment',      'Email_UserName',     ''),
  ('Comment',      'Email_UserPassword', '')
GO
