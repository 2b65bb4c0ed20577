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
--     routine and view; seed rows are inserted only when missing, except that the
--     built-in roles (ids 0-12) get their default names and grants back on every run.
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
--   PART 004      SourceControl (its own layout at its start)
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
-- unique, so that sp_atGetRoleRight returns each name as one run of rows. Description
-- holds 50 characters, as many as the Rights page (Users.ascx) sends.
CREATE TABLE IF NOT EXISTS atRight (
  IdRight     INT AUTO_INCREMENT PRIMARY KEY,
  Name        VARCHAR(200) NOT NULL,
  Description VARCHAR(50)  NULL,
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
-- A holder of the global role Administrator (12) also gets role 12 in every project and
-- under project -1 (no project), which comes last so that it forms a run of its own:
-- UserManagement.HasRight(name, project) looks at project roles only, and so the rights
-- granted to role 12 (the SourceControl pages, part 004) apply to him in every project.
CREATE OR REPLACE PROCEDURE sp_atGetUserProjectRoles(
  IN UserId INT)
BEGIN
  SELECT x.ProjectId, x.RoleId
  FROM (SELECT ur.ProjectId, ur.RoleId
        FROM atUserRole ur
        WHERE ur.UserId = UserId
        UNION
        SELECT p.IdProject, 12
        FROM ctProject p
        WHERE EXISTS (SELECT 1 FROM atUserGlobalRole gr
                      WHERE gr.UserId = UserId AND gr.RoleId = 12)
        UNION
        SELECT -1, 12
        FROM DUAL
        WHERE EXISTS (SELECT 1 FROM atUserGlobalRole gr
                      WHERE gr.UserId = UserId AND gr.RoleId = 12)) x
  ORDER BY x.ProjectId = -1, x.ProjectId, x.RoleId;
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
  IN Description VARCHAR(50) CHARACTER SET utf8mb4)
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
--    sp_scProjectInsert and sp_scProjectGetUser use the tables of part 004 (scFolder,
--    scUserProjectPath); the other sc project procedures are in part 004.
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
-- New project with its SourceControl root folder (scFolder: Name Root, ParentId NULL,
-- RelativePath one backslash). Active is text: 1, True, T, Y or Yes (any case) = active,
-- other = inactive, NULL = active. RETURN_VALUE 0 when the name is taken, else the new
-- IdProject.
CREATE OR REPLACE PROCEDURE sp_scProjectInsert(
  IN Name        VARCHAR(50) CHARACTER SET utf8mb4,
  IN Description LONGTEXT CHARACTER SET utf8mb4,
  IN CreatedBy   INT,
  IN Active      VARCHAR(5) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  DECLARE vId INT DEFAULT NULL;
  IF EXISTS (SELECT 1 FROM ctProject p WHERE p.Name = Name) THEN
    SET RETURN_VALUE = 0;
  ELSE
    INSERT INTO ctProject (Name, Description, CreatedBy, CreatedOn, Active)
    VALUES (Name, Description, CreatedBy, NOW(),
            CASE WHEN Active IS NULL THEN 1
                 WHEN UPPER(TRIM(Active)) IN ('1', 'TRUE', 'T', 'Y', 'YES') THEN 1
                 ELSE 0 END);
    SET vId = LAST_INSERT_ID();
    INSERT INTO scFolder (ProjectId, ParentId, Name, RelativePath, MasterId, CreatedBy, CreatedOn)
    VALUES (vId, NULL, 'Root', CHAR(92 USING utf8mb4), NULL, CreatedBy, NOW());
    SET RETURN_VALUE = vId;
  END IF;
END
GO
-- The active projects the user may work in: those where he holds any project role, or
-- all of them for holders of the global role ProjectManipulation (9) or Administrator (12).
-- Ordered by name; the first row is the default project (ProjectTrackingState.ProjectId).
-- Columns as 004 maps them (table sp_scProjectGetAll); Active as text 1 or 0.
-- RightId: 12 for a holder of the global role Administrator, else the lowest project role
-- id the user holds in the project (NULL if none). RootPath: the user's working folder for
-- the project (scUserProjectPath), NULL if none is set.
CREATE OR REPLACE PROCEDURE sp_scProjectGetUser(
  IN IdUser INT)
BEGIN
  SELECT p.IdProject, p.Name, p.Description, p.CreatedBy, p.CreatedOn,
         CASE WHEN p.Active = 1 THEN '1' ELSE '0' END AS Active,
         CASE WHEN EXISTS (SELECT 1 FROM atUserGlobalRole g
                           WHERE g.UserId = IdUser AND g.RoleId = 12) THEN 12
              ELSE (SELECT MIN(r.RoleId) FROM atUserRole r
                    WHERE r.UserId = IdUser AND r.ProjectId = p.IdProject) END AS RightId,
         (SELECT upp.RootPath FROM scUserProjectPath upp
          WHERE upp.UserId = IdUser AND upp.ProjectId = p.IdProject) AS RootPath,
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
-- 9. Seed data (inserted only when missing; a repair never overwrites edited values,
--    except the names and grants of the built-in roles, which it sets to their defaults)
-- -------------------------------------------------------------------------------------

-- Roles with the ids of the enums Role (0-7) and GlobalRole (8-12) in 003 Roles.cs, with
-- their default names again on every run (the wizard's repair). Roles added on the Roles
-- page (ids above 12) stay as they are.
-- Id 0 needs NO_AUTO_VALUE_ON_ZERO, set for this one statement only.
SET STATEMENT sql_mode = CONCAT(@@sql_mode, ',NO_AUTO_VALUE_ON_ZERO') FOR
INSERT INTO atRole (IdRole, Description, IsGlobal) VALUES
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
ON DUPLICATE KEY UPDATE Description = VALUES(Description), IsGlobal = VALUES(IsGlobal)
GO
-- The built-in roles lose every grant here; the grant seeds of parts 004 and 005 below give
-- them their default rights again. Grants of the other roles stay.
DELETE FROM atRoleRight WHERE RoleId BETWEEN 0 AND 12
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

-- =====================================================================================
-- PART 004  SOURCECONTROL
--
-- Layout:
--   1. Tables
--   2. Functions and views
--   3. Procedures: users, rights, projects, working folders (client log-in and folders)
--   4. Procedures: folders (tree, main screen, create, rename, delete, shared folders)
--   5. Procedures: file lists (client GetFileList, the action pages, quick deploy)
--   6. Procedures: files (add, check out, check in, undo, download, history, roll back,
--      find, remove)
--   7. Procedures: file types
--   8. Procedures: subscriptions (pages and the scheduler engine)
--   9. Procedures: builds and deploy
--  10. Seed data (statuses, actions, root folders of older projects, page rights)
--
-- Conventions of this part:
--   * Folder paths (scFolder.RelativePath) are relative to the project and start and end
--     with a backslash: the root folder (Name Root, ParentId NULL) has the path made of one
--     backslash, the folder Lib in the folder Src the path \Src\Lib\ and a file a.cs in it
--     the relative path \Src\Lib\a.cs (folder path followed by the file name). Paths are
--     compared without regard to case. Literals use CHAR(92 USING utf8mb4) for the
--     backslash, so that the script does not depend on the server's backslash escaping.
--   * A shared folder (added from another project) has MasterId = the folder it shows. It
--     holds one link row in scFile per file of the master folder: DataFileId points to the
--     master file, which holds status, owner, revisions and history. A file of its own
--     has DataFileId = IdFile. The view vw_scFile gives every file row with the state of
--     its data file. Files of shared folders are read-only (no check out, check in, undo,
--     remove): the fragments of the code test fld.MasterId is null for that.
--   * Revisions keep the file body as the client uploaded it (compressed) with both sizes
--     and the MD5 of the original. Build output files are revisions without a file
--     (FileId NULL), so Client/Download.aspx serves them by RevisionId as well.
--   * The current working folder of a user for a project (RootPath) is the local folder
--     that stands for the project root; local paths are RootPath followed by the relative
--     path (with slashes when RootPath uses slashes only).
-- =====================================================================================

-- -------------------------------------------------------------------------------------
-- 1. Tables
-- -------------------------------------------------------------------------------------

-- Folders of the projects (ctProject). One root folder per project: Name Root, ParentId
-- NULL, RelativePath one backslash. MasterId: the folder of another (or the same) project
-- that a shared folder shows.
CREATE TABLE IF NOT EXISTS scFolder (
  IdFolder     INT AUTO_INCREMENT PRIMARY KEY,
  ProjectId    INT          NOT NULL,
  ParentId     INT          NULL,
  Name         VARCHAR(255) NOT NULL,
  RelativePath VARCHAR(660) NOT NULL,
  MasterId     INT          NULL,
  CreatedBy    INT          NULL,
  CreatedOn    DATETIME     NULL,
  UNIQUE KEY UQ_scFolder_Path (ProjectId, RelativePath),
  KEY IX_scFolder_Name (ProjectId, Name),
  KEY IX_scFolder_ParentId (ParentId),
  KEY IX_scFolder_MasterId (MasterId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- File statuses: IN (checked in), OUT (checked out). A removed file keeps IN and has
-- scFile.Deleted = 1 (shown with the status code DEL).
CREATE TABLE IF NOT EXISTS scFileStatus (
  IdFileStatus INT         NOT NULL PRIMARY KEY,
  Code         VARCHAR(4)  NOT NULL,
  Description  VARCHAR(50) NOT NULL,
  UNIQUE KEY UQ_scFileStatus_Code (Code)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- File types by extension (Configure/File pages). Extension is kept as typed (with or
-- without the dot) and unique.
CREATE TABLE IF NOT EXISTS scFileType (
  IdFileType  INT AUTO_INCREMENT PRIMARY KEY,
  Extension   VARCHAR(20)  NOT NULL,
  Description VARCHAR(100) NULL,
  UNIQUE KEY UQ_scFileType_Extension (Extension)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Files. A file of its own has DataFileId = IdFile and holds the state; a link row of a
-- shared folder has DataFileId = the master file and its own state columns are not used.
-- CurrentOwner: the user who has the file checked out (NULL when checked in).
-- LatestRevisionId: the current revision. Deleted: removed (kept for its history).
CREATE TABLE IF NOT EXISTS scFile (
  IdFile           INT AUTO_INCREMENT PRIMARY KEY,
  FolderId         INT          NOT NULL,
  Name             VARCHAR(255) NOT NULL,
  DataFileId       INT          NULL,
  FileTypeId       INT          NULL,
  FileStatusId     INT          NOT NULL DEFAULT 1,
  CurrentOwner     INT          NULL,
  Deleted          TINYINT(1)   NOT NULL DEFAULT 0,
  LatestRevisionId INT          NULL,
  CreatedBy        INT          NULL,
  CreatedOn        DATETIME     NULL,
  UNIQUE KEY UQ_scFile_FolderName (FolderId, Name),
  KEY IX_scFile_DataFileId (DataFileId),
  KEY IX_scFile_CurrentOwner (CurrentOwner)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Revisions: the stored (compressed) body of each version of a file, or of a build output
-- file (FileId NULL). OriginalSize and CompressedSize in bytes, MD5Sum of the original.
CREATE TABLE IF NOT EXISTS scRevision (
  IdRevision     INT AUTO_INCREMENT PRIMARY KEY,
  FileId         INT          NULL,
  Version        INT          NOT NULL DEFAULT 1,
  OriginalSize   INT          NOT NULL DEFAULT 0,
  CompressedSize INT          NOT NULL DEFAULT 0,
  MD5Sum         CHAR(32)     NULL,
  FileContents   LONGBLOB     NULL,
  Comment        VARCHAR(300) NULL,
  TaskId         INT          NULL,
  UserId         INT          NULL,
  TimeStamp      DATETIME     NOT NULL,
  KEY IX_scRevision_FileId (FileId, Version)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- File actions (history codes, Find's action list): ADD, CO, CI, UCO, DEL, RB.
CREATE TABLE IF NOT EXISTS scFileAction (
  Code        VARCHAR(4)  NOT NULL PRIMARY KEY,
  Description VARCHAR(50) NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- File history: one row per action on a data file, with the revision current after it.
CREATE TABLE IF NOT EXISTS scFileHistory (
  IdHistory  INT AUTO_INCREMENT PRIMARY KEY,
  FileId     INT          NOT NULL,
  ActionCode VARCHAR(4)   NOT NULL,
  UserId     INT          NULL,
  TimeStamp  DATETIME     NOT NULL,
  Comment    VARCHAR(300) NULL,
  RevisionId INT          NULL,
  TaskId     INT          NULL,
  KEY IX_scFileHistory_FileId (FileId),
  KEY IX_scFileHistory_RevisionId (RevisionId),
  KEY IX_scFileHistory_TimeStamp (TimeStamp)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- The local working folder of a user for a project (the folder standing for the root).
CREATE TABLE IF NOT EXISTS scUserProjectPath (
  UserId    INT          NOT NULL,
  ProjectId INT          NOT NULL,
  RootPath  VARCHAR(200) NOT NULL,
  PRIMARY KEY (UserId, ProjectId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Build statuses: 0 Not built, 1 Built (output uploaded).
CREATE TABLE IF NOT EXISTS scBuildStatus (
  IdBuildStatus INT         NOT NULL PRIMARY KEY,
  Description   VARCHAR(50) NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Build definitions of a project. A build holds the revisions current when it was made
-- (scBuildRevision) and the output files uploaded by the client (scBuildFile).
CREATE TABLE IF NOT EXISTS scBuild (
  IdBuild          INT AUTO_INCREMENT PRIMARY KEY,
  ProjectId        INT          NOT NULL,
  Name             VARCHAR(30)  NOT NULL,
  Description      VARCHAR(300) NULL,
  `Timestamp`      DATETIME     NOT NULL,
  BuildCommand     VARCHAR(256) NULL,
  BuildFolder      VARCHAR(300) NULL,
  BuildStatus      INT          NOT NULL DEFAULT 0,
  ClearBuildFolder TINYINT(1)   NOT NULL DEFAULT 0,
  KEY IX_scBuild_ProjectId (ProjectId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- The file revisions of a build, with the file path they had in the project.
CREATE TABLE IF NOT EXISTS scBuildRevision (
  BuildId      INT          NOT NULL,
  RevisionId   INT          NOT NULL,
  RelativePath VARCHAR(660) NOT NULL,
  PRIMARY KEY (BuildId, RelativePath),
  KEY IX_scBuildRevision_RevisionId (RevisionId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Build output files uploaded by the client (path relative to the build folder); the
-- body is the revision RevisionId (FileId NULL).
CREATE TABLE IF NOT EXISTS scBuildFile (
  IdBuildFile  INT AUTO_INCREMENT PRIMARY KEY,
  BuildId      INT          NOT NULL,
  RevisionId   INT          NOT NULL,
  RelativePath VARCHAR(660) NOT NULL,
  UserId       INT          NULL,
  TimeStamp    DATETIME     NOT NULL,
  UNIQUE KEY UQ_scBuildFile_Path (BuildId, RelativePath)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Deploy statuses: SUCC, FAIL.
CREATE TABLE IF NOT EXISTS scDeployStatus (
  Code        VARCHAR(4)  NOT NULL PRIMARY KEY,
  Description VARCHAR(50) NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- The last deploy result of a build for a user.
CREATE TABLE IF NOT EXISTS scBuildDeploy (
  BuildId      INT        NOT NULL,
  UserId       INT        NOT NULL,
  DeployStatus VARCHAR(4) NOT NULL,
  TimeStamp    DATETIME   NOT NULL,
  PRIMARY KEY (BuildId, UserId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- The deploy target (folder or URL) of a user for a project.
CREATE TABLE IF NOT EXISTS scDeploy (
  ProjectId            INT           NOT NULL,
  UserId               INT           NOT NULL,
  DeployURL            VARCHAR(2000) NOT NULL,
  ReceiveNotifications TINYINT(1)    NOT NULL DEFAULT 0,
  PRIMARY KEY (ProjectId, UserId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Subscriptions: a user is told by mail about check-ins of the subscribed files.
-- Type I (immediate, once ChangesCount reaches ChangesMax), D (daily at Hour), W (weekly on
-- Weekday at Hour). Weekday 0-6 from Sunday (.NET DayOfWeek); Hour 0-23. ChangesCount counts the check-ins since the last notification. URL: the host
-- for the link in the mail (empty: the Application_Alias property).
CREATE TABLE IF NOT EXISTS scSubscription (
  IdSubscription INT AUTO_INCREMENT PRIMARY KEY,
  UserId         INT          NOT NULL,
  Description    VARCHAR(300) NULL,
  Type           CHAR(1)      NOT NULL DEFAULT 'I',
  Weekday        INT          NULL,
  Hour           INT          NULL,
  ChangesMax     INT          NOT NULL DEFAULT 1,
  ChangesCount   INT          NOT NULL DEFAULT 0,
  URL            VARCHAR(255) NULL,
  CreatedOn      DATETIME     NULL,
  KEY IX_scSubscription_UserId (UserId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- The files of a subscription (file rows as the user picked them, own or link rows).
CREATE TABLE IF NOT EXISTS scSubscriptionFile (
  SubscriptionId INT NOT NULL,
  FileId         INT NOT NULL,
  PRIMARY KEY (SubscriptionId, FileId),
  KEY IX_scSubscriptionFile_FileId (FileId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- -------------------------------------------------------------------------------------
-- 2. Functions and views
-- -------------------------------------------------------------------------------------

-- A folder path as stored: slashes become backslashes, repeated backslashes one, with a
-- backslash at both ends (an empty path is the root).
CREATE OR REPLACE FUNCTION fn_scNormFolderPath(
  p VARCHAR(1000) CHARACTER SET utf8mb4)
RETURNS VARCHAR(1000) CHARACTER SET utf8mb4
DETERMINISTIC NO SQL
BEGIN
  DECLARE bs VARCHAR(1) CHARACTER SET utf8mb4 DEFAULT CHAR(92 USING utf8mb4);
  DECLARE s  VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT REPLACE(TRIM(IFNULL(p, '')), '/', bs);
  WHILE LOCATE(CONCAT(bs, bs), s) > 0 DO
    SET s = REPLACE(s, CONCAT(bs, bs), bs);
  END WHILE;
  IF LEFT(s, 1) <> bs OR s = '' THEN
    SET s = CONCAT(bs, s);
  END IF;
  IF RIGHT(s, 1) <> bs THEN
    SET s = CONCAT(s, bs);
  END IF;
  RETURN s;
END
GO
-- The local path of a project-relative path (starting with a backslash) for a working
-- folder RootPath: RootPath without trailing separators followed by the relative path,
-- whose backslashes become slashes when RootPath uses slashes only. NULL without RootPath.
CREATE OR REPLACE FUNCTION fn_scLocalPath(
  RootPath VARCHAR(200) CHARACTER SET utf8mb4,
  RelPath  VARCHAR(1000) CHARACTER SET utf8mb4)
RETURNS VARCHAR(1200) CHARACTER SET utf8mb4
DETERMINISTIC NO SQL
BEGIN
  DECLARE bs VARCHAR(1) CHARACTER SET utf8mb4 DEFAULT CHAR(92 USING utf8mb4);
  DECLARE r  VARCHAR(200) CHARACTER SET utf8mb4 DEFAULT TRIM(IFNULL(RootPath, ''));
  DECLARE slashes TINYINT DEFAULT 0;
  IF r = '' THEN
    RETURN NULL;
  END IF;
  SET slashes = (LOCATE('/', r) > 0 AND LOCATE(bs, r) = 0);
  WHILE r <> '' AND (RIGHT(r, 1) = bs OR RIGHT(r, 1) = '/') DO
    SET r = LEFT(r, CHAR_LENGTH(r) - 1);
  END WHILE;
  IF slashes THEN
    RETURN CONCAT(r, REPLACE(IFNULL(RelPath, ''), bs, '/'));
  END IF;
  RETURN CONCAT(r, IFNULL(RelPath, ''));
END
GO
-- A local path or working folder as compared: slashes become backslashes, no trailing
-- backslash.
CREATE OR REPLACE FUNCTION fn_scNormLocalPath(
  p VARCHAR(1000) CHARACTER SET utf8mb4)
RETURNS VARCHAR(1000) CHARACTER SET utf8mb4
DETERMINISTIC NO SQL
BEGIN
  DECLARE bs VARCHAR(1) CHARACTER SET utf8mb4 DEFAULT CHAR(92 USING utf8mb4);
  DECLARE s  VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT REPLACE(TRIM(IFNULL(p, '')), '/', bs);
  WHILE s <> '' AND RIGHT(s, 1) = bs DO
    SET s = LEFT(s, CHAR_LENGTH(s) - 1);
  END WHILE;
  RETURN s;
END
GO
-- The id of a file status by its code.
CREATE OR REPLACE FUNCTION fn_scFileStatusId(
  pCode VARCHAR(4) CHARACTER SET utf8mb4)
RETURNS INT
NOT DETERMINISTIC READS SQL DATA
RETURN (SELECT s.IdFileStatus FROM scFileStatus s WHERE s.Code = pCode LIMIT 1)
GO
-- Every file row with the state of its data file (itself, or for a link row of a shared
-- folder the master file): status, owner, deleted flag, current revision, type, creation.
CREATE OR REPLACE VIEW vw_scFile AS
SELECT f.IdFile, f.FolderId, f.Name, f.DataFileId,
       d.FileTypeId, d.FileStatusId, d.CurrentOwner, d.Deleted, d.LatestRevisionId,
       d.CreatedBy, d.CreatedOn
FROM scFile f
JOIN scFile d ON d.IdFile = f.DataFileId
GO
-- -------------------------------------------------------------------------------------
-- 3. Procedures: users, rights, projects, working folders
-- -------------------------------------------------------------------------------------

-- The user with this name and password hash (Common/scUser.Load, used by the client's
-- VerifyUserCredentials): active and not expired users only.
CREATE OR REPLACE PROCEDURE sp_scGetUser(
  IN UserName VARCHAR(50) CHARACTER SET utf8mb4,
  IN Password VARCHAR(50) CHARACTER SET utf8mb4)
BEGIN
  SELECT u.IdUser, u.IPAddress, u.UserName, u.FirstName, u.LastName, u.Title, u.TimeZone
  FROM ctUser u
  WHERE u.UserName = UserName
    AND u.Password = Password
    AND u.Active = 1
    AND (u.Expires IS NULL OR u.Expires > NOW());
END
GO
-- Update a user with a new password hash (User/ChangePassword, which checks the old
-- password itself). NULL values keep the stored ones. RETURN_VALUE 0 = updated,
-- -1 = no such user or the user name belongs to another user.
CREATE OR REPLACE PROCEDURE sp_scUserUpdate(
  IN IdUser    INT,
  IN UserName  VARCHAR(50) CHARACTER SET utf8mb4,
  IN Password  VARCHAR(50) CHARACTER SET utf8mb4,
  IN FirstName VARCHAR(50) CHARACTER SET utf8mb4,
  IN LastName  VARCHAR(50) CHARACTER SET utf8mb4,
  IN Title     VARCHAR(50) CHARACTER SET utf8mb4,
  IN TimeZone  DECIMAL(5,2),
  IN IPAddress VARCHAR(50) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ctUser u WHERE u.IdUser = IdUser)
     OR EXISTS (SELECT 1 FROM ctUser u WHERE u.UserName = UserName AND u.IdUser <> IdUser) THEN
    SET RETURN_VALUE = -1;
  ELSE
    UPDATE ctUser u
    SET u.UserName  = IFNULL(UserName, u.UserName),
        u.Password  = IFNULL(Password, u.Password),
        u.FirstName = IFNULL(FirstName, u.FirstName),
        u.LastName  = IFNULL(LastName, u.LastName),
        u.Title     = IFNULL(Title, u.Title),
        u.TimeZone  = IFNULL(TimeZone, u.TimeZone),
        u.IPAddress = IFNULL(IPAddress, u.IPAddress)
    WHERE u.IdUser = IdUser;
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- Whether a role of the user grants the right PageName (declared by scPage, which checks
-- rights through the right cache instead). RETURN_VALUE 1 = granted, 0 = not. A holder of
-- the global role Administrator (12) has it in every project (as sp_atGetUserProjectRoles
-- gives it).
CREATE OR REPLACE PROCEDURE sp_scUserPageRightCheck(
  IN UserId   INT,
  IN PageName VARCHAR(300) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  IF EXISTS (SELECT 1 FROM atRight r
             JOIN atRoleRight rr ON rr.RightId = r.IdRight
             WHERE r.Name = PageName
               AND (rr.RoleId IN (SELECT ur.RoleId FROM atUserRole ur WHERE ur.UserId = UserId)
                    OR rr.RoleId IN (SELECT gr.RoleId FROM atUserGlobalRole gr
                                     WHERE gr.UserId = UserId AND gr.RoleId = 12))) THEN
    SET RETURN_VALUE = 1;
  ELSE
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- One project with the columns of sp_scProjectGetUser (Build pages, Folder/Move). UserId is
-- not sent by the code: RightId and RootPath are then NULL.
CREATE OR REPLACE PROCEDURE sp_scProjectGet(
  IN IdProject INT,
  IN UserId    INT)
BEGIN
  SELECT p.IdProject, p.Name, p.Description, p.CreatedBy, p.CreatedOn,
         CASE WHEN p.Active = 1 THEN '1' ELSE '0' END AS Active,
         CASE WHEN UserId IS NULL THEN CAST(NULL AS INT)
              WHEN EXISTS (SELECT 1 FROM atUserGlobalRole gr
                           WHERE gr.UserId = UserId AND gr.RoleId = 12) THEN 12
              ELSE (SELECT MIN(ur.RoleId) FROM atUserRole ur
                    WHERE ur.UserId = UserId AND ur.ProjectId = p.IdProject) END AS RightId,
         (SELECT upp.RootPath FROM scUserProjectPath upp
          WHERE upp.UserId = UserId AND upp.ProjectId = p.IdProject) AS RootPath,
         UserId AS UserId
  FROM ctProject p
  WHERE p.IdProject = IdProject;
END
GO
-- Update a project (declared by the SourceControl pages, not run). Active as text (1,
-- True, T, Y, Yes = active; NULL keeps it). RETURN_VALUE 0 = updated, -1 = no such project
-- or the name belongs to another project.
CREATE OR REPLACE PROCEDURE sp_scProjectUpdate(
  IN IdProject   INT,
  IN Name        VARCHAR(50) CHARACTER SET utf8mb4,
  IN Description LONGTEXT CHARACTER SET utf8mb4,
  IN Active      VARCHAR(5) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ctProject p WHERE p.IdProject = IdProject)
     OR EXISTS (SELECT 1 FROM ctProject p WHERE p.Name = Name AND p.IdProject <> IdProject) THEN
    SET RETURN_VALUE = -1;
  ELSE
    UPDATE ctProject p
    SET p.Name        = IFNULL(Name, p.Name),
        p.Description = Description,
        p.Active      = CASE WHEN Active IS NULL THEN p.Active
                             WHEN UPPER(TRIM(Active)) IN ('1', 'TRUE', 'T', 'Y', 'YES') THEN 1
                             ELSE 0 END
    WHERE p.IdProject = IdProject;
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- Delete the SourceControl data of a project (declared by the SourceControl pages, not
-- run): builds, files with their revisions and history, link rows of other projects that
-- show its files, folders, working folders, deploy targets. DeleteCommonProject (1, True)
-- also deletes the project itself with its role assignments. RETURN_VALUE 0 = done,
-- -1 = no such project.
CREATE OR REPLACE PROCEDURE sp_scProjectDelete(
  IN IdProject           INT,
  IN DeleteCommonProject VARCHAR(5) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ctProject p WHERE p.IdProject = IdProject) THEN
    SET RETURN_VALUE = -1;
  ELSE
    DELETE bd FROM scBuildDeploy bd JOIN scBuild b ON b.IdBuild = bd.BuildId
    WHERE b.ProjectId = IdProject;
    DELETE br FROM scBuildRevision br JOIN scBuild b ON b.IdBuild = br.BuildId
    WHERE b.ProjectId = IdProject;
    DELETE r FROM scRevision r
    JOIN scBuildFile bf ON bf.RevisionId = r.IdRevision
    JOIN scBuild b ON b.IdBuild = bf.BuildId
    WHERE b.ProjectId = IdProject;
    DELETE bf FROM scBuildFile bf JOIN scBuild b ON b.IdBuild = bf.BuildId
    WHERE b.ProjectId = IdProject;
    DELETE b FROM scBuild b WHERE b.ProjectId = IdProject;
    -- Subscription entries of the project's files and of links to them.
    DELETE sf FROM scSubscriptionFile sf
    JOIN scFile x ON x.IdFile = sf.FileId
    JOIN scFile d ON d.IdFile = x.DataFileId
    JOIN scFolder fo ON fo.IdFolder = d.FolderId
    WHERE fo.ProjectId = IdProject;
    DELETE sf FROM scSubscriptionFile sf
    JOIN scFile x ON x.IdFile = sf.FileId
    JOIN scFolder fo ON fo.IdFolder = x.FolderId
    WHERE fo.ProjectId = IdProject;
    -- Link rows anywhere that show the project's files, then the project's own rows.
    DELETE x FROM scFile x
    JOIN scFile d ON d.IdFile = x.DataFileId
    JOIN scFolder fo ON fo.IdFolder = d.FolderId
    WHERE fo.ProjectId = IdProject AND x.IdFile <> d.IdFile;
    DELETE h FROM scFileHistory h
    JOIN scFile d ON d.IdFile = h.FileId
    JOIN scFolder fo ON fo.IdFolder = d.FolderId
    WHERE fo.ProjectId = IdProject;
    DELETE r FROM scRevision r
    JOIN scFile d ON d.IdFile = r.FileId
    JOIN scFolder fo ON fo.IdFolder = d.FolderId
    WHERE fo.ProjectId = IdProject;
    DELETE x FROM scFile x
    JOIN scFolder fo ON fo.IdFolder = x.FolderId
    WHERE fo.ProjectId = IdProject;
    DELETE fo FROM scFolder fo WHERE fo.ProjectId = IdProject;
    DELETE upp FROM scUserProjectPath upp WHERE upp.ProjectId = IdProject;
    DELETE dp FROM scDeploy dp WHERE dp.ProjectId = IdProject;
    IF UPPER(TRIM(IFNULL(DeleteCommonProject, ''))) IN ('1', 'TRUE', 'T', 'Y', 'YES') THEN
      DELETE ur FROM atUserRole ur WHERE ur.ProjectId = IdProject;
      DELETE p FROM ctProject p WHERE p.IdProject = IdProject;
    ELSE
      -- The project stays: it gets a new, empty root folder.
      INSERT INTO scFolder (ProjectId, ParentId, Name, RelativePath, MasterId, CreatedBy, CreatedOn)
      VALUES (IdProject, NULL, 'Root', CHAR(92 USING utf8mb4), NULL, NULL, NOW());
    END IF;
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- RETURN_VALUE = the id of the project with this name, -1 if none (client pages).
CREATE OR REPLACE PROCEDURE sp_scProjectIdGet(
  IN ProjectName VARCHAR(50) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = IFNULL((SELECT p.IdProject FROM ctProject p
                             WHERE p.Name = TRIM(ProjectName) LIMIT 1), -1);
END
GO
-- The projects whose folders the user may add as shared folders (Folder/AddShared): the
-- active projects he may work in. Column 0 = id, column 1 = name.
CREATE OR REPLACE PROCEDURE sp_scGetProjectsToShare(
  IN UserId INT)
BEGIN
  SELECT p.IdProject, p.Name
  FROM ctProject p
  WHERE p.Active = 1
    AND (EXISTS (SELECT 1 FROM atUserRole ur
                 WHERE ur.UserId = UserId AND ur.ProjectId = p.IdProject)
         OR EXISTS (SELECT 1 FROM atUserGlobalRole gr
                    WHERE gr.UserId = UserId AND gr.RoleId IN (9, 12)))
  ORDER BY p.Name;
END
GO
-- Statistics of a project (declared by the main screen, not run): one row with the
-- number of its folders (Folder) and of its files (Files, removed ones not counted).
CREATE OR REPLACE PROCEDURE sp_scGetProjectDetails(
  IN ProjectId INT)
BEGIN
  SELECT (SELECT COUNT(*) FROM scFolder fo WHERE fo.ProjectId = ProjectId) AS Folder,
         (SELECT COUNT(*) FROM vw_scFile f
          JOIN scFolder fo ON fo.IdFolder = f.FolderId
          WHERE fo.ProjectId = ProjectId AND f.Deleted = 0) AS Files;
END
GO
-- Statistics of the user's projects (declared by the main screen, not run): project name,
-- number of folders, number of files (removed ones not counted).
CREATE OR REPLACE PROCEDURE sp_scGetAllProjectDetails(
  IN UserId INT)
BEGIN
  SELECT p.Name AS Project,
         (SELECT COUNT(*) FROM scFolder fo WHERE fo.ProjectId = p.IdProject) AS Folders,
         (SELECT COUNT(*) FROM vw_scFile f
          JOIN scFolder fo ON fo.IdFolder = f.FolderId
          WHERE fo.ProjectId = p.IdProject AND f.Deleted = 0) AS Files
  FROM ctProject p
  WHERE p.Active = 1
    AND (EXISTS (SELECT 1 FROM atUserRole ur
                 WHERE ur.UserId = UserId AND ur.ProjectId = p.IdProject)
         OR EXISTS (SELECT 1 FROM atUserGlobalRole gr
                    WHERE gr.UserId = UserId AND gr.RoleId IN (9, 12)))
  ORDER BY p.Name;
END
GO
-- The user's working folder for the project (no row when none is set).
CREATE OR REPLACE PROCEDURE sp_scUserProjectPathGet(
  IN UserId    INT,
  IN ProjectId INT)
BEGIN
  SELECT upp.UserId, upp.ProjectId, upp.RootPath
  FROM scUserProjectPath upp
  WHERE upp.UserId = UserId AND upp.ProjectId = ProjectId;
END
GO
-- Set the user's working folder for the project (Project/SetLocalFolder); trailing spaces
-- (a fixed-length parameter pads) are dropped, an empty RootPath removes the setting.
-- RETURN_VALUE 0 = done, -1 = no such user or project.
CREATE OR REPLACE PROCEDURE sp_scUserProjectPathInsert(
  IN UserId    INT,
  IN ProjectId INT,
  IN RootPath  VARCHAR(200) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  DECLARE vRoot VARCHAR(200) CHARACTER SET utf8mb4 DEFAULT TRIM(IFNULL(RootPath, ''));
  IF NOT EXISTS (SELECT 1 FROM ctUser u WHERE u.IdUser = UserId)
     OR NOT EXISTS (SELECT 1 FROM ctProject p WHERE p.IdProject = ProjectId) THEN
    SET RETURN_VALUE = -1;
  ELSEIF vRoot = '' THEN
    DELETE upp FROM scUserProjectPath upp
    WHERE upp.UserId = UserId AND upp.ProjectId = ProjectId;
    SET RETURN_VALUE = 0;
  ELSE
    INSERT INTO scUserProjectPath (UserId, ProjectId, RootPath)
    VALUES (UserId, ProjectId, vRoot)
    ON DUPLICATE KEY UPDATE scUserProjectPath.RootPath = vRoot;
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- The local path of a folder for the user (main screen caption, AddRecursive, Remove):
-- column Local Path; no row when the user has no working folder for the project.
CREATE OR REPLACE PROCEDURE sp_scGetFolderPath(
  IN UserId   INT,
  IN FolderId INT)
BEGIN
  SELECT fn_scLocalPath(upp.RootPath, fo.RelativePath) AS `Local Path`
  FROM scFolder fo
  JOIN scUserProjectPath upp ON upp.UserId = UserId AND upp.ProjectId = fo.ProjectId
  WHERE fo.IdFolder = FolderId AND TRIM(upp.RootPath) <> '';
END
GO
-- -------------------------------------------------------------------------------------
-- 4. Procedures: folders
-- -------------------------------------------------------------------------------------

-- All folders of a project, parents before their children (folder tree, Folder/AddShared,
-- Folder/Delete, Folder/Move). Column order is used by the pages: IdFolder, ProjectId,
-- Name, RelativePath, UserId (who made the folder), RightId (not used, NULL).
CREATE OR REPLACE PROCEDURE sp_scGetFoldersForProject(
  IN ProjectId INT)
BEGIN
  SELECT fo.IdFolder, fo.ProjectId, fo.Name, fo.RelativePath,
         fo.CreatedBy AS UserId, CAST(NULL AS INT) AS RightId
  FROM scFolder fo
  WHERE fo.ProjectId = ProjectId
  ORDER BY CHAR_LENGTH(fo.RelativePath) - CHAR_LENGTH(REPLACE(fo.RelativePath, CHAR(92 USING utf8mb4), '')),
           fo.RelativePath;
END
GO
-- The contents of one folder for the main screen grid: its sub-folders (Type Folder,
-- IdFile -1), then its files (Type File, IdFolder = the folder). Removed files only when
-- ShowDeleted is 1 (their Status Code is DEL). File Size = original size of the current
-- revision, Modified = its time, Owner = the user who has the file checked out, Last
-- Action Description = the latest history action.
CREATE OR REPLACE PROCEDURE sp_scGetFolderDetails(
  IN UserId      INT,
  IN FolderId    INT,
  IN ShowDeleted VARCHAR(1) CHARACTER SET utf8mb4)
BEGIN
  SELECT 'Folder' AS Type, -1 AS IdFile, c.IdFolder AS IdFolder, c.Name AS `File Name`,
         CAST(NULL AS INT) AS `File Size`, CAST(NULL AS CHAR(4)) AS `Status Code`,
         CAST(NULL AS CHAR(50)) AS Owner, CAST(NULL AS DATETIME) AS Modified,
         CAST(NULL AS CHAR(50)) AS `Last Action Description`
  FROM scFolder c
  WHERE c.ParentId = FolderId
  UNION ALL
  SELECT 'File', f.IdFile, f.FolderId, f.Name,
         rev.OriginalSize,
         CASE WHEN f.Deleted = 1 THEN 'DEL' ELSE st.Code END,
         uo.UserName,
         rev.TimeStamp,
         (SELECT a.Description FROM scFileHistory h
          JOIN scFileAction a ON a.Code = h.ActionCode
          WHERE h.FileId = f.DataFileId
          ORDER BY h.IdHistory DESC LIMIT 1)
  FROM vw_scFile f
  LEFT JOIN scRevision rev ON rev.IdRevision = f.LatestRevisionId
  LEFT JOIN scFileStatus st ON st.IdFileStatus = f.FileStatusId
  LEFT JOIN ctUser uo ON uo.IdUser = f.CurrentOwner
  WHERE f.FolderId = FolderId
    AND (f.Deleted = 0 OR IFNULL(ShowDeleted, '0') = '1')
  ORDER BY 1 DESC, 4;
END
GO
-- The relative path of a folder (column RelativePath, with a backslash at both ends;
-- Folder/Create appends the new name to it). No row for an unknown folder.
CREATE OR REPLACE PROCEDURE sp_scGetFolderRelativePath(
  IN FolderId INT)
BEGIN
  SELECT fo.RelativePath
  FROM scFolder fo
  WHERE fo.IdFolder = FolderId;
END
GO
-- The name of a folder; no row for a root folder or an unknown one (Folder/Rename).
CREATE OR REPLACE PROCEDURE sp_scGetFolderName(
  IN FolderId INT)
BEGIN
  SELECT fo.Name
  FROM scFolder fo
  WHERE fo.IdFolder = FolderId AND fo.ParentId IS NOT NULL;
END
GO
-- RETURN_VALUE = the id of the project folder with this relative path (slashes or
-- backslashes, leading and trailing ones optional, empty = root), -1 if none (client
-- GetFileList).
CREATE OR REPLACE PROCEDURE sp_scFolderIdGet(
  IN ProjectId    INT,
  IN RelativePath VARCHAR(660) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = IFNULL((SELECT fo.IdFolder FROM scFolder fo
                             WHERE fo.ProjectId = ProjectId
                               AND fo.RelativePath = fn_scNormFolderPath(RelativePath)
                             LIMIT 1), -1);
END
GO
-- (Internal) The folder with this path in the project, made with its missing parents
-- (and the root folder) when it does not exist. pFolderId = its id.
CREATE OR REPLACE PROCEDURE sp_scFolderEnsure(
  IN pProjectId INT,
  IN pPath      VARCHAR(1000) CHARACTER SET utf8mb4,
  IN pUserId    INT,
  OUT pFolderId INT)
BEGIN
  DECLARE bs      VARCHAR(1) CHARACTER SET utf8mb4 DEFAULT CHAR(92 USING utf8mb4);
  DECLARE vRest   VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT SUBSTRING(fn_scNormFolderPath(pPath), 2);
  DECLARE vAcc    VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT bs;
  DECLARE vSeg    VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT '';
  DECLARE vId     INT DEFAULT NULL;
  DECLARE vParent INT DEFAULT NULL;
  SET vId = (SELECT fo.IdFolder FROM scFolder fo
             WHERE fo.ProjectId = pProjectId AND fo.ParentId IS NULL
             ORDER BY fo.IdFolder LIMIT 1);
  IF vId IS NULL THEN
    INSERT INTO scFolder (ProjectId, ParentId, Name, RelativePath, MasterId, CreatedBy, CreatedOn)
    VALUES (pProjectId, NULL, 'Root', bs, NULL, pUserId, NOW());
    SET vId = LAST_INSERT_ID();
  END IF;
  WHILE vRest <> '' DO
    SET vSeg = SUBSTRING_INDEX(vRest, bs, 1);
    SET vRest = SUBSTRING(vRest, CHAR_LENGTH(vSeg) + 2);
    SET vAcc = CONCAT(vAcc, vSeg, bs);
    SET vParent = vId;
    SET vId = (SELECT fo.IdFolder FROM scFolder fo
               WHERE fo.ProjectId = pProjectId AND fo.RelativePath = vAcc LIMIT 1);
    IF vId IS NULL THEN
      INSERT INTO scFolder (ProjectId, ParentId, Name, RelativePath, MasterId, CreatedBy, CreatedOn)
      VALUES (pProjectId, vParent, vSeg, vAcc, NULL, pUserId, NOW());
      SET vId = LAST_INSERT_ID();
    END IF;
  END WHILE;
  SET pFolderId = vId;
END
GO
-- (Internal) Give a shared folder a link row for every file of its master folder that
-- it does not show yet.
CREATE OR REPLACE PROCEDURE sp_scFolderLinkFiles(
  IN pFolderId INT)
BEGIN
  INSERT INTO scFile (FolderId, Name, DataFileId, FileTypeId, FileStatusId, CurrentOwner,
                      Deleted, LatestRevisionId, CreatedBy, CreatedOn)
  SELECT fo.IdFolder, d.Name, d.IdFile, NULL, d.FileStatusId, NULL, 0, NULL, d.CreatedBy, NOW()
  FROM scFolder fo
  JOIN scFile d ON d.FolderId = fo.MasterId AND d.DataFileId = d.IdFile
  WHERE fo.IdFolder = pFolderId
    AND NOT EXISTS (SELECT 1 FROM scFile x WHERE x.FolderId = fo.IdFolder AND x.Name = d.Name);
END
GO
-- New folder of a project (Folder/Create, Folder/AddShared). RelativePath is normalised
-- (slashes, doubled backslashes, missing leading or trailing backslash), missing parent
-- folders are made too. MasterId: the folder this one shares (a shared folder of a shared
-- folder shares the original); the new folder then shows the master's files.
-- RETURN_VALUE = the new IdFolder, -1 = refused (unknown project, the root path, a path
-- that exists already, a name . or .., unknown MasterId).
CREATE OR REPLACE PROCEDURE sp_scFolderInsert(
  IN ProjectId    INT,
  IN RelativePath VARCHAR(660) CHARACTER SET utf8mb4,
  IN MasterId     INT,
  OUT RETURN_VALUE INT)
BEGIN
  DECLARE bs      VARCHAR(1) CHARACTER SET utf8mb4 DEFAULT CHAR(92 USING utf8mb4);
  DECLARE vPath   VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT fn_scNormFolderPath(RelativePath);
  DECLARE vName   VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT '';
  DECLARE vMaster INT DEFAULT NULL;
  DECLARE vParent INT DEFAULT NULL;
  DECLARE vId     INT DEFAULT NULL;
  SET vName = SUBSTRING_INDEX(LEFT(vPath, CHAR_LENGTH(vPath) - 1), bs, -1);
  IF MasterId IS NOT NULL THEN
    SET vMaster = (SELECT IFNULL(m.MasterId, m.IdFolder) FROM scFolder m WHERE m.IdFolder = MasterId);
  END IF;
  IF NOT EXISTS (SELECT 1 FROM ctProject p WHERE p.IdProject = ProjectId)
     OR vPath = bs OR CHAR_LENGTH(vPath) > 660
     OR TRIM(vName) = '' OR vName = '.' OR vName = '..'
     OR EXISTS (SELECT 1 FROM scFolder fo WHERE fo.ProjectId = ProjectId AND fo.RelativePath = vPath)
     OR (MasterId IS NOT NULL AND vMaster IS NULL) THEN
    SET RETURN_VALUE = -1;
  ELSE
    CALL sp_scFolderEnsure(ProjectId, LEFT(vPath, CHAR_LENGTH(vPath) - CHAR_LENGTH(vName) - 1), NULL, vParent);
    INSERT INTO scFolder (ProjectId, ParentId, Name, RelativePath, MasterId, CreatedBy, CreatedOn)
    VALUES (ProjectId, vParent, vName, vPath, vMaster, NULL, NOW());
    SET vId = LAST_INSERT_ID();
    IF vMaster IS NOT NULL THEN
      CALL sp_scFolderLinkFiles(vId);
    END IF;
    SET RETURN_VALUE = vId;
  END IF;
END
GO
-- Share a folder with its sub-tree (Folder/AddShared with sub-folders): every folder of
-- the sub-tree of FolderToAddId becomes a shared folder under DestFolderId, at the
-- destination path followed by the folder's own relative path (as AddShared does for one
-- folder). Paths that exist already are skipped. SourceProjectId is the project of
-- FolderToAddId.
CREATE OR REPLACE PROCEDURE sp_scFolderAddSubfolder(
  IN FolderToAddId   INT,
  IN DestFolderId    INT,
  IN DestProjectId   INT,
  IN SourceProjectId INT)
BEGIN
  DECLARE vSrcProject INT DEFAULT NULL;
  DECLARE vSrcPath    VARCHAR(660) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vDestPath   VARCHAR(660) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vMaxId      INT DEFAULT 0;
  DECLARE vLastLen    INT DEFAULT -1;
  DECLARE vLastId     INT DEFAULT 0;
  DECLARE vNext       INT DEFAULT NULL;
  DECLARE vNextPath   VARCHAR(660) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vRv         INT DEFAULT 0;
  SELECT s.ProjectId, s.RelativePath INTO vSrcProject, vSrcPath
  FROM scFolder s WHERE s.IdFolder = FolderToAddId;
  SELECT d.RelativePath INTO vDestPath
  FROM scFolder d WHERE d.IdFolder = DestFolderId AND d.ProjectId = DestProjectId;
  IF vSrcProject IS NOT NULL AND vDestPath IS NOT NULL THEN
    SET vMaxId = (SELECT MAX(x.IdFolder) FROM scFolder x);
    -- Shallow folders first, so that a parent is shared before its children.
    loopFolders: LOOP
      SET vNext = NULL;
      SELECT s.IdFolder, s.RelativePath INTO vNext, vNextPath
      FROM scFolder s
      WHERE s.ProjectId = vSrcProject
        AND s.IdFolder <= vMaxId
        AND LEFT(s.RelativePath, CHAR_LENGTH(vSrcPath)) = vSrcPath
        AND (CHAR_LENGTH(s.RelativePath) > vLastLen
             OR (CHAR_LENGTH(s.RelativePath) = vLastLen AND s.IdFolder > vLastId))
      ORDER BY CHAR_LENGTH(s.RelativePath), s.IdFolder
      LIMIT 1;
      IF vNext IS NULL THEN
        LEAVE loopFolders;
      END IF;
      SET vLastLen = CHAR_LENGTH(vNextPath);
      SET vLastId = vNext;
      CALL sp_scFolderInsert(DestProjectId, CONCAT(vDestPath, vNextPath), vNext, vRv);
    END LOOP;
  END IF;
END
GO
-- Rename a folder (Folder/Rename): its name and the paths of the folder and its sub-tree
-- change. Nothing changes (and no row counts) for the root, an unknown folder, an empty
-- name, a name with a slash or backslash, . or .., or a name that a sibling has. The page
-- takes a row count above 0 as success: a refused rename changes (and counts) no row.
CREATE OR REPLACE PROCEDURE sp_scFolderRename(
  IN IdFolder INT,
  IN newName  VARCHAR(255) CHARACTER SET utf8mb4)
BEGIN
  DECLARE bs       VARCHAR(1) CHARACTER SET utf8mb4 DEFAULT CHAR(92 USING utf8mb4);
  DECLARE vName    VARCHAR(255) CHARACTER SET utf8mb4 DEFAULT TRIM(IFNULL(newName, ''));
  DECLARE vProject INT DEFAULT NULL;
  DECLARE vParent  INT DEFAULT NULL;
  DECLARE vOld     VARCHAR(660) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vNew     VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT NULL;
  -- No SELECT ... INTO here: it would count as rows of the call (MariaDB adds up the rows
  -- of every statement of a procedure), and a refused rename must count none.
  SET vProject = (SELECT fo.ProjectId FROM scFolder fo WHERE fo.IdFolder = IdFolder);
  SET vParent = (SELECT fo.ParentId FROM scFolder fo WHERE fo.IdFolder = IdFolder);
  SET vOld = (SELECT fo.RelativePath FROM scFolder fo WHERE fo.IdFolder = IdFolder);
  IF vParent IS NOT NULL AND vName <> '' AND vName <> '.' AND vName <> '..'
     AND LOCATE(bs, vName) = 0 AND LOCATE('/', vName) = 0 THEN
    SET vNew = CONCAT((SELECT p.RelativePath FROM scFolder p WHERE p.IdFolder = vParent), vName, bs);
    IF CHAR_LENGTH(vNew) <= 660
       AND NOT EXISTS (SELECT 1 FROM scFolder o
                       WHERE o.ProjectId = vProject AND o.RelativePath = vNew AND o.IdFolder <> IdFolder) THEN
      UPDATE scFolder d
      SET d.RelativePath = CONCAT(vNew, SUBSTRING(d.RelativePath, CHAR_LENGTH(vOld) + 1))
      WHERE d.ProjectId = vProject AND d.IdFolder <> IdFolder
        AND LEFT(d.RelativePath, CHAR_LENGTH(vOld)) = vOld;
      UPDATE scFolder fo
      SET fo.Name = vName, fo.RelativePath = vNew
      WHERE fo.IdFolder = IdFolder;
    END IF;
  END IF;
END
GO
-- Move a folder with its sub-tree and their files under another folder of its project
-- (Folder/Move): the folder keeps its name, its path and those of its sub-tree change.
-- Raises an error, and moves nothing, for the root, an unknown folder, a destination in
-- another project or inside the folder's own sub-tree, or where the destination holds a
-- folder of that name.
CREATE OR REPLACE PROCEDURE sp_scFolderMove(
  IN IdFolder     INT,
  IN DestFolderId INT)
BEGIN
  DECLARE vProject INT DEFAULT NULL;
  DECLARE vParent  INT DEFAULT NULL;
  DECLARE vName    VARCHAR(255) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vOld     VARCHAR(660) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vDest    VARCHAR(660) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vNew     VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT NULL;
  SELECT fo.ProjectId, fo.ParentId, fo.Name, fo.RelativePath INTO vProject, vParent, vName, vOld
  FROM scFolder fo WHERE fo.IdFolder = IdFolder;
  SET vDest = (SELECT d.RelativePath FROM scFolder d
               WHERE d.IdFolder = DestFolderId AND d.ProjectId = vProject);
  SET vNew = CONCAT(vDest, vName, CHAR(92 USING utf8mb4));
  IF vParent IS NULL OR vDest IS NULL OR LEFT(vDest, CHAR_LENGTH(vOld)) = vOld
     OR CHAR_LENGTH(vNew) > 660
     OR EXISTS (SELECT 1 FROM scFolder o
                WHERE o.ProjectId = vProject AND o.RelativePath = vNew AND o.IdFolder <> IdFolder) THEN
    SIGNAL SQLSTATE '45000'
      SET MESSAGE_TEXT = 'The folder can''t be moved there: choose a folder outside it that has no folder of its name.';
  END IF;
  UPDATE scFolder d
  SET d.RelativePath = CONCAT(vNew, SUBSTRING(d.RelativePath, CHAR_LENGTH(vOld) + 1))
  WHERE d.ProjectId = vProject AND d.IdFolder <> IdFolder
    AND LEFT(d.RelativePath, CHAR_LENGTH(vOld)) = vOld;
  UPDATE scFolder fo
  SET fo.ParentId = DestFolderId, fo.RelativePath = vNew
  WHERE fo.IdFolder = IdFolder;
END
GO
-- Delete a folder with its sub-tree and their files (Folder/Delete); the root
-- folder itself stays (only what is in it goes). Files go with their revisions, history
-- and subscription entries, and so do the link rows that show them in shared folders.
-- Raises an error, and deletes nothing, when a revision of a file in the sub-tree belongs
-- to a build. An unknown folder (one deleted with its parent already) is no error.
CREATE OR REPLACE PROCEDURE sp_scFolderDelete(
  IN IdFolder INT)
BEGIN
  DECLARE vProject INT DEFAULT NULL;
  DECLARE vPath    VARCHAR(660) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vLen     INT DEFAULT 0;
  SELECT fo.ProjectId, fo.RelativePath INTO vProject, vPath
  FROM scFolder fo WHERE fo.IdFolder = IdFolder;
  IF vProject IS NOT NULL THEN
    SET vLen = CHAR_LENGTH(vPath);
    IF EXISTS (SELECT 1 FROM scFile d
               JOIN scFolder s ON s.IdFolder = d.FolderId
               JOIN scRevision r ON r.FileId = d.IdFile
               JOIN scBuildRevision br ON br.RevisionId = r.IdRevision
               WHERE s.ProjectId = vProject AND LEFT(s.RelativePath, vLen) = vPath
                 AND d.DataFileId = d.IdFile) THEN
      SIGNAL SQLSTATE '45000'
        SET MESSAGE_TEXT = 'Some files are participating in a project build, and therefore cannot be deleted.';
    END IF;
    -- Subscription entries of the sub-tree's rows and of links to its files.
    DELETE sf FROM scSubscriptionFile sf
    JOIN scFile x ON x.IdFile = sf.FileId
    JOIN scFile d ON d.IdFile = x.DataFileId
    JOIN scFolder s ON s.IdFolder = d.FolderId
    WHERE s.ProjectId = vProject AND LEFT(s.RelativePath, vLen) = vPath;
    DELETE sf FROM scSubscriptionFile sf
    JOIN scFile x ON x.IdFile = sf.FileId
    JOIN scFolder s ON s.IdFolder = x.FolderId
    WHERE s.ProjectId = vProject AND LEFT(s.RelativePath, vLen) = vPath;
    -- Link rows elsewhere that show files of the sub-tree.
    DELETE x FROM scFile x
    JOIN scFile d ON d.IdFile = x.DataFileId
    JOIN scFolder s ON s.IdFolder = d.FolderId
    WHERE s.ProjectId = vProject AND LEFT(s.RelativePath, vLen) = vPath
      AND x.IdFile <> d.IdFile;
    DELETE h FROM scFileHistory h
    JOIN scFile d ON d.IdFile = h.FileId
    JOIN scFolder s ON s.IdFolder = d.FolderId
    WHERE s.ProjectId = vProject AND LEFT(s.RelativePath, vLen) = vPath;
    DELETE r FROM scRevision r
    JOIN scFile d ON d.IdFile = r.FileId
    JOIN scFolder s ON s.IdFolder = d.FolderId
    WHERE s.ProjectId = vProject AND LEFT(s.RelativePath, vLen) = vPath;
    DELETE x FROM scFile x
    JOIN scFolder s ON s.IdFolder = x.FolderId
    WHERE s.ProjectId = vProject AND LEFT(s.RelativePath, vLen) = vPath;
    DELETE s FROM scFolder s
    WHERE s.ProjectId = vProject AND LEFT(s.RelativePath, vLen) = vPath
      AND s.ParentId IS NOT NULL;
  END IF;
END
GO
-- -------------------------------------------------------------------------------------
-- 5. Procedures: file lists
--    All give the columns IdFile, Relative Path, Full Path (the user's local path, NULL
--    without a working folder), MD5 (of the current revision), removed files left out.
--    The query runs as dynamic SQL over vw_scFile f (its columns FileStatusId and
--    CurrentOwner are the only ones of those names), the folder joined as fld, the current
--    revision as rev and the working folder as upp; a SQL fragment of the pages (Condition)
--    is added in parentheses.
-- -------------------------------------------------------------------------------------

-- (Internal) The file list of a folder sub-tree (pFolderId) or of a comma list of file ids
-- (pFileList), filtered by a SQL fragment (pCondition, empty = all).
CREATE OR REPLACE PROCEDURE sp_scFileListSelect(
  IN pUserId    INT,
  IN pFolderId  INT,
  IN pFileList  LONGTEXT CHARACTER SET utf8mb4,
  IN pCondition LONGTEXT CHARACTER SET utf8mb4)
BEGIN
  DECLARE vFilter LONGTEXT CHARACTER SET utf8mb4 DEFAULT '';
  SET @scUserId = pUserId;
  IF pFolderId IS NOT NULL THEN
    SET @scProjectId = NULL;
    SET @scFolderPath = NULL;
    SELECT fo.ProjectId, fo.RelativePath INTO @scProjectId, @scFolderPath
    FROM scFolder fo WHERE fo.IdFolder = pFolderId;
    SET vFilter = ' AND fld.ProjectId = @scProjectId AND LEFT(fld.RelativePath, CHAR_LENGTH(@scFolderPath)) = @scFolderPath';
  ELSE
    -- Spaces and surrounding commas of the id list are dropped.
    SET @scFileList = TRIM(BOTH ',' FROM REPLACE(REPLACE(REPLACE(REPLACE(IFNULL(pFileList, ''),
                      ' ', ''), CHAR(9), ''), CHAR(13), ''), CHAR(10), ''));
    SET vFilter = ' AND FIND_IN_SET(f.IdFile, @scFileList) > 0';
  END IF;
  SET @scSql = CONCAT(
    'SELECT f.IdFile, CONCAT(fld.RelativePath, f.Name) AS `Relative Path`, ',
    'fn_scLocalPath(upp.RootPath, CONCAT(fld.RelativePath, f.Name)) AS `Full Path`, ',
    'rev.MD5Sum AS MD5 ',
    'FROM vw_scFile f ',
    'JOIN scFolder fld ON fld.IdFolder = f.FolderId ',
    'LEFT JOIN scRevision rev ON rev.IdRevision = f.LatestRevisionId ',
    'LEFT JOIN scUserProjectPath upp ON upp.UserId = @scUserId AND upp.ProjectId = fld.ProjectId ',
    'WHERE f.Deleted = 0', vFilter,
    CASE WHEN TRIM(IFNULL(pCondition, '')) = '' THEN ''
         ELSE CONCAT(' AND (', pCondition, ')') END,
    ' ORDER BY fld.RelativePath, f.Name');
  PREPARE scFileListStmt FROM @scSql;
  EXECUTE scFileListStmt;
  DEALLOCATE PREPARE scFileListStmt;
END
GO
-- The files of a comma list of ids (FileList) that meet a SQL fragment of the page
-- (Condition; CheckIn, CheckOut, UndoCheckOut, GetLatestVersion, Remove, Subscription
-- pages). The fragment may use FileStatusId, CurrentOwner, scFileStatus and fld.MasterId.
CREATE OR REPLACE PROCEDURE sp_scGetFileList(
  IN UserId      INT,
  IN FileList    LONGTEXT CHARACTER SET utf8mb4,
  IN `Condition` LONGTEXT CHARACTER SET utf8mb4)
BEGIN
  CALL sp_scFileListSelect(UserId, NULL, FileList, `Condition`);
END
GO
-- All files of the folder and its sub-folders (main screen: History, subscriptions).
CREATE OR REPLACE PROCEDURE sp_scGetRecursiveList(
  IN UserId   INT,
  IN FolderId INT)
BEGIN
  CALL sp_scFileListSelect(UserId, IFNULL(FolderId, -1), NULL, '');
END
GO
-- The files of the sub-tree that the user has checked out, outside shared folders (check in).
CREATE OR REPLACE PROCEDURE sp_scGetRecursiveCheckInList(
  IN UserId   INT,
  IN FolderId INT)
BEGIN
  CALL sp_scFileListSelect(UserId, IFNULL(FolderId, -1), NULL,
    'f.FileStatusId = fn_scFileStatusId(''OUT'') AND f.CurrentOwner = @scUserId AND fld.MasterId IS NULL');
END
GO
-- The checked-in files of the sub-tree, outside shared folders (check out).
CREATE OR REPLACE PROCEDURE sp_scGetRecursiveCheckOutList(
  IN UserId   INT,
  IN FolderId INT)
BEGIN
  CALL sp_scFileListSelect(UserId, IFNULL(FolderId, -1), NULL,
    'f.FileStatusId = fn_scFileStatusId(''IN'') AND f.CurrentOwner IS NULL AND fld.MasterId IS NULL');
END
GO
-- The files of the sub-tree not checked out by the user, shared folders included (get
-- latest version, deploy).
CREATE OR REPLACE PROCEDURE sp_scGetRecursiveGetLatestVersionList(
  IN UserId   INT,
  IN FolderId INT)
BEGIN
  CALL sp_scFileListSelect(UserId, IFNULL(FolderId, -1), NULL,
    'f.CurrentOwner IS NULL OR f.CurrentOwner <> @scUserId');
END
GO
-- The files of the sub-tree that the user has checked out, outside shared folders (undo
-- check out).
CREATE OR REPLACE PROCEDURE sp_scGetRecursiveUndoCheckOutList(
  IN UserId   INT,
  IN FolderId INT)
BEGIN
  CALL sp_scFileListSelect(UserId, IFNULL(FolderId, -1), NULL,
    'f.FileStatusId = fn_scFileStatusId(''OUT'') AND f.CurrentOwner = @scUserId AND fld.MasterId IS NULL');
END
GO
-- The files of the sub-tree that may be removed: outside shared folders, not checked out
-- by another user.
CREATE OR REPLACE PROCEDURE sp_scGetRecursiveRemoveList(
  IN UserId   INT,
  IN FolderId INT)
BEGIN
  CALL sp_scFileListSelect(UserId, IFNULL(FolderId, -1), NULL,
    'fld.MasterId IS NULL AND (f.CurrentOwner IS NULL OR f.CurrentOwner = @scUserId)');
END
GO
-- The files of a comma list of ids for a quick deploy (File/Deploy, CheckInAndDeploy), with
-- an optional SQL fragment (Condition). Columns: IdFile, File Name, File Size, Modified,
-- Relative Path (project-relative with a leading backslash when RelativePath is 1, else
-- the local path), MD5, Full Path. A deploy line is Relative Path without its first
-- character, IdFile and MD5.
CREATE OR REPLACE PROCEDURE sp_scGetQuickDeployFiles(
  IN UserId       INT,
  IN FileList     LONGTEXT CHARACTER SET utf8mb4,
  IN RelativePath TINYINT(1),
  IN `Condition`  LONGTEXT CHARACTER SET utf8mb4)
BEGIN
  SET @scUserId = UserId;
  SET @scFileList = TRIM(BOTH ',' FROM REPLACE(REPLACE(REPLACE(REPLACE(IFNULL(FileList, ''),
                    ' ', ''), CHAR(9), ''), CHAR(13), ''), CHAR(10), ''));
  SET @scSql = CONCAT(
    'SELECT f.IdFile, f.Name AS `File Name`, rev.OriginalSize AS `File Size`, ',
    'rev.TimeStamp AS Modified, ',
    CASE WHEN IFNULL(RelativePath, 1) = 1
         THEN 'CONCAT(fld.RelativePath, f.Name)'
         ELSE 'fn_scLocalPath(upp.RootPath, CONCAT(fld.RelativePath, f.Name))' END,
    ' AS `Relative Path`, rev.MD5Sum AS MD5, ',
    'fn_scLocalPath(upp.RootPath, CONCAT(fld.RelativePath, f.Name)) AS `Full Path` ',
    'FROM vw_scFile f ',
    'JOIN scFolder fld ON fld.IdFolder = f.FolderId ',
    'LEFT JOIN scRevision rev ON rev.IdRevision = f.LatestRevisionId ',
    'LEFT JOIN scUserProjectPath upp ON upp.UserId = @scUserId AND upp.ProjectId = fld.ProjectId ',
    'WHERE f.Deleted = 0 AND f.LatestRevisionId IS NOT NULL ',
    'AND FIND_IN_SET(f.IdFile, @scFileList) > 0',
    CASE WHEN TRIM(IFNULL(`Condition`, '')) = '' THEN ''
         ELSE CONCAT(' AND (', `Condition`, ')') END,
    ' ORDER BY fld.RelativePath, f.Name');
  PREPARE scQuickDeployStmt FROM @scSql;
  EXECUTE scQuickDeployStmt;
  DEALLOCATE PREPARE scQuickDeployStmt;
END
GO
-- -------------------------------------------------------------------------------------
-- 6. Procedures: files
-- -------------------------------------------------------------------------------------

-- (Internal) Map a local file path of a user onto a project: the project whose working
-- folder holds the path (pProjectId when it qualifies, else the longest working folder),
-- the folder path (as stored) and the file name. oProjectId -1 = the path is in none of
-- the user's working folders.
CREATE OR REPLACE PROCEDURE sp_scPathResolve(
  IN pUserId      INT,
  IN pFilePath    VARCHAR(1000) CHARACTER SET utf8mb4,
  IN pProjectId   INT,
  OUT oProjectId  INT,
  OUT oFolderPath VARCHAR(1000) CHARACTER SET utf8mb4,
  OUT oFileName   VARCHAR(1000) CHARACTER SET utf8mb4)
BEGIN
  DECLARE bs    VARCHAR(1) CHARACTER SET utf8mb4 DEFAULT CHAR(92 USING utf8mb4);
  DECLARE vPath VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT REPLACE(TRIM(IFNULL(pFilePath, '')), '/', CHAR(92 USING utf8mb4));
  DECLARE vProj INT DEFAULT NULL;
  DECLARE vRoot VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vRel  VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT '';
  SET oProjectId = -1;
  SET oFolderPath = NULL;
  SET oFileName = NULL;
  SELECT upp.ProjectId, fn_scNormLocalPath(upp.RootPath) INTO vProj, vRoot
  FROM scUserProjectPath upp
  JOIN ctProject p ON p.IdProject = upp.ProjectId
  WHERE upp.UserId = pUserId
    AND TRIM(upp.RootPath) <> ''
    AND CHAR_LENGTH(vPath) > CHAR_LENGTH(fn_scNormLocalPath(upp.RootPath)) + 1
    AND LEFT(vPath, CHAR_LENGTH(fn_scNormLocalPath(upp.RootPath)) + 1) = CONCAT(fn_scNormLocalPath(upp.RootPath), bs)
  ORDER BY (upp.ProjectId = IFNULL(pProjectId, -1)) DESC,
           CHAR_LENGTH(fn_scNormLocalPath(upp.RootPath)) DESC
  LIMIT 1;
  IF vProj IS NOT NULL THEN
    SET vRel = SUBSTRING(vPath, CHAR_LENGTH(vRoot) + 1);
    SET oFileName = SUBSTRING_INDEX(vRel, bs, -1);
    IF TRIM(oFileName) <> '' AND oFileName <> '.' AND oFileName <> '..' THEN
      SET oFolderPath = fn_scNormFolderPath(LEFT(vRel, CHAR_LENGTH(vRel) - CHAR_LENGTH(oFileName)));
      SET oProjectId = vProj;
    END IF;
  END IF;
END
GO
-- Whether a local file may be added (File/AddRecursive). RETURN_VALUE 0 = yes (inside a
-- working folder of the user, not under source control yet), 1 = the file is under source
-- control already, -1 = the path is in none of the user's working folders, -2 = its
-- folder is a shared folder (read-only).
CREATE OR REPLACE PROCEDURE sp_scFileAddValid(
  IN UserId   INT,
  IN FilePath VARCHAR(660) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  DECLARE vProject    INT DEFAULT -1;
  DECLARE vFolderPath VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vName       VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vFolder     INT DEFAULT NULL;
  DECLARE vMaster     INT DEFAULT NULL;
  CALL sp_scPathResolve(UserId, FilePath, NULL, vProject, vFolderPath, vName);
  IF vProject = -1 THEN
    SET RETURN_VALUE = -1;
  ELSE
    SELECT fo.IdFolder, fo.MasterId INTO vFolder, vMaster
    FROM scFolder fo WHERE fo.ProjectId = vProject AND fo.RelativePath = vFolderPath;
    IF vMaster IS NOT NULL THEN
      SET RETURN_VALUE = -2;
    ELSEIF EXISTS (SELECT 1 FROM scFile x
                   WHERE x.FolderId = vFolder AND x.Name = vName AND x.Deleted = 0) THEN
      SET RETURN_VALUE = 1;
    ELSE
      SET RETURN_VALUE = 0;
    END IF;
  END IF;
END
GO
-- Add a new file (client Upload with UserId and FullPath): the local path is mapped onto
-- the project (IdProject, the user's current project, preferred) through the user's
-- working folder; missing folders are made; the file gets its first revision (or, when a
-- removed file of that name exists, comes back with a new revision) and an ADD history
-- row; folders that share its folder show it. RETURN_VALUE = the IdFile, -1 = refused
-- (path outside the working folders, shared folder, file already under source control).
CREATE OR REPLACE PROCEDURE sp_scAddFile(
  IN UserId         INT,
  IN FilePath       VARCHAR(660) CHARACTER SET utf8mb4,
  IN OriginalSize   INT,
  IN CompressedSize INT,
  IN MD5Sum         CHAR(32) CHARACTER SET utf8mb4,
  IN FileContents   LONGBLOB,
  IN TaskId         INT,
  IN IdProject      INT,
  OUT RETURN_VALUE  INT)
BEGIN
  DECLARE vProject    INT DEFAULT -1;
  DECLARE vFolderPath VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vName       VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vExt        VARCHAR(255) CHARACTER SET utf8mb4 DEFAULT '';
  DECLARE vFolder     INT DEFAULT NULL;
  DECLARE vFile       INT DEFAULT NULL;
  DECLARE vDeleted    TINYINT DEFAULT 0;
  DECLARE vType       INT DEFAULT NULL;
  DECLARE vVersion    INT DEFAULT 1;
  DECLARE vRev        INT DEFAULT NULL;
  DECLARE vIn         INT DEFAULT fn_scFileStatusId('IN');
  CALL sp_scPathResolve(UserId, FilePath, IdProject, vProject, vFolderPath, vName);
  IF vProject = -1 OR CHAR_LENGTH(vName) > 255
     OR NOT EXISTS (SELECT 1 FROM ctUser u WHERE u.IdUser = UserId)
     OR EXISTS (SELECT 1 FROM scFolder fo
                WHERE fo.ProjectId = vProject AND fo.RelativePath = vFolderPath
                  AND fo.MasterId IS NOT NULL) THEN
    SET RETURN_VALUE = -1;
  ELSE
    CALL sp_scFolderEnsure(vProject, vFolderPath, UserId, vFolder);
    SELECT x.IdFile, x.Deleted INTO vFile, vDeleted
    FROM scFile x WHERE x.FolderId = vFolder AND x.Name = vName;
    IF vFile IS NOT NULL AND vDeleted = 0 THEN
      SET RETURN_VALUE = -1;
    ELSE
      IF LOCATE('.', vName) > 0 THEN
        SET vExt = SUBSTRING_INDEX(vName, '.', -1);
        SET vType = (SELECT t.IdFileType FROM scFileType t
                     WHERE TRIM(LEADING '.' FROM t.Extension) = vExt LIMIT 1);
      END IF;
      IF vFile IS NULL THEN
        INSERT INTO scFile (FolderId, Name, DataFileId, FileTypeId, FileStatusId, CurrentOwner,
                            Deleted, LatestRevisionId, CreatedBy, CreatedOn)
        VALUES (vFolder, vName, NULL, vType, vIn, NULL, 0, NULL, UserId, NOW());
        SET vFile = LAST_INSERT_ID();
        UPDATE scFile x SET x.DataFileId = vFile WHERE x.IdFile = vFile;
      END IF;
      SET vVersion = IFNULL((SELECT MAX(r.Version) FROM scRevision r WHERE r.FileId = vFile), 0) + 1;
      INSERT INTO scRevision (FileId, Version, OriginalSize, CompressedSize, MD5Sum, FileContents,
                              Comment, TaskId, UserId, TimeStamp)
      VALUES (vFile, vVersion, IFNULL(OriginalSize, 0), IFNULL(CompressedSize, 0), MD5Sum, FileContents,
              NULL, TaskId, UserId, NOW());
      SET vRev = LAST_INSERT_ID();
      UPDATE scFile x
      SET x.FileTypeId = vType, x.FileStatusId = vIn, x.CurrentOwner = NULL, x.Deleted = 0,
          x.LatestRevisionId = vRev
      WHERE x.IdFile = vFile;
      INSERT INTO scFileHistory (FileId, ActionCode, UserId, TimeStamp, Comment, RevisionId, TaskId)
      VALUES (vFile, 'ADD', UserId, NOW(), NULL, vRev, TaskId);
      INSERT INTO scFile (FolderId, Name, DataFileId, FileTypeId, FileStatusId, CurrentOwner,
                          Deleted, LatestRevisionId, CreatedBy, CreatedOn)
      SELECT sh.IdFolder, vName, vFile, NULL, vIn, NULL, 0, NULL, UserId, NOW()
      FROM scFolder sh
      WHERE sh.MasterId = vFolder
        AND NOT EXISTS (SELECT 1 FROM scFile x WHERE x.FolderId = sh.IdFolder AND x.Name = vName);
      SET RETURN_VALUE = vFile;
    END IF;
  END IF;
END
GO
-- Check a file out for the user (File/CheckOut): only a checked-in, not removed file of
-- its own folder (not a shared one). History row CO with the comment.
-- RETURN_VALUE 0 = checked out, -1 = refused (checked out already, removed, shared, unknown).
CREATE OR REPLACE PROCEDURE sp_scFileCheckOut(
  IN IdFile  INT,
  IN UserId  INT,
  IN Comment VARCHAR(300) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  DECLARE vCount INT DEFAULT 0;
  UPDATE scFile d
  JOIN scFolder fo ON fo.IdFolder = d.FolderId
  SET d.FileStatusId = fn_scFileStatusId('OUT'), d.CurrentOwner = UserId
  WHERE d.IdFile = IdFile AND d.DataFileId = d.IdFile AND d.Deleted = 0
    AND d.CurrentOwner IS NULL AND fo.MasterId IS NULL
    AND EXISTS (SELECT 1 FROM ctUser u WHERE u.IdUser = UserId);
  SET vCount = ROW_COUNT();
  IF vCount = 1 THEN
    INSERT INTO scFileHistory (FileId, ActionCode, UserId, TimeStamp, Comment, RevisionId, TaskId)
    SELECT d.IdFile, 'CO', UserId, NOW(), Comment, d.LatestRevisionId, NULL
    FROM scFile d WHERE d.IdFile = IdFile;
    SET RETURN_VALUE = 0;
  ELSE
    SET RETURN_VALUE = -1;
  END IF;
END
GO
-- Check a file in (client Upload): a new revision by the user who has the file checked
-- out, with comment, task and sizes; the file is checked in again (CI history row) and
-- every subscription holding it counts one change. RETURN_VALUE = the new IdRevision,
-- -1 = refused (the file is not checked out, or by another user than UserId when given,
-- removed or unknown).
CREATE OR REPLACE PROCEDURE sp_scFileCheckIn(
  IN IdFile         INT,
  IN Comment        VARCHAR(300) CHARACTER SET utf8mb4,
  IN OriginalSize   INT,
  IN CompressedSize INT,
  IN MD5Sum         CHAR(32) CHARACTER SET utf8mb4,
  IN FileContents   LONGBLOB,
  IN TaskId         INT,
  IN UserId         INT,
  OUT RETURN_VALUE  INT)
BEGIN
  DECLARE vData    INT DEFAULT NULL;
  DECLARE vOwner   INT DEFAULT NULL;
  DECLARE vVersion INT DEFAULT 1;
  DECLARE vRev     INT DEFAULT NULL;
  SELECT d.IdFile, d.CurrentOwner INTO vData, vOwner
  FROM scFile x JOIN scFile d ON d.IdFile = x.DataFileId
  WHERE x.IdFile = IdFile AND d.Deleted = 0;
  IF vData IS NULL OR vOwner IS NULL OR (UserId IS NOT NULL AND vOwner <> UserId) THEN
    SET RETURN_VALUE = -1;
  ELSE
    SET vVersion = IFNULL((SELECT MAX(r.Version) FROM scRevision r WHERE r.FileId = vData), 0) + 1;
    INSERT INTO scRevision (FileId, Version, OriginalSize, CompressedSize, MD5Sum, FileContents,
                            Comment, TaskId, UserId, TimeStamp)
    VALUES (vData, vVersion, IFNULL(OriginalSize, 0), IFNULL(CompressedSize, 0), MD5Sum, FileContents,
            Comment, TaskId, vOwner, NOW());
    SET vRev = LAST_INSERT_ID();
    UPDATE scFile d
    SET d.FileStatusId = fn_scFileStatusId('IN'), d.CurrentOwner = NULL, d.LatestRevisionId = vRev
    WHERE d.IdFile = vData;
    INSERT INTO scFileHistory (FileId, ActionCode, UserId, TimeStamp, Comment, RevisionId, TaskId)
    VALUES (vData, 'CI', vOwner, NOW(), Comment, vRev, TaskId);
    UPDATE scSubscription s
    SET s.ChangesCount = s.ChangesCount + 1
    WHERE EXISTS (SELECT 1 FROM scSubscriptionFile sf
                  JOIN scFile x ON x.IdFile = sf.FileId
                  WHERE sf.SubscriptionId = s.IdSubscription AND x.DataFileId = vData);
    SET RETURN_VALUE = vRev;
  END IF;
END
GO
-- Undo a check out (File/UndoCheckOut; client Upload with NotChanged=1, which sends the
-- session's user; no UserId: whoever has it checked out). History row UCO. RETURN_VALUE 0 = done,
-- -1 = refused (not checked out, or by another user).
CREATE OR REPLACE PROCEDURE sp_scFileUndoCheckOut(
  IN UserId INT,
  IN FileId INT,
  OUT RETURN_VALUE INT)
BEGIN
  DECLARE vData  INT DEFAULT NULL;
  DECLARE vOwner INT DEFAULT NULL;
  SELECT d.IdFile, d.CurrentOwner INTO vData, vOwner
  FROM scFile x JOIN scFile d ON d.IdFile = x.DataFileId
  WHERE x.IdFile = FileId;
  IF vData IS NULL OR vOwner IS NULL OR (UserId IS NOT NULL AND vOwner <> UserId) THEN
    SET RETURN_VALUE = -1;
  ELSE
    UPDATE scFile d
    SET d.FileStatusId = fn_scFileStatusId('IN'), d.CurrentOwner = NULL
    WHERE d.IdFile = vData;
    INSERT INTO scFileHistory (FileId, ActionCode, UserId, TimeStamp, Comment, RevisionId, TaskId)
    SELECT d.IdFile, 'UCO', vOwner, NOW(), NULL, d.LatestRevisionId, NULL
    FROM scFile d WHERE d.IdFile = vData;
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- RETURN_VALUE = the current revision of the file (of its master file for a link row),
-- -1 if none (client Download with FileId).
CREATE OR REPLACE PROCEDURE sp_scGetLatestRevisionOfFile(
  IN FileId INT,
  OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = IFNULL((SELECT d.LatestRevisionId
                             FROM scFile x JOIN scFile d ON d.IdFile = x.DataFileId
                             WHERE x.IdFile = FileId), -1);
END
GO
-- One revision with its stored body (client Download): OriginalSize, CompressedSize,
-- FileContents, and IdRevision, FileId, Version, MD5Sum. No row if unknown.
CREATE OR REPLACE PROCEDURE sp_scRevisionGet(
  IN IdRevision INT)
BEGIN
  SELECT r.IdRevision, r.FileId, r.Version, r.OriginalSize, r.CompressedSize, r.MD5Sum,
         r.FileContents
  FROM scRevision r
  WHERE r.IdRevision = IdRevision;
END
GO
-- The header of File/History: Relative Path, Type Description (by the file type, else by
-- the extension, else Unknown), Created On, Created By, Last Modified (time of the current
-- revision), Current Status, Current Owner.
CREATE OR REPLACE PROCEDURE sp_scFileGetDetails(
  IN FileId INT,
  IN UserId INT)
BEGIN
  SELECT CONCAT(fo.RelativePath, f.Name) AS `Relative Path`,
         COALESCE(t.Description,
                  (SELECT te.Description FROM scFileType te
                   WHERE LOCATE('.', f.Name) > 0
                     AND TRIM(LEADING '.' FROM te.Extension) = SUBSTRING_INDEX(f.Name, '.', -1)
                   LIMIT 1),
                  'Unknown') AS `Type Description`,
         f.CreatedOn AS `Created On`,
         uc.UserName AS `Created By`,
         rev.TimeStamp AS `Last Modified`,
         CASE WHEN f.Deleted = 1 THEN 'Removed' ELSE st.Description END AS `Current Status`,
         uo.UserName AS `Current Owner`
  FROM vw_scFile f
  JOIN scFolder fo ON fo.IdFolder = f.FolderId
  LEFT JOIN scFileType t ON t.IdFileType = f.FileTypeId
  LEFT JOIN scRevision rev ON rev.IdRevision = f.LatestRevisionId
  LEFT JOIN scFileStatus st ON st.IdFileStatus = f.FileStatusId
  LEFT JOIN ctUser uc ON uc.IdUser = f.CreatedBy
  LEFT JOIN ctUser uo ON uo.IdUser = f.CurrentOwner
  WHERE f.IdFile = FileId;
END
GO
-- The history of a file, newest first (File/History): one row per action with the
-- revision current after it: IdFile, IdRevision, TimeStamp, Version, Action, User,
-- Comment, FileSize (original size of that revision), Full Path (the user's local path of
-- the file), Diff File Name (the file name with _v and the version before the extension,
-- for comparing two revisions).
CREATE OR REPLACE PROCEDURE sp_scFileHistoryGet(
  IN FileId INT,
  IN UserId INT)
BEGIN
  SELECT x.IdFile, h.RevisionId AS IdRevision, h.TimeStamp, r.Version,
         a.Description AS Action, u.UserName AS `User`, h.Comment,
         r.OriginalSize AS FileSize,
         fn_scLocalPath(upp.RootPath, CONCAT(fo.RelativePath, x.Name)) AS `Full Path`,
         CASE WHEN LOCATE('.', x.Name) > 0
              THEN CONCAT(LEFT(x.Name, CHAR_LENGTH(x.Name) - CHAR_LENGTH(SUBSTRING_INDEX(x.Name, '.', -1)) - 1),
                          '_v', IFNULL(r.Version, 0), '.', SUBSTRING_INDEX(x.Name, '.', -1))
              ELSE CONCAT(x.Name, '_v', IFNULL(r.Version, 0)) END AS `Diff File Name`
  FROM scFile x
  JOIN scFolder fo ON fo.IdFolder = x.FolderId
  JOIN scFileHistory h ON h.FileId = x.DataFileId
  LEFT JOIN scRevision r ON r.IdRevision = h.RevisionId
  LEFT JOIN scFileAction a ON a.Code = h.ActionCode
  LEFT JOIN ctUser u ON u.IdUser = h.UserId
  LEFT JOIN scUserProjectPath upp ON upp.UserId = UserId AND upp.ProjectId = fo.ProjectId
  WHERE x.IdFile = FileId
  ORDER BY h.IdHistory DESC;
END
GO
-- Roll a file back to a revision (File/History): the newer revisions are deleted with
-- the history rows that point at them, the revision becomes current, and an RB history
-- row says so. RETURN_VALUE 0 = done (also when it is current already), -2 = a newer
-- revision belongs to a build (nothing changed), -1 = unknown revision.
CREATE OR REPLACE PROCEDURE sp_scFileHistoryRollback(
  IN RevisionId INT,
  OUT RETURN_VALUE INT)
BEGIN
  DECLARE vFile    INT DEFAULT NULL;
  DECLARE vVersion INT DEFAULT NULL;
  DECLARE vOwner   INT DEFAULT NULL;
  SELECT r.FileId, r.Version INTO vFile, vVersion
  FROM scRevision r WHERE r.IdRevision = RevisionId;
  IF vFile IS NULL THEN
    SET RETURN_VALUE = -1;
  ELSEIF EXISTS (SELECT 1 FROM scRevision n
                 JOIN scBuildRevision br ON br.RevisionId = n.IdRevision
                 WHERE n.FileId = vFile AND n.Version > vVersion) THEN
    SET RETURN_VALUE = -2;
  ELSE
    IF EXISTS (SELECT 1 FROM scRevision n WHERE n.FileId = vFile AND n.Version > vVersion) THEN
      SET vOwner = (SELECT d.CurrentOwner FROM scFile d WHERE d.IdFile = vFile);
      DELETE h FROM scFileHistory h
      JOIN scRevision n ON n.IdRevision = h.RevisionId
      WHERE n.FileId = vFile AND n.Version > vVersion;
      DELETE n FROM scRevision n WHERE n.FileId = vFile AND n.Version > vVersion;
      UPDATE scFile d SET d.LatestRevisionId = RevisionId WHERE d.IdFile = vFile;
      INSERT INTO scFileHistory (FileId, ActionCode, UserId, TimeStamp, Comment, RevisionId, TaskId)
      VALUES (vFile, 'RB', vOwner, NOW(), CONCAT('Rolled back to version ', vVersion), RevisionId, NULL);
    END IF;
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- The file actions (File/Find): Code, Description.
CREATE OR REPLACE PROCEDURE sp_scGetAllActions()
BEGIN
  SELECT a.Code, a.Description
  FROM scFileAction a
  ORDER BY a.Description;
END
GO
-- Find files of a project (File/Find) by their history: one row per matching action
-- (newest first within a file), or with OnlyLatest only the newest matching action of each
-- file; at most 100 rows with LimitOutput. Filters left out (NULL or empty) do not apply:
-- ModifiedBy (user of the action), ActionCode, ModifiedFrom (inclusive) and ModifiedTo
-- (exclusive) on the action time, Comment (part of the action comment), FileName (part of
-- the relative path of the file; * and the question-mark wildcard are understood).
-- Removed files and files of shared folders are left out. Columns: IdFile, Name,
-- Description (the action and its comment), CreatedBy (who did the action), CreatedOn (of
-- the file), ModifiedOn (time of the action), CurrentOwner, Folder, Status, Extension.
CREATE OR REPLACE PROCEDURE sp_scFileFind(
  IN UserId       INT,
  IN ProjectId    INT,
  IN LimitOutput  TINYINT(1),
  IN OnlyLatest   TINYINT(1),
  IN ModifiedBy   INT,
  IN ModifiedFrom DATETIME,
  IN ModifiedTo   DATETIME,
  IN ActionCode   VARCHAR(4) CHARACTER SET utf8mb4,
  IN Comment      VARCHAR(300) CHARACTER SET utf8mb4,
  IN FileName     VARCHAR(600) CHARACTER SET utf8mb4)
BEGIN
  DECLARE bs       VARCHAR(1) CHARACTER SET utf8mb4 DEFAULT CHAR(92 USING utf8mb4);
  DECLARE vPattern VARCHAR(1300) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vLimit   INT DEFAULT 1000000;
  IF TRIM(IFNULL(FileName, '')) <> '' THEN
    SET vPattern = REPLACE(REPLACE(REPLACE(TRIM(FileName), bs, CONCAT(bs, bs)), '*', '%'),
                           CHAR(63 USING utf8mb4), '_');
    IF LOCATE('*', FileName) = 0 AND LOCATE(CHAR(63 USING utf8mb4), FileName) = 0 THEN
      SET vPattern = CONCAT('%', vPattern, '%');
    END IF;
  END IF;
  IF IFNULL(LimitOutput, 0) = 1 THEN
    SET vLimit = 100;
  END IF;
  SELECT q.IdFile, q.Name, q.Description, q.CreatedBy, q.CreatedOn, q.ModifiedOn,
         q.CurrentOwner, q.Folder, q.Status, q.Extension
  FROM (
    SELECT f.IdFile, f.Name,
           CONCAT(a.Description,
                  CASE WHEN IFNULL(h.Comment, '') = '' THEN '' ELSE CONCAT(': ', h.Comment) END) AS Description,
           uh.UserName AS CreatedBy, f.CreatedOn, h.TimeStamp AS ModifiedOn,
           uo.UserName AS CurrentOwner, fo.RelativePath AS Folder, st.Code AS Status,
           CASE WHEN LOCATE('.', f.Name) > 0 THEN SUBSTRING_INDEX(f.Name, '.', -1) ELSE '' END AS Extension,
           h.IdHistory,
           ROW_NUMBER() OVER (PARTITION BY f.IdFile ORDER BY h.IdHistory DESC) AS RowNo
    FROM scFile f
    JOIN scFolder fo ON fo.IdFolder = f.FolderId
    JOIN scFileHistory h ON h.FileId = f.IdFile
    LEFT JOIN scFileAction a ON a.Code = h.ActionCode
    LEFT JOIN scFileStatus st ON st.IdFileStatus = f.FileStatusId
    LEFT JOIN ctUser uh ON uh.IdUser = h.UserId
    LEFT JOIN ctUser uo ON uo.IdUser = f.CurrentOwner
    WHERE fo.ProjectId = ProjectId
      AND fo.MasterId IS NULL
      AND f.DataFileId = f.IdFile
      AND f.Deleted = 0
      AND (ModifiedBy IS NULL OR h.UserId = ModifiedBy)
      AND (IFNULL(ActionCode, '') = '' OR h.ActionCode = ActionCode)
      AND (ModifiedFrom IS NULL OR h.TimeStamp >= ModifiedFrom)
      AND (ModifiedTo IS NULL OR h.TimeStamp < ModifiedTo)
      AND (IFNULL(Comment, '') = '' OR LOCATE(Comment, IFNULL(h.Comment, '')) > 0)
      AND (vPattern IS NULL OR CONCAT(fo.RelativePath, f.Name) LIKE vPattern)
  ) q
  WHERE IFNULL(OnlyLatest, 0) = 0 OR q.RowNo = 1
  ORDER BY q.Folder, q.Name, q.IdFile, q.IdHistory DESC
  LIMIT vLimit;
END
GO
-- The users of a project (File/Find's user list; TaskControl uses it as well): active
-- users holding a project role in the project, and holders of the global role
-- Administrator (12), who act in every project. Columns IdUser, UserName.
CREATE OR REPLACE PROCEDURE sp_tmUsersSelectUponProject(
  IN ProjectId INT)
BEGIN
  SELECT u.IdUser, u.UserName
  FROM ctUser u
  WHERE u.Active = 1
    AND (EXISTS (SELECT 1 FROM atUserRole ur
                 WHERE ur.UserId = u.IdUser AND ur.ProjectId = ProjectId)
         OR EXISTS (SELECT 1 FROM atUserGlobalRole gr
                    WHERE gr.UserId = u.IdUser AND gr.RoleId = 12))
  ORDER BY u.UserName;
END
GO
-- (Internal) Delete a file of its own for good: its link rows in shared folders,
-- subscription entries, history and revisions.
CREATE OR REPLACE PROCEDURE sp_scFilePurge(
  IN pFileId INT)
BEGIN
  DELETE sf FROM scSubscriptionFile sf
  JOIN scFile x ON x.IdFile = sf.FileId
  WHERE x.DataFileId = pFileId OR x.IdFile = pFileId;
  DELETE x FROM scFile x WHERE x.DataFileId = pFileId AND x.IdFile <> pFileId;
  DELETE h FROM scFileHistory h WHERE h.FileId = pFileId;
  DELETE r FROM scRevision r WHERE r.FileId = pFileId;
  DELETE x FROM scFile x WHERE x.IdFile = pFileId;
END
GO
-- Remove the files of a comma list of ids (File/Remove): each is marked removed (DEL
-- history row; it is checked in again), or with FromDatabase deleted for good with its
-- revisions and history. Skipped: files of shared folders, files checked out by another
-- user, and (for FromDatabase) files with a revision in a build; unknown ids are ignored.
-- RETURN_VALUE 0 = all done, -1 = some were skipped.
CREATE OR REPLACE PROCEDURE sp_scFileListDelete(
  IN UserId       INT,
  IN FileList     LONGTEXT CHARACTER SET utf8mb4,
  IN FromDatabase TINYINT(1),
  OUT RETURN_VALUE INT)
BEGIN
  DECLARE vList    LONGTEXT CHARACTER SET utf8mb4 DEFAULT
    TRIM(BOTH ',' FROM REPLACE(REPLACE(REPLACE(REPLACE(IFNULL(FileList, ''),
         ' ', ''), CHAR(9), ''), CHAR(13), ''), CHAR(10), ''));
  DECLARE vLast    INT DEFAULT 0;
  DECLARE vNext    INT DEFAULT NULL;
  DECLARE vData    INT DEFAULT NULL;
  DECLARE vMaster  INT DEFAULT NULL;
  DECLARE vOwner   INT DEFAULT NULL;
  DECLARE vDeleted TINYINT DEFAULT 0;
  DECLARE vResult  INT DEFAULT 0;
  loopFiles: LOOP
    SET vNext = (SELECT MIN(x.IdFile) FROM scFile x
                 WHERE x.IdFile > vLast AND FIND_IN_SET(x.IdFile, vList) > 0);
    IF vNext IS NULL THEN
      LEAVE loopFiles;
    END IF;
    SET vLast = vNext;
    SELECT x.DataFileId, fo.MasterId, x.CurrentOwner, x.Deleted
    INTO vData, vMaster, vOwner, vDeleted
    FROM scFile x JOIN scFolder fo ON fo.IdFolder = x.FolderId
    WHERE x.IdFile = vNext;
    IF vData <> vNext OR vMaster IS NOT NULL THEN
      SET vResult = -1;
    ELSEIF vOwner IS NOT NULL AND vOwner <> IFNULL(UserId, -1) THEN
      SET vResult = -1;
    ELSEIF IFNULL(FromDatabase, 0) = 1 THEN
      IF EXISTS (SELECT 1 FROM scRevision r
                 JOIN scBuildRevision br ON br.RevisionId = r.IdRevision
                 WHERE r.FileId = vNext) THEN
        SET vResult = -1;
      ELSE
        CALL sp_scFilePurge(vNext);
      END IF;
    ELSEIF vDeleted = 0 THEN
      UPDATE scFile d
      SET d.Deleted = 1, d.FileStatusId = fn_scFileStatusId('IN'), d.CurrentOwner = NULL
      WHERE d.IdFile = vNext;
      INSERT INTO scFileHistory (FileId, ActionCode, UserId, TimeStamp, Comment, RevisionId, TaskId)
      SELECT d.IdFile, 'DEL', UserId, NOW(), NULL, d.LatestRevisionId, NULL
      FROM scFile d WHERE d.IdFile = vNext;
    END IF;
  END LOOP;
  SET RETURN_VALUE = vResult;
END
GO
-- Remove one file (File/Remove's one-by-one mode, not used): as sp_scFileListDelete.
CREATE OR REPLACE PROCEDURE sp_scFileDelete(
  IN UserId       INT,
  IN IdFile       INT,
  IN FromDatabase TINYINT(1),
  OUT RETURN_VALUE INT)
BEGIN
  DECLARE vResult INT DEFAULT 0;
  CALL sp_scFileListDelete(UserId, CAST(IdFile AS CHAR), FromDatabase, vResult);
  SET RETURN_VALUE = vResult;
END
GO
-- -------------------------------------------------------------------------------------
-- 7. Procedures: file types
--    Insert and update report success by their row count (the pages test it above 0; a
--    call counts the rows of all its statements, SELECT ... INTO included): a refused
--    call reads with IF EXISTS and SET only and changes no row.
-- -------------------------------------------------------------------------------------

-- All file types (Configure/File/Types): IdFileType, Extension, Description.
CREATE OR REPLACE PROCEDURE sp_scFileTypeGetAll()
BEGIN
  SELECT t.IdFileType, t.Extension, t.Description
  FROM scFileType t
  ORDER BY t.Extension;
END
GO
-- One file type (Configure/File/TypesUpdate).
CREATE OR REPLACE PROCEDURE sp_scFileTypeGet(
  IN IdFileType INT)
BEGIN
  SELECT t.IdFileType, t.Extension, t.Description
  FROM scFileType t
  WHERE t.IdFileType = IdFileType;
END
GO
-- New file type (Configure/File/TypesAdd). Refused (no row, IdFileType -1, RETURN_VALUE -1)
-- when the extension is empty or used already; else IdFileType and RETURN_VALUE = the new id.
CREATE OR REPLACE PROCEDURE sp_scFileTypeInsert(
  OUT IdFileType  INT,
  IN  Extension   VARCHAR(20) CHARACTER SET utf8mb4,
  IN  Description VARCHAR(100) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  DECLARE vExt VARCHAR(20) CHARACTER SET utf8mb4 DEFAULT TRIM(IFNULL(Extension, ''));
  IF vExt = '' OR EXISTS (SELECT 1 FROM scFileType t WHERE t.Extension = vExt) THEN
    SET IdFileType = -1;
    SET RETURN_VALUE = -1;
  ELSE
    INSERT INTO scFileType (Extension, Description)
    VALUES (vExt, TRIM(IFNULL(Description, '')));
    SET IdFileType = LAST_INSERT_ID();
    SET RETURN_VALUE = IdFileType;
  END IF;
END
GO
-- Update a file type (Configure/File/TypesUpdate). Refused (no row, RETURN_VALUE -1) for
-- an unknown type, an empty extension or one that another type has; else RETURN_VALUE 0.
CREATE OR REPLACE PROCEDURE sp_scFileTypeUpdate(
  IN IdFileType  INT,
  IN Extension   VARCHAR(20) CHARACTER SET utf8mb4,
  IN Description VARCHAR(100) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  DECLARE vExt VARCHAR(20) CHARACTER SET utf8mb4 DEFAULT TRIM(IFNULL(Extension, ''));
  IF vExt = '' OR NOT EXISTS (SELECT 1 FROM scFileType t WHERE t.IdFileType = IdFileType)
     OR EXISTS (SELECT 1 FROM scFileType t WHERE t.Extension = vExt AND t.IdFileType <> IdFileType) THEN
    SET RETURN_VALUE = -1;
  ELSE
    SET RETURN_VALUE = 0;
    UPDATE scFileType t
    SET t.Extension = vExt, t.Description = TRIM(IFNULL(Description, ''))
    WHERE t.IdFileType = IdFileType;
  END IF;
END
GO
-- -------------------------------------------------------------------------------------
-- 8. Procedures: subscriptions (Subscription pages and the scheduler engine)
-- -------------------------------------------------------------------------------------

-- Subscriptions with their user: one (IdSubscription), a user's (UserId), both, or all
-- (neither; the scheduler engine). Columns IdSubscription, UserId, UserName, Description,
-- SendCredentials (of the user), Type, Weekday, Hour, ChangesMax, ChangesCount, URL.
CREATE OR REPLACE PROCEDURE sp_scSubscriptionSelect(
  IN IdSubscription INT,
  IN UserId         INT)
BEGIN
  SELECT s.IdSubscription, s.UserId, u.UserName, s.Description, u.SendCredentials,
         s.Type, s.Weekday, s.Hour, s.ChangesMax, s.ChangesCount, s.URL
  FROM scSubscription s
  JOIN ctUser u ON u.IdUser = s.UserId
  WHERE (IdSubscription IS NULL OR s.IdSubscription = IdSubscription)
    AND (UserId IS NULL OR s.UserId = UserId)
  ORDER BY s.Description, s.IdSubscription;
END
GO
-- New subscription of a user (Subscription/Create). Type I, D or W (anything else is
-- taken as I); Weekday and Hour only when sent; ChangesMax at least 1.
CREATE OR REPLACE PROCEDURE sp_scSubscriptionInsert(
  IN UserId       INT,
  IN Description  VARCHAR(300) CHARACTER SET utf8mb4,
  IN Type         VARCHAR(1) CHARACTER SET utf8mb4,
  IN Weekday      INT,
  IN Hour         INT,
  IN ChangesMax   INT,
  IN ChangesCount INT,
  IN Url          VARCHAR(255) CHARACTER SET utf8mb4)
BEGIN
  INSERT INTO scSubscription (UserId, Description, Type, Weekday, Hour, ChangesMax,
                              ChangesCount, URL, CreatedOn)
  VALUES (UserId, Description,
          CASE WHEN UPPER(TRIM(IFNULL(Type, ''))) IN ('I', 'D', 'W') THEN UPPER(TRIM(Type)) ELSE 'I' END,
          Weekday, Hour, GREATEST(IFNULL(ChangesMax, 1), 1),
          IFNULL(ChangesCount, 0), TRIM(IFNULL(Url, '')), NOW());
END
GO
-- Update a subscription of the user (Subscription/Update; the scheduler engine sets
-- ChangesCount back to 0 through it). Weekday and Hour not sent become NULL.
CREATE OR REPLACE PROCEDURE sp_scSubscriptionUpdate(
  IN IdSubscription INT,
  IN UserId         INT,
  IN Description    VARCHAR(300) CHARACTER SET utf8mb4,
  IN Type           VARCHAR(1) CHARACTER SET utf8mb4,
  IN Weekday        INT,
  IN Hour           INT,
  IN ChangesMax     INT,
  IN ChangesCount   INT,
  IN Url            VARCHAR(255) CHARACTER SET utf8mb4)
BEGIN
  UPDATE scSubscription s
  SET s.Description  = Description,
      s.Type         = CASE WHEN UPPER(TRIM(IFNULL(Type, ''))) IN ('I', 'D', 'W') THEN UPPER(TRIM(Type)) ELSE s.Type END,
      s.Weekday      = Weekday,
      s.Hour         = Hour,
      s.ChangesMax   = GREATEST(IFNULL(ChangesMax, s.ChangesMax), 1),
      s.ChangesCount = IFNULL(ChangesCount, s.ChangesCount),
      s.URL          = TRIM(IFNULL(Url, ''))
  WHERE s.IdSubscription = IdSubscription
    AND (UserId IS NULL OR s.UserId = UserId);
END
GO
-- Delete a subscription with its file list (Subscription/Manage).
CREATE OR REPLACE PROCEDURE sp_scSubscriptionDelete(
  IN IdSubscription INT)
BEGIN
  DELETE sf FROM scSubscriptionFile sf WHERE sf.SubscriptionId = IdSubscription;
  DELETE s FROM scSubscription s WHERE s.IdSubscription = IdSubscription;
END
GO
-- The user's subscriptions for a project (Subscription/SubscribeFiles): those holding a
-- file of the project and those holding no file yet. Columns IdSubscription, Description.
CREATE OR REPLACE PROCEDURE sp_scSubscriptionByProjectSelect(
  IN UserId    INT,
  IN ProjectId INT)
BEGIN
  SELECT s.IdSubscription, s.Description
  FROM scSubscription s
  WHERE s.UserId = UserId
    AND (NOT EXISTS (SELECT 1 FROM scSubscriptionFile sf WHERE sf.SubscriptionId = s.IdSubscription)
         OR EXISTS (SELECT 1 FROM scSubscriptionFile sf
                    JOIN scFile x ON x.IdFile = sf.FileId
                    JOIN scFolder fo ON fo.IdFolder = x.FolderId
                    WHERE sf.SubscriptionId = s.IdSubscription AND fo.ProjectId = ProjectId))
  ORDER BY s.Description, s.IdSubscription;
END
GO
-- The files of a subscription (Subscription/SubscribeFiles, GetLatest, scheduler engine):
-- FileId, Relative Path (SubscribeFiles adds FileId as the third column of its table, so
-- the column names are exactly these two).
CREATE OR REPLACE PROCEDURE sp_scSubscriptionFilesSelect(
  IN SubscriptionId INT)
BEGIN
  SELECT sf.FileId, CONCAT(fo.RelativePath, x.Name) AS `Relative Path`
  FROM scSubscriptionFile sf
  JOIN scFile x ON x.IdFile = sf.FileId
  JOIN scFolder fo ON fo.IdFolder = x.FolderId
  WHERE sf.SubscriptionId = SubscriptionId
  ORDER BY fo.RelativePath, x.Name;
END
GO
-- Empty a subscription's file list (Subscription/SubscribeFiles, before inserting).
CREATE OR REPLACE PROCEDURE sp_scSubscriptionFileDeleteAll(
  IN SubscriptionId INT)
BEGIN
  DELETE sf FROM scSubscriptionFile sf WHERE sf.SubscriptionId = SubscriptionId;
END
GO
-- Add a file to a subscription (no error when it is there already or unknown).
CREATE OR REPLACE PROCEDURE sp_scSubscriptionFileInsert(
  IN SubscriptionId INT,
  IN FileId         INT)
BEGIN
  INSERT IGNORE INTO scSubscriptionFile (SubscriptionId, FileId)
  SELECT s.IdSubscription, x.IdFile
  FROM scSubscription s
  JOIN scFile x ON x.IdFile = FileId
  WHERE s.IdSubscription = SubscriptionId;
END
GO
-- The subscriber's working folder for the project of the subscription's files
-- (Subscription/GetLatest): scalar RootPath, or -1 when the subscription has no files,
-- they lie in more than one project, or no working folder is set.
CREATE OR REPLACE PROCEDURE sp_scSubscriptionRootPathSelect(
  IN SubscriptionId INT)
BEGIN
  SELECT IFNULL((SELECT upp.RootPath
                 FROM scSubscription s
                 JOIN scUserProjectPath upp ON upp.UserId = s.UserId
                 WHERE s.IdSubscription = SubscriptionId
                   AND upp.ProjectId = (SELECT MIN(fo.ProjectId)
                                        FROM scSubscriptionFile sf
                                        JOIN scFile x ON x.IdFile = sf.FileId
                                        JOIN scFolder fo ON fo.IdFolder = x.FolderId
                                        WHERE sf.SubscriptionId = SubscriptionId)
                   AND (SELECT COUNT(DISTINCT fo.ProjectId)
                        FROM scSubscriptionFile sf
                        JOIN scFile x ON x.IdFile = sf.FileId
                        JOIN scFolder fo ON fo.IdFolder = x.FolderId
                        WHERE sf.SubscriptionId = SubscriptionId) = 1
                 LIMIT 1), '-1') AS RootPath;
END
GO
-- -------------------------------------------------------------------------------------
-- 9. Procedures: builds and deploy
--    Build statistics: BuildFiles* = the uploaded output files, TotalFiles* = the file
--    revisions of the build (count, original size, compressed size in bytes).
-- -------------------------------------------------------------------------------------

-- Builds with their status description and statistics.
CREATE OR REPLACE VIEW vw_scBuild AS
SELECT b.IdBuild, b.ProjectId, b.Name, b.Description, b.`Timestamp`, b.BuildCommand,
       b.BuildFolder, b.BuildStatus, b.ClearBuildFolder,
       IFNULL(st.Description, '') AS BuildStatusDescription,
       (SELECT COUNT(*) FROM scBuildFile bf WHERE bf.BuildId = b.IdBuild) AS BuildFilesCount,
       (SELECT CAST(IFNULL(SUM(r.OriginalSize), 0) AS SIGNED) FROM scBuildFile bf
        JOIN scRevision r ON r.IdRevision = bf.RevisionId
        WHERE bf.BuildId = b.IdBuild) AS BuildFilesSize,
       (SELECT CAST(IFNULL(SUM(r.CompressedSize), 0) AS SIGNED) FROM scBuildFile bf
        JOIN scRevision r ON r.IdRevision = bf.RevisionId
        WHERE bf.BuildId = b.IdBuild) AS BuildFilesCompressedSize,
       (SELECT COUNT(*) FROM scBuildRevision br WHERE br.BuildId = b.IdBuild) AS TotalFilesCount,
       (SELECT CAST(IFNULL(SUM(r.OriginalSize), 0) AS SIGNED) FROM scBuildRevision br
        JOIN scRevision r ON r.IdRevision = br.RevisionId
        WHERE br.BuildId = b.IdBuild) AS TotalFilesSize,
       (SELECT CAST(IFNULL(SUM(r.CompressedSize), 0) AS SIGNED) FROM scBuildRevision br
        JOIN scRevision r ON r.IdRevision = br.RevisionId
        WHERE br.BuildId = b.IdBuild) AS TotalFilesCompressedSize
FROM scBuild b
LEFT JOIN scBuildStatus st ON st.IdBuildStatus = b.BuildStatus
GO
-- One build (Build/Edit): IdBuild, ProjectId, Name, Description, Timestamp, BuildCommand,
-- BuildFolder, BuildStatus, ClearBuildFolder, BuildStatusDescription and the statistics.
CREATE OR REPLACE PROCEDURE sp_scBuildGet(
  IN BuildId INT)
BEGIN
  SELECT v.IdBuild, v.ProjectId, v.Name, v.Description, v.`Timestamp`, v.BuildCommand,
         v.BuildFolder, v.BuildStatus, v.ClearBuildFolder, v.BuildStatusDescription,
         v.BuildFilesCount, v.BuildFilesSize, v.BuildFilesCompressedSize,
         v.TotalFilesCount, v.TotalFilesSize, v.TotalFilesCompressedSize
  FROM vw_scBuild v
  WHERE v.IdBuild = BuildId;
END
GO
-- The row a new build starts from (Build/Edit without BuildId): IdBuild -1, the name
-- Build n, command, folder and clear flag of the project's latest build, status Not built,
-- and as TotalFiles the files the build would hold.
CREATE OR REPLACE PROCEDURE sp_scBuildGetDefaults(
  IN ProjectId INT)
BEGIN
  -- A TINYINT(1) variable, so that the column comes back as a bit (bool) as in sp_scBuildGet.
  DECLARE vClear TINYINT(1) DEFAULT 0;
  SET vClear = IFNULL((SELECT b.ClearBuildFolder FROM scBuild b
                       WHERE b.ProjectId = ProjectId
                       ORDER BY b.IdBuild DESC LIMIT 1), 0);
  SELECT -1 AS IdBuild, p.IdProject AS ProjectId,
         CONCAT('Build ', (SELECT COUNT(*) FROM scBuild b WHERE b.ProjectId = p.IdProject) + 1) AS Name,
         '' AS Description, NOW() AS `Timestamp`,
         IFNULL(lb.BuildCommand, '') AS BuildCommand,
         IFNULL(lb.BuildFolder, '') AS BuildFolder,
         CAST(0 AS INT) AS BuildStatus,
         vClear AS ClearBuildFolder,
         IFNULL((SELECT st.Description FROM scBuildStatus st WHERE st.IdBuildStatus = 0), '') AS BuildStatusDescription,
         0 AS BuildFilesCount, 0 AS BuildFilesSize, 0 AS BuildFilesCompressedSize,
         (SELECT COUNT(*) FROM vw_scFile f
          JOIN scFolder fo ON fo.IdFolder = f.FolderId
          WHERE fo.ProjectId = p.IdProject AND f.Deleted = 0
            AND f.LatestRevisionId IS NOT NULL) AS TotalFilesCount,
         (SELECT CAST(IFNULL(SUM(r.OriginalSize), 0) AS SIGNED) FROM vw_scFile f
          JOIN scFolder fo ON fo.IdFolder = f.FolderId
          JOIN scRevision r ON r.IdRevision = f.LatestRevisionId
          WHERE fo.ProjectId = p.IdProject AND f.Deleted = 0) AS TotalFilesSize,
         (SELECT CAST(IFNULL(SUM(r.CompressedSize), 0) AS SIGNED) FROM vw_scFile f
          JOIN scFolder fo ON fo.IdFolder = f.FolderId
          JOIN scRevision r ON r.IdRevision = f.LatestRevisionId
          WHERE fo.ProjectId = p.IdProject AND f.Deleted = 0) AS TotalFilesCompressedSize
  FROM ctProject p
  LEFT JOIN scBuild lb ON lb.IdBuild = (SELECT MAX(b2.IdBuild) FROM scBuild b2
                                        WHERE b2.ProjectId = p.IdProject)
  WHERE p.IdProject = ProjectId;
END
GO
-- The builds of a project, newest first (Build/Manage): the columns of sp_scBuildGet and
-- DeployStatusDescription, the user's last deploy result (Not deployed when none).
CREATE OR REPLACE PROCEDURE sp_scBuildGetAllForProject(
  IN ProjectId INT,
  IN UserId    INT)
BEGIN
  SELECT v.IdBuild, v.ProjectId, v.Name, v.Description, v.`Timestamp`, v.BuildCommand,
         v.BuildFolder, v.BuildStatus, v.ClearBuildFolder, v.BuildStatusDescription,
         IFNULL((SELECT ds.Description FROM scBuildDeploy bd
                 JOIN scDeployStatus ds ON ds.Code = bd.DeployStatus
                 WHERE bd.BuildId = v.IdBuild AND bd.UserId = UserId), 'Not deployed') AS DeployStatusDescription,
         v.BuildFilesCount, v.BuildFilesSize, v.BuildFilesCompressedSize,
         v.TotalFilesCount, v.TotalFilesSize, v.TotalFilesCompressedSize
  FROM vw_scBuild v
  WHERE v.ProjectId = ProjectId
  ORDER BY v.`Timestamp` DESC, v.IdBuild DESC;
END
GO
-- The current revision of every file of the project (shared folders included, removed
-- files left out): what a new build would hold (Build/Edit). IdRevision, File Name (the
-- relative path), Modified On, File Size, MD5Sum.
CREATE OR REPLACE PROCEDURE sp_scGetCurrentBuild(
  IN ProjectId INT)
BEGIN
  SELECT rev.IdRevision, CONCAT(fo.RelativePath, f.Name) AS `File Name`,
         rev.TimeStamp AS `Modified On`, rev.OriginalSize AS `File Size`, rev.MD5Sum
  FROM vw_scFile f
  JOIN scFolder fo ON fo.IdFolder = f.FolderId
  JOIN scRevision rev ON rev.IdRevision = f.LatestRevisionId
  WHERE fo.ProjectId = ProjectId AND f.Deleted = 0
  ORDER BY fo.RelativePath, f.Name;
END
GO
-- The contents of a build (Build/Edit, the build and deploy pages), two result sets with
-- the columns IdRevision, File Name, Modified On, File Size, MD5Sum: first the file
-- revisions of the build, then its uploaded output files. File Name: with RelativePath 1
-- the path without its leading backslash (as a deploy line wants it); else, for a given
-- UserId with a working folder, the local path of the file (outputs keep the relative
-- path), otherwise the relative path with its leading backslash.
CREATE OR REPLACE PROCEDURE sp_scGetBuild(
  IN UserId       INT,
  IN BuildId      INT,
  IN RelativePath TINYINT(1))
BEGIN
  DECLARE bs VARCHAR(1) CHARACTER SET utf8mb4 DEFAULT CHAR(92 USING utf8mb4);
  SELECT br.RevisionId AS IdRevision,
         CASE WHEN IFNULL(RelativePath, 0) = 1 THEN SUBSTRING(br.RelativePath, 2)
              ELSE IFNULL(fn_scLocalPath(upp.RootPath, br.RelativePath), br.RelativePath) END AS `File Name`,
         r.TimeStamp AS `Modified On`, r.OriginalSize AS `File Size`, r.MD5Sum
  FROM scBuildRevision br
  JOIN scBuild b ON b.IdBuild = br.BuildId
  JOIN scRevision r ON r.IdRevision = br.RevisionId
  LEFT JOIN scUserProjectPath upp ON upp.UserId = UserId AND upp.ProjectId = b.ProjectId
  WHERE br.BuildId = BuildId
  ORDER BY br.RelativePath;
  SELECT bf.RevisionId AS IdRevision,
         CASE WHEN IFNULL(RelativePath, 0) = 1 THEN bf.RelativePath
              ELSE CONCAT(bs, bf.RelativePath) END AS `File Name`,
         r.TimeStamp AS `Modified On`, r.OriginalSize AS `File Size`, r.MD5Sum
  FROM scBuildFile bf
  JOIN scRevision r ON r.IdRevision = bf.RevisionId
  WHERE bf.BuildId = BuildId
  ORDER BY bf.RelativePath;
END
GO
-- New build of a project (Build/Edit): it holds the current revision of every file of the
-- project. RETURN_VALUE = the new IdBuild, -1 = unknown project or empty name.
CREATE OR REPLACE PROCEDURE sp_scBuildInsert(
  IN ProjectId        INT,
  IN Name             VARCHAR(30) CHARACTER SET utf8mb4,
  IN Description      VARCHAR(300) CHARACTER SET utf8mb4,
  IN BuildCommand     VARCHAR(256) CHARACTER SET utf8mb4,
  IN BuildFolder      VARCHAR(300) CHARACTER SET utf8mb4,
  IN ClearBuildFolder TINYINT(1),
  OUT RETURN_VALUE    INT)
BEGIN
  DECLARE vId INT DEFAULT NULL;
  IF NOT EXISTS (SELECT 1 FROM ctProject p WHERE p.IdProject = ProjectId)
     OR TRIM(IFNULL(Name, '')) = '' THEN
    SET RETURN_VALUE = -1;
  ELSE
    INSERT INTO scBuild (ProjectId, Name, Description, `Timestamp`, BuildCommand, BuildFolder,
                         BuildStatus, ClearBuildFolder)
    VALUES (ProjectId, TRIM(Name), Description, NOW(), BuildCommand, BuildFolder, 0,
            IFNULL(ClearBuildFolder, 0));
    SET vId = LAST_INSERT_ID();
    INSERT INTO scBuildRevision (BuildId, RevisionId, RelativePath)
    SELECT vId, f.LatestRevisionId, CONCAT(fo.RelativePath, f.Name)
    FROM vw_scFile f
    JOIN scFolder fo ON fo.IdFolder = f.FolderId
    WHERE fo.ProjectId = ProjectId AND f.Deleted = 0 AND f.LatestRevisionId IS NOT NULL;
    SET RETURN_VALUE = vId;
  END IF;
END
GO
-- Update a build's definition (Build/Edit); BuildStatus NULL (the page never sends it)
-- keeps the status. RETURN_VALUE 0 = updated, -1 = unknown build or empty name.
CREATE OR REPLACE PROCEDURE sp_scBuildUpdate(
  IN BuildId          INT,
  IN Name             VARCHAR(30) CHARACTER SET utf8mb4,
  IN Description      VARCHAR(300) CHARACTER SET utf8mb4,
  IN BuildCommand     VARCHAR(256) CHARACTER SET utf8mb4,
  IN BuildFolder      VARCHAR(300) CHARACTER SET utf8mb4,
  IN BuildStatus      INT,
  IN ClearBuildFolder TINYINT(1),
  OUT RETURN_VALUE    INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM scBuild b WHERE b.IdBuild = BuildId)
     OR TRIM(IFNULL(Name, '')) = '' THEN
    SET RETURN_VALUE = -1;
  ELSE
    UPDATE scBuild b
    SET b.Name = TRIM(Name), b.Description = Description, b.BuildCommand = BuildCommand,
        b.BuildFolder = BuildFolder, b.BuildStatus = IFNULL(BuildStatus, b.BuildStatus),
        b.ClearBuildFolder = IFNULL(ClearBuildFolder, b.ClearBuildFolder)
    WHERE b.IdBuild = BuildId;
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- Delete a build with its file list, output files and deploy results (Build/Manage).
-- RETURN_VALUE 0 = deleted, -1 = unknown build.
CREATE OR REPLACE PROCEDURE sp_scBuildDelete(
  IN IdBuild INT,
  OUT RETURN_VALUE INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM scBuild b WHERE b.IdBuild = IdBuild) THEN
    SET RETURN_VALUE = -1;
  ELSE
    DELETE bd FROM scBuildDeploy bd WHERE bd.BuildId = IdBuild;
    DELETE br FROM scBuildRevision br WHERE br.BuildId = IdBuild;
    DELETE r FROM scRevision r
    JOIN scBuildFile bf ON bf.RevisionId = r.IdRevision
    WHERE bf.BuildId = IdBuild;
    DELETE bf FROM scBuildFile bf WHERE bf.BuildId = IdBuild;
    DELETE b FROM scBuild b WHERE b.IdBuild = IdBuild;
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- Store one build output file (client Upload with BuildId and BuildFolder): FilePath is
-- the local path of the file, kept relative to BuildFolder (a file of that path replaces
-- the earlier one); the build becomes Built. RETURN_VALUE = the IdBuildFile, -1 = unknown
-- build or no path.
CREATE OR REPLACE PROCEDURE sp_scAddBuildFile(
  IN UserId         INT,
  IN BuildId        INT,
  IN BuildFolder    VARCHAR(300) CHARACTER SET utf8mb4,
  IN FilePath       VARCHAR(660) CHARACTER SET utf8mb4,
  IN OriginalSize   INT,
  IN CompressedSize INT,
  IN MD5Sum         CHAR(32) CHARACTER SET utf8mb4,
  IN FileContents   LONGBLOB,
  OUT RETURN_VALUE  INT)
BEGIN
  DECLARE bs      VARCHAR(1) CHARACTER SET utf8mb4 DEFAULT CHAR(92 USING utf8mb4);
  DECLARE vFolder VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT fn_scNormLocalPath(BuildFolder);
  DECLARE vPath   VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT REPLACE(TRIM(IFNULL(FilePath, '')), '/', CHAR(92 USING utf8mb4));
  DECLARE vRev    INT DEFAULT NULL;
  IF vFolder <> '' AND CHAR_LENGTH(vPath) > CHAR_LENGTH(vFolder) + 1
     AND LEFT(vPath, CHAR_LENGTH(vFolder) + 1) = CONCAT(vFolder, bs) THEN
    SET vPath = SUBSTRING(vPath, CHAR_LENGTH(vFolder) + 2);
  END IF;
  WHILE LEFT(vPath, 1) = bs DO
    SET vPath = SUBSTRING(vPath, 2);
  END WHILE;
  IF NOT EXISTS (SELECT 1 FROM scBuild b WHERE b.IdBuild = BuildId)
     OR vPath = '' OR CHAR_LENGTH(vPath) > 660 THEN
    SET RETURN_VALUE = -1;
  ELSE
    DELETE r FROM scRevision r
    JOIN scBuildFile bf ON bf.RevisionId = r.IdRevision
    WHERE bf.BuildId = BuildId AND bf.RelativePath = vPath;
    DELETE bf FROM scBuildFile bf WHERE bf.BuildId = BuildId AND bf.RelativePath = vPath;
    INSERT INTO scRevision (FileId, Version, OriginalSize, CompressedSize, MD5Sum, FileContents,
                            Comment, TaskId, UserId, TimeStamp)
    VALUES (NULL, 1, IFNULL(OriginalSize, 0), IFNULL(CompressedSize, 0), MD5Sum, FileContents,
            NULL, NULL, UserId, NOW());
    SET vRev = LAST_INSERT_ID();
    INSERT INTO scBuildFile (BuildId, RevisionId, RelativePath, UserId, TimeStamp)
    VALUES (BuildId, vRev, vPath, UserId, NOW());
    SET RETURN_VALUE = LAST_INSERT_ID();
    UPDATE scBuild b SET b.BuildStatus = 1 WHERE b.IdBuild = BuildId;
  END IF;
END
GO
-- Clear a build's uploaded output files (Build/Manage; client Upload with Init=1 before a
-- build uploads its output); the build becomes Not built. RETURN_VALUE 0 = done,
-- -1 = unknown build.
CREATE OR REPLACE PROCEDURE sp_scBuildDeleteBuildFiles(
  IN BuildId INT,
  OUT RETURN_VALUE INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM scBuild b WHERE b.IdBuild = BuildId) THEN
    SET RETURN_VALUE = -1;
  ELSE
    DELETE r FROM scRevision r
    JOIN scBuildFile bf ON bf.RevisionId = r.IdRevision
    WHERE bf.BuildId = BuildId;
    DELETE bf FROM scBuildFile bf WHERE bf.BuildId = BuildId;
    UPDATE scBuild b SET b.BuildStatus = 0 WHERE b.IdBuild = BuildId;
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- Store the user's deploy result of a build (UI/Build/ServerDeployItem): DeployStatus SUCC
-- or FAIL. RETURN_VALUE 0 = stored, -1 = unknown build, user or status.
CREATE OR REPLACE PROCEDURE sp_scDeployStatusUpdate(
  IN BuildId      INT,
  IN UserId       INT,
  IN DeployStatus VARCHAR(4) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM scBuild b WHERE b.IdBuild = BuildId)
     OR NOT EXISTS (SELECT 1 FROM ctUser u WHERE u.IdUser = UserId)
     OR NOT EXISTS (SELECT 1 FROM scDeployStatus ds WHERE ds.Code = DeployStatus) THEN
    SET RETURN_VALUE = -1;
  ELSE
    INSERT INTO scBuildDeploy (BuildId, UserId, DeployStatus, TimeStamp)
    VALUES (BuildId, UserId, UPPER(DeployStatus), NOW())
    ON DUPLICATE KEY UPDATE scBuildDeploy.DeployStatus = UPPER(DeployStatus),
                            scBuildDeploy.TimeStamp = NOW();
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- The user's deploy target for the project (File/Deploy controls, Build/DeploySetup):
-- ProjectId, UserId, DeployURL, ReceiveNotifications; no row when none is set.
CREATE OR REPLACE PROCEDURE sp_scGetDeploy(
  IN ProjectId INT,
  IN UserId    INT)
BEGIN
  SELECT dp.ProjectId, dp.UserId, dp.DeployURL, dp.ReceiveNotifications
  FROM scDeploy dp
  WHERE dp.ProjectId = ProjectId AND dp.UserId = UserId;
END
GO
-- Set the user's deploy target for the project (Build/DeploySetup); trailing spaces of
-- the fixed-length parameter are dropped, an empty DeployURI removes the setting.
-- RETURN_VALUE 0 = done, -1 = unknown user or project.
CREATE OR REPLACE PROCEDURE sp_scDeployUpdate(
  IN ProjectId            INT,
  IN UserId               INT,
  IN DeployURI            VARCHAR(2000) CHARACTER SET utf8mb4,
  IN ReceiveNotifications TINYINT(1),
  OUT RETURN_VALUE        INT)
BEGIN
  DECLARE vUrl VARCHAR(2000) CHARACTER SET utf8mb4 DEFAULT TRIM(IFNULL(DeployURI, ''));
  IF NOT EXISTS (SELECT 1 FROM ctUser u WHERE u.IdUser = UserId)
     OR NOT EXISTS (SELECT 1 FROM ctProject p WHERE p.IdProject = ProjectId) THEN
    SET RETURN_VALUE = -1;
  ELSEIF vUrl = '' THEN
    DELETE dp FROM scDeploy dp WHERE dp.ProjectId = ProjectId AND dp.UserId = UserId;
    SET RETURN_VALUE = 0;
  ELSE
    INSERT INTO scDeploy (ProjectId, UserId, DeployURL, ReceiveNotifications)
    VALUES (ProjectId, UserId, vUrl, IFNULL(ReceiveNotifications, 0))
    ON DUPLICATE KEY UPDATE scDeploy.DeployURL = vUrl,
                            scDeploy.ReceiveNotifications = IFNULL(ReceiveNotifications, 0);
    SET RETURN_VALUE = 0;
  END IF;
END
GO
-- -------------------------------------------------------------------------------------
-- 10. Seed data (inserted only when missing)
-- -------------------------------------------------------------------------------------

-- File statuses.
INSERT IGNORE INTO scFileStatus (IdFileStatus, Code, Description) VALUES
  (1, 'IN',  'Checked in'),
  (2, 'OUT', 'Checked out')
GO
-- File actions of the history.
INSERT IGNORE INTO scFileAction (Code, Description) VALUES
  ('ADD', 'Added'),
  ('CO',  'Checked out'),
  ('CI',  'Checked in'),
  ('UCO', 'Check out undone'),
  ('DEL', 'Removed'),
  ('RB',  'Rolled back')
GO
-- Build statuses.
INSERT IGNORE INTO scBuildStatus (IdBuildStatus, Description) VALUES
  (0, 'Not built'),
  (1, 'Built')
GO
-- Deploy statuses.
INSERT IGNORE INTO scDeployStatus (Code, Description) VALUES
  ('SUCC', 'Succeeded'),
  ('FAIL', 'Failed')
GO
-- A root folder for every project that has none (projects made before this part).
INSERT INTO scFolder (ProjectId, ParentId, Name, RelativePath, MasterId, CreatedBy, CreatedOn)
SELECT p.IdProject, NULL, 'Root', CHAR(92 USING utf8mb4), NULL, p.CreatedBy, NOW()
FROM ctProject p
WHERE NOT EXISTS (SELECT 1 FROM scFolder fo WHERE fo.ProjectId = p.IdProject AND fo.ParentId IS NULL)
GO
-- A right for every SourceControl page, named as scPage checks it: the page path relative
-- to the SourceControl folder with backslashes (written here with slashes). Description:
-- SourceControl page and the path; where that would pass the 50 characters of the column,
-- SourceControl and the path without UI/ and .aspx. A description longer than 50 (an
-- older default) gets the new one; the others stay.
INSERT INTO atRight (Name, Description)
SELECT REPLACE(pg.n, '/', CHAR(92 USING utf8mb4)),
       IF(CHAR_LENGTH(pg.n) > 31,
          CONCAT('SourceControl ', SUBSTRING(pg.n, 4, CHAR_LENGTH(pg.n) - 8)),
          CONCAT('SourceControl page ', pg.n))
FROM (SELECT 'Default.aspx' AS n
  UNION ALL SELECT 'UI/scMain.aspx'
  UNION ALL SELECT 'UI/scMainFull.aspx'
  UNION ALL SELECT 'UI/ActiveXProblem.aspx'
  UNION ALL SELECT 'UI/NoProjectFolder.aspx'
  UNION ALL SELECT 'UI/Project/Select.aspx'
  UNION ALL SELECT 'UI/Project/SetLocalFolder.aspx'
  UNION ALL SELECT 'UI/File/GetLatestVersion.aspx'
  UNION ALL SELECT 'UI/File/History.aspx'
  UNION ALL SELECT 'UI/File/Find.aspx'
  UNION ALL SELECT 'UI/Configure/Main.aspx'
  UNION ALL SELECT 'UI/Configure/Preferences.aspx'
  UNION ALL SELECT 'UI/User/ChangePassword.aspx'
  UNION ALL SELECT 'UI/Subscription/Manage.aspx'
  UNION ALL SELECT 'UI/Subscription/Create.aspx'
  UNION ALL SELECT 'UI/Subscription/Update.aspx'
  UNION ALL SELECT 'UI/Subscription/SubscribeFiles.aspx'
  UNION ALL SELECT 'UI/Subscription/GetLatest.aspx'
  UNION ALL SELECT 'UI/Build/Manage.aspx'
  UNION ALL SELECT 'UI/Build/Get.aspx'
  UNION ALL SELECT 'UI/Build/Deploy.aspx'
  UNION ALL SELECT 'UI/Build/DeploySetup.aspx'
  UNION ALL SELECT 'UI/Build/ServerDeployProgress.aspx'
  UNION ALL SELECT 'UI/File/Deploy.aspx'
  UNION ALL SELECT 'UI/File/Add.aspx'
  UNION ALL SELECT 'UI/File/AddRecursive.aspx'
  UNION ALL SELECT 'UI/File/CheckIn.aspx'
  UNION ALL SELECT 'UI/File/CheckOut.aspx'
  UNION ALL SELECT 'UI/File/UndoCheckOut.aspx'
  UNION ALL SELECT 'UI/File/Remove.aspx'
  UNION ALL SELECT 'UI/File/CheckInAndDeploy.aspx'
  UNION ALL SELECT 'UI/Folder/AddShared.aspx'
  UNION ALL SELECT 'UI/Folder/Create.aspx'
  UNION ALL SELECT 'UI/Folder/Rename.aspx'
  UNION ALL SELECT 'UI/Folder/Delete.aspx'
  UNION ALL SELECT 'UI/Folder/Move.aspx'
  UNION ALL SELECT 'UI/Configure/File/Types.aspx'
  UNION ALL SELECT 'UI/Configure/File/TypesAdd.aspx'
  UNION ALL SELECT 'UI/Configure/File/TypesUpdate.aspx'
  UNION ALL SELECT 'UI/Subscription/Scheduler/ControlPanel.aspx'
  UNION ALL SELECT 'UI/Build/Edit.aspx'
  UNION ALL SELECT 'UI/Build/Build.aspx') pg
ON DUPLICATE KEY UPDATE
  Description = IF(CHAR_LENGTH(atRight.Description) > 50, VALUES(Description), atRight.Description)
GO
-- Grants of the page rights, given again on every run (see part 002): every page to the
-- project roles Project administrator (0), Developer (1) and Project manager (3) and to
-- Administrator (12, which sp_atGetUserProjectRoles gives its holders in every project);
-- browsing, history, get latest, find, preferences, password and subscriptions to the
-- other project roles (2, 4, 5, 6, 7); builds (manage, get, deploy) and file deploy to
-- Tester (6) as well.
INSERT INTO atRoleRight (RoleId, RightId)
SELECT ro.IdRole, r.IdRight
FROM atRight r
JOIN atRole ro ON ro.IdRole IN (0, 1, 2, 3, 4, 5, 6, 7, 12)
WHERE REPLACE(r.Name, CHAR(92 USING utf8mb4), '/') IN (
    'Default.aspx', 'UI/scMain.aspx', 'UI/scMainFull.aspx', 'UI/ActiveXProblem.aspx',
    'UI/NoProjectFolder.aspx', 'UI/Project/Select.aspx', 'UI/Project/SetLocalFolder.aspx',
    'UI/File/GetLatestVersion.aspx', 'UI/File/History.aspx', 'UI/File/Find.aspx',
    'UI/Configure/Main.aspx', 'UI/Configure/Preferences.aspx', 'UI/User/ChangePassword.aspx',
    'UI/Subscription/Manage.aspx', 'UI/Subscription/Create.aspx',
    'UI/Subscription/Update.aspx', 'UI/Subscription/SubscribeFiles.aspx',
    'UI/Subscription/GetLatest.aspx', 'UI/Build/Manage.aspx', 'UI/Build/Get.aspx',
    'UI/Build/Deploy.aspx', 'UI/Build/DeploySetup.aspx', 'UI/Build/ServerDeployProgress.aspx',
    'UI/File/Deploy.aspx', 'UI/File/Add.aspx', 'UI/File/AddRecursive.aspx',
    'UI/File/CheckIn.aspx', 'UI/File/CheckOut.aspx', 'UI/File/UndoCheckOut.aspx',
    'UI/File/Remove.aspx', 'UI/File/CheckInAndDeploy.aspx', 'UI/Folder/AddShared.aspx',
    'UI/Folder/Create.aspx', 'UI/Folder/Rename.aspx', 'UI/Folder/Delete.aspx',
    'UI/Folder/Move.aspx', 'UI/Configure/File/Types.aspx', 'UI/Configure/File/TypesAdd.aspx',
    'UI/Configure/File/TypesUpdate.aspx', 'UI/Subscription/Scheduler/ControlPanel.aspx',
    'UI/Build/Edit.aspx', 'UI/Build/Build.aspx')
  AND (ro.IdRole IN (0, 1, 3, 12)
       OR REPLACE(r.Name, CHAR(92 USING utf8mb4), '/') IN (
         'Default.aspx', 'UI/scMain.aspx', 'UI/scMainFull.aspx', 'UI/ActiveXProblem.aspx',
         'UI/NoProjectFolder.aspx', 'UI/Project/Select.aspx',
         'UI/Project/SetLocalFolder.aspx', 'UI/File/GetLatestVersion.aspx',
         'UI/File/History.aspx', 'UI/File/Find.aspx', 'UI/Configure/Main.aspx',
         'UI/Configure/Preferences.aspx', 'UI/User/ChangePassword.aspx',
         'UI/Subscription/Manage.aspx', 'UI/Subscription/Create.aspx',
         'UI/Subscription/Update.aspx', 'UI/Subscription/SubscribeFiles.aspx',
         'UI/Subscription/GetLatest.aspx')
       OR (ro.IdRole = 6 AND REPLACE(r.Name, CHAR(92 USING utf8mb4), '/') IN (
         'UI/Build/Manage.aspx', 'UI/Build/Get.aspx', 'UI/Build/Deploy.aspx',
         'UI/Build/DeploySetup.aspx', 'UI/Build/ServerDeployProgress.aspx',
         'UI/File/Deploy.aspx')))
GO
-- =====================================================================================
-- PART 005 TaskControl
--
-- Layout:
--   1. Tables
--   2. Functions, views and the trigger (effective project roles, rights, time formats,
--      a default category for every new project)
--   3. Procedures: lookups (projects, categories, types, priorities, statuses, users)
--   4. Procedures: tasks (navigator, create, select, update, project, obsolete)
--   5. Procedures: assignments
--   6. Procedures: attachments
--   7. Procedures: comments, notification preferences, notification log
--   8. Procedures: mail (assignment and comment notifications, queued by sp_ctSendEmail)
--   9. Procedures: time sheets
--  10. Procedures: reports
--  11. Seed data (types, priorities, statuses with the ids of the 003 enums, comment types,
--      a category for every project, the TaskControl rights and their grants)
--
-- Conventions of this part:
--   * Times are whole minutes (EstimationTime, TimeSpent, Spent). Texts made from them:
--     fn_tmFormatTime as Utility.FormatTime (a day is 8 hours: 2 days 00:40) and
--     fn_tmFormatHours (H:MM, the time sheet page splits it on the colon).
--   * Obsolete tasks (tmTask.Obsolete = 1) are kept but left out of the navigator, the
--     time sheet task list and every report; they can still be opened by id.
--   * Effective project roles (vw_tmUserProjectRole) are those of sp_atGetUserProjectRoles:
--     the rows of atUserRole plus role 12 in every project for holders of the global role
--     Administrator (12). Lists filtered by a right use them, so that they agree with
--     UserManagement.HasRight(name, project).
--   * The project lists of the reports arrive as a comma list of ids (3,7,12) and are
--     matched with FIND_IN_SET; no text sent by the code is run as SQL.
-- =====================================================================================

-- -------------------------------------------------------------------------------------
-- 1. Tables
-- -------------------------------------------------------------------------------------

-- Task types. Ids 1-5 as the task type radio buttons of the navigator list them (Issue,
-- New feature, Improvement, Documentation, Testing); 0 stands for all types there.
CREATE TABLE IF NOT EXISTS tmTaskType (
  IdTaskType   INT          NOT NULL PRIMARY KEY,
  Description  VARCHAR(50)  NOT NULL,
  TypeImageUrl VARCHAR(255) NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Task priorities: ids of enum PriorityTask (003), 1 Blocker ... 5 Trivial.
CREATE TABLE IF NOT EXISTS tmTaskPriority (
  IdTaskPriority   INT          NOT NULL PRIMARY KEY,
  Description      VARCHAR(50)  NOT NULL,
  PriorityImageUrl VARCHAR(255) NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Task statuses: ids of enum StatusTask (003), 1 Planning, 2 Starting, 3 In process,
-- 4 Finished, 5 Has errors.
CREATE TABLE IF NOT EXISTS tmTaskStatus (
  IdTaskStatus   INT          NOT NULL PRIMARY KEY,
  Description    VARCHAR(50)  NOT NULL,
  StatusImageUrl VARCHAR(255) NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Task categories of a project (ctProject). No page manages them: every project gets the
-- category General (trigger tr_tmProjectCategory and the seed below).
CREATE TABLE IF NOT EXISTS tmCategory (
  IdCategory  INT AUTO_INCREMENT PRIMARY KEY,
  ProjectId   INT          NOT NULL,
  Description VARCHAR(100) NOT NULL,
  UNIQUE KEY UQ_tmCategory_Project (ProjectId, Description)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Tasks. The project is the category's. EstimationTime in minutes, NULL = no estimate.
-- LastUpdate: creation, every edit and every status change (the Changes report).
-- Obsolete: made obsolete (hidden from the navigator and the reports).
CREATE TABLE IF NOT EXISTS tmTask (
  IdTask         INT AUTO_INCREMENT PRIMARY KEY,
  CategoryId     INT          NOT NULL,
  TaskTypeId     INT          NOT NULL,
  TaskStatusId   INT          NOT NULL,
  TaskPriorityId INT          NOT NULL,
  TaskCode       VARCHAR(50)  NOT NULL DEFAULT '',
  TaskName       VARCHAR(255) NOT NULL,
  Description    LONGTEXT     NULL,
  EstimationTime INT          NULL,
  StartFrom      DATETIME     NULL,
  FinishTo       DATETIME     NULL,
  CreatedBy      INT          NULL,
  CreatedOn      DATETIME     NOT NULL,
  LastUpdate     DATETIME     NOT NULL,
  Obsolete       TINYINT(1)   NOT NULL DEFAULT 0,
  ObsoleteOn     DATETIME     NULL,
  KEY IX_tmTask_CategoryId (CategoryId),
  KEY IX_tmTask_TaskCode (TaskCode),
  KEY IX_tmTask_CreatedBy (CreatedBy),
  KEY IX_tmTask_LastUpdate (LastUpdate),
  KEY IX_tmTask_FinishTo (FinishTo)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Users assigned to a task.
CREATE TABLE IF NOT EXISTS tmTaskAssignment (
  TaskId     INT      NOT NULL,
  UserId     INT      NOT NULL,
  AssignedOn DATETIME NOT NULL,
  PRIMARY KEY (TaskId, UserId),
  KEY IX_tmTaskAssignment_UserId (UserId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Files attached to a task (the page cuts ContentType to 15 characters and FileName to 50).
CREATE TABLE IF NOT EXISTS tmTaskAttachment (
  IdTaskAttachment INT AUTO_INCREMENT PRIMARY KEY,
  TaskId           INT          NOT NULL,
  UserId           INT          NULL,
  FileContent      LONGBLOB     NULL,
  FileLength       INT          NOT NULL DEFAULT 0,
  ContentType      VARCHAR(255) NULL,
  FileName         VARCHAR(255) NULL,
  Description      TEXT         NULL,
  AttachDate       DATETIME     NOT NULL,
  KEY IX_tmTaskAttachment_TaskId (TaskId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Kinds of task comments: USER (written on the Comment page), FILE (written by the
-- SourceControl check-in pages for the task chosen there).
CREATE TABLE IF NOT EXISTS tmCommentType (
  Code        VARCHAR(10) NOT NULL PRIMARY KEY,
  Description VARCHAR(50) NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Task comments.
CREATE TABLE IF NOT EXISTS tmTaskComment (
  IdTaskComment   INT AUTO_INCREMENT PRIMARY KEY,
  TaskId          INT         NOT NULL,
  UserId          INT         NULL,
  Comment         LONGTEXT    NULL,
  CommentTypeCode VARCHAR(10) NOT NULL DEFAULT 'USER',
  CommentDate     DATETIME    NOT NULL,
  KEY IX_tmTaskComment_TaskId (TaskId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Whom a user notifies of his comments, per project. NotifyUserId 0 marks a saved list
-- (possibly empty); a user without any row has none saved and gets the task's assignees.
CREATE TABLE IF NOT EXISTS tmNotificationPreference (
  ProjectId    INT NOT NULL,
  UserId       INT NOT NULL,
  NotifyUserId INT NOT NULL,
  PRIMARY KEY (ProjectId, UserId, NotifyUserId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Log of comment notifications: one row per recipient and attempt.
CREATE TABLE IF NOT EXISTS tmNotifyUsers (
  IdNotifyUser  INT AUTO_INCREMENT PRIMARY KEY,
  TaskCommentId INT        NOT NULL,
  UserId        INT        NOT NULL,
  Succeeded     TINYINT(1) NOT NULL DEFAULT 0,
  NotifyDate    DATETIME   NOT NULL,
  KEY IX_tmNotifyUsers_TaskCommentId (TaskCommentId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- Time sheets: minutes a user spent on a task, dated when entered (ProgressDate), with
-- the task status the user reported in that entry.
CREATE TABLE IF NOT EXISTS tmTaskSheets (
  idTaskSheets INT AUTO_INCREMENT PRIMARY KEY,
  TaskId       INT      NOT NULL,
  UserId       INT      NOT NULL,
  TimeSpent    INT      NOT NULL DEFAULT 0,
  Comment      LONGTEXT NULL,
  TaskStatusId INT      NULL,
  ProgressDate DATETIME NOT NULL,
  KEY IX_tmTaskSheets_TaskId (TaskId, UserId),
  KEY IX_tmTaskSheets_UserId (UserId, ProgressDate),
  KEY IX_tmTaskSheets_ProgressDate (ProgressDate)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO
-- -------------------------------------------------------------------------------------
-- 2. Functions, views and the trigger
-- -------------------------------------------------------------------------------------

-- Effective project roles (UserId, ProjectId, RoleId), as sp_atGetUserProjectRoles gives
-- them to UserManagement: the user's project roles, and role 12 in every project for a
-- holder of the global role Administrator (12).
CREATE OR REPLACE VIEW vw_tmUserProjectRole AS
SELECT ur.UserId, ur.ProjectId, ur.RoleId
FROM atUserRole ur
UNION
SELECT gr.UserId, p.IdProject AS ProjectId, 12 AS RoleId
FROM atUserGlobalRole gr
JOIN ctProject p
WHERE gr.RoleId = 12
GO
-- 1 when one of the user's effective roles in the project grants the right, else 0
-- (UserManagement.HasRight(name, project) on the database side).
CREATE OR REPLACE FUNCTION fn_tmHasRight(
  pUserId    INT,
  pProjectId INT,
  pRightName VARCHAR(200) CHARACTER SET utf8mb4)
RETURNS TINYINT
NOT DETERMINISTIC READS SQL DATA
RETURN EXISTS (SELECT 1
               FROM vw_tmUserProjectRole v
               JOIN atRoleRight rr ON rr.RoleId = v.RoleId
               JOIN atRight r ON r.IdRight = rr.RightId
               WHERE v.UserId = pUserId AND v.ProjectId = pProjectId
                 AND r.Name = TRIM(pRightName))
GO
-- Minutes as Utility.FormatTime writes them: a day is 8 hours; 1000 gives 2 days 00:40,
-- 125 gives 02:05. NULL stays NULL.
CREATE OR REPLACE FUNCTION fn_tmFormatTime(
  pMinutes INT)
RETURNS VARCHAR(50) CHARACTER SET utf8mb4
DETERMINISTIC NO SQL
RETURN CASE WHEN pMinutes IS NULL THEN NULL
            ELSE CONCAT(
              CASE WHEN (pMinutes DIV 60) DIV 8 > 0
                   THEN CONCAT((pMinutes DIV 60) DIV 8,
                               CASE WHEN ((pMinutes DIV 60) DIV 8) MOD 10 = 1
                                    THEN ' day ' ELSE ' days ' END)
                   ELSE '' END,
              LPAD((pMinutes DIV 60) MOD 8, 2, '0'), ':',
              LPAD(pMinutes MOD 60, 2, '0')) END
GO
-- Minutes as hours and minutes H:MM (95 gives 1:35), as the time sheet page reads them.
CREATE OR REPLACE FUNCTION fn_tmFormatHours(
  pMinutes INT)
RETURNS VARCHAR(20) CHARACTER SET utf8mb4
DETERMINISTIC NO SQL
RETURN CASE WHEN pMinutes IS NULL THEN NULL
            ELSE CONCAT(pMinutes DIV 60, ':', LPAD(pMinutes MOD 60, 2, '0')) END
GO
-- The week of the year as T-SQL DATEPART(week) counts it: weeks start on Sunday and
-- week 1 holds the first of January.
CREATE OR REPLACE FUNCTION fn_tmWeek(
  pDate DATETIME)
RETURNS INT
DETERMINISTIC NO SQL
RETURN FLOOR((DAYOFYEAR(pDate) + DAYOFWEEK(MAKEDATE(YEAR(pDate), 1)) - 2) / 7) + 1
GO
-- Minutes spent on a task (all time sheets).
CREATE OR REPLACE FUNCTION fn_tmTaskTimeSpent(
  pTaskId INT)
RETURNS INT
NOT DETERMINISTIC READS SQL DATA
RETURN (SELECT CAST(IFNULL(SUM(ts.TimeSpent), 0) AS INT)
        FROM tmTaskSheets ts
        WHERE ts.TaskId = pTaskId)
GO
-- The user names assigned to a task, comma separated (NULL when nobody).
CREATE OR REPLACE FUNCTION fn_tmTaskAssignees(
  pTaskId INT)
RETURNS VARCHAR(2000) CHARACTER SET utf8mb4
NOT DETERMINISTIC READS SQL DATA
RETURN (SELECT GROUP_CONCAT(u.UserName ORDER BY u.UserName SEPARATOR ', ')
        FROM tmTaskAssignment a
        JOIN ctUser u ON u.IdUser = a.UserId
        WHERE a.TaskId = pTaskId)
GO
-- Every new project gets the task category General (no page manages categories).
CREATE OR REPLACE TRIGGER tr_tmProjectCategory
AFTER INSERT ON ctProject
FOR EACH ROW
INSERT IGNORE INTO tmCategory (ProjectId, Description) VALUES (NEW.IdProject, 'General')
GO
-- -------------------------------------------------------------------------------------
-- 3. Procedures: lookups
--    sp_tmGetUsers (part 002) and sp_tmUsersSelectUponProject (part 004) are defined
--    there: all users; the active users of a project (project role or Administrator).
-- -------------------------------------------------------------------------------------

-- The active projects in which the user holds an effective role; with rightName, only
-- those where one of these roles grants that right. Ordered by name.
CREATE OR REPLACE PROCEDURE sp_tmGetProjectsForUser(
  IN UserId    INT,
  IN rightName VARCHAR(200) CHARACTER SET utf8mb4)
BEGIN
  DECLARE vRight VARCHAR(200) CHARACTER SET utf8mb4 DEFAULT NULLIF(TRIM(rightName), '');
  SELECT p.IdProject, p.Name
  FROM ctProject p
  WHERE p.Active = 1
    AND EXISTS (SELECT 1 FROM vw_tmUserProjectRole v
                WHERE v.UserId = UserId AND v.ProjectId = p.IdProject
                  AND (vRight IS NULL
                       OR EXISTS (SELECT 1 FROM atRoleRight rr
                                  JOIN atRight r ON r.IdRight = rr.RightId
                                  WHERE rr.RoleId = v.RoleId AND r.Name = vRight)))
  ORDER BY p.Name;
END
GO
-- The task categories of one project (navigator filter).
CREATE OR REPLACE PROCEDURE sp_tmGetProjectCategories(
  IN IdProject INT)
BEGIN
  SELECT c.IdCategory, c.Description
  FROM tmCategory c
  WHERE c.ProjectId = IdProject
  ORDER BY c.Description;
END
GO
-- The task categories of one project for the task form (Create), with the project.
-- ProjectCategory is the text Project - Category.
CREATE OR REPLACE PROCEDURE sp_tmProjectCategorySelect(
  IN ProjectId INT)
BEGIN
  SELECT c.IdCategory, c.Description, p.Name AS ProjectName,
         CONCAT(p.Name, ' - ', c.Description) AS ProjectCategory, c.ProjectId
  FROM tmCategory c
  JOIN ctProject p ON p.IdProject = c.ProjectId
  WHERE c.ProjectId = ProjectId
  ORDER BY c.Description;
END
GO
-- The categories a task may be put in (Edit): those of every active project and the
-- task's own, each with its ProjectId (the page checks EditTask on the project of the
-- stored and of the chosen category).
CREATE OR REPLACE PROCEDURE sp_tmTaskCategoriesSelect(
  IN TaskId INT)
BEGIN
  SELECT c.IdCategory, c.Description, p.Name AS ProjectName,
         CONCAT(p.Name, ' - ', c.Description) AS ProjectCategory, c.ProjectId
  FROM tmCategory c
  JOIN ctProject p ON p.IdProject = c.ProjectId
  WHERE p.Active = 1
     OR EXISTS (SELECT 1 FROM tmTask t WHERE t.IdTask = TaskId AND t.CategoryId = c.IdCategory)
  ORDER BY p.Name, c.Description;
END
GO
-- Task types.
CREATE OR REPLACE PROCEDURE sp_tmGetTaskTypes()
BEGIN
  SELECT ty.IdTaskType, ty.Description, ty.TypeImageUrl
  FROM tmTaskType ty
  ORDER BY ty.IdTaskType;
END
GO
-- Task priorities (1 Blocker first).
CREATE OR REPLACE PROCEDURE sp_tmGetTaskPriorities()
BEGIN
  SELECT pr.IdTaskPriority, pr.Description, pr.PriorityImageUrl
  FROM tmTaskPriority pr
  ORDER BY pr.IdTaskPriority;
END
GO
-- Task statuses (1 Planning first).
CREATE OR REPLACE PROCEDURE sp_tmGetTaskStatuses()
BEGIN
  SELECT st.IdTaskStatus, st.Description, st.StatusImageUrl
  FROM tmTaskStatus st
  ORDER BY st.IdTaskStatus;
END
GO
-- The active users of the category's project (declared by Create and Edit, never filled).
CREATE OR REPLACE PROCEDURE sp_tmUsersSelectUponCategory(
  IN CategoryId INT)
BEGIN
  SELECT u.IdUser, u.UserName
  FROM ctUser u
  WHERE u.Active = 1
    AND EXISTS (SELECT 1 FROM vw_tmUserProjectRole v
                JOIN tmCategory c ON c.ProjectId = v.ProjectId
                WHERE c.IdCategory = CategoryId AND v.UserId = u.IdUser)
  ORDER BY u.UserName;
END
GO
-- The user and the active users who share a project with him (effective roles), for the
-- user lists of the reports. Columns UserId, UserName.
CREATE OR REPLACE PROCEDURE sp_tmGetUsersProjectsUser(
  IN UserId INT)
BEGIN
  SELECT u.IdUser AS UserId, u.UserName
  FROM ctUser u
  WHERE u.IdUser = UserId
     OR (u.Active = 1
         AND EXISTS (SELECT 1 FROM vw_tmUserProjectRole m
                     JOIN vw_tmUserProjectRole o ON o.ProjectId = m.ProjectId
                     WHERE m.UserId = UserId AND o.UserId = u.IdUser))
  ORDER BY u.UserName;
END
GO
-- -------------------------------------------------------------------------------------
-- 4. Procedures: tasks
-- -------------------------------------------------------------------------------------

-- sp_tmTaskCheck (task checks that the pages make themselves) is gone; a repair drops it.
DROP PROCEDURE IF EXISTS sp_tmTaskCheck
GO
-- The tasks of the navigator: the tasks of IdProject that are not obsolete, filtered by
-- IdCategory (0 = all), IdTaskType (0 = all), the priority slots IdTaskPriority1-5 and the
-- status slots IdTaskStatus1-5 (each holds its id when ticked, 0 when not; a group with
-- no slot ticked does not filter), TaskDate (changed on or after it; NULL = any time) and
-- IdUser (0 = anyone; otherwise the user's tasks: TaskAssigned = assigned to him,
-- TaskCreated = created by him, either when both, assigned to him when neither).
-- TimeSpent = minutes of all time sheets; PCDescription = category; Description = the
-- task's description. Ordered by priority and code.
CREATE OR REPLACE PROCEDURE sp_tmGetTasks(
  IN IdUser          INT,
  IN IdCategory      INT,
  IN IdProject       INT,
  IN IdTaskType      INT,
  IN IdTaskPriority1 INT,
  IN IdTaskPriority2 INT,
  IN IdTaskPriority3 INT,
  IN IdTaskPriority4 INT,
  IN IdTaskPriority5 INT,
  IN IdTaskStatus1   INT,
  IN IdTaskStatus2   INT,
  IN IdTaskStatus3   INT,
  IN IdTaskStatus4   INT,
  IN IdTaskStatus5   INT,
  IN TaskDate        DATETIME,
  IN TaskAssigned    TINYINT(1),
  IN TaskCreated     TINYINT(1))
BEGIN
  DECLARE vAnyPriority TINYINT DEFAULT 0;
  DECLARE vAnyStatus   TINYINT DEFAULT 0;
  SET IdUser = IFNULL(IdUser, 0);
  SET IdCategory = IFNULL(IdCategory, 0);
  SET IdTaskType = IFNULL(IdTaskType, 0);
  SET TaskAssigned = IFNULL(TaskAssigned, 0);
  SET TaskCreated = IFNULL(TaskCreated, 0);
  SET IdTaskPriority1 = IFNULL(IdTaskPriority1, 0);
  SET IdTaskPriority2 = IFNULL(IdTaskPriority2, 0);
  SET IdTaskPriority3 = IFNULL(IdTaskPriority3, 0);
  SET IdTaskPriority4 = IFNULL(IdTaskPriority4, 0);
  SET IdTaskPriority5 = IFNULL(IdTaskPriority5, 0);
  SET IdTaskStatus1 = IFNULL(IdTaskStatus1, 0);
  SET IdTaskStatus2 = IFNULL(IdTaskStatus2, 0);
  SET IdTaskStatus3 = IFNULL(IdTaskStatus3, 0);
  SET IdTaskStatus4 = IFNULL(IdTaskStatus4, 0);
  SET IdTaskStatus5 = IFNULL(IdTaskStatus5, 0);
  IF IdTaskPriority1 = 0 AND IdTaskPriority2 = 0 AND IdTaskPriority3 = 0
     AND IdTaskPriority4 = 0 AND IdTaskPriority5 = 0 THEN
    SET vAnyPriority = 1;
  END IF;
  IF IdTaskStatus1 = 0 AND IdTaskStatus2 = 0 AND IdTaskStatus3 = 0
     AND IdTaskStatus4 = 0 AND IdTaskStatus5 = 0 THEN
    SET vAnyStatus = 1;
  END IF;
  SELECT t.IdTask, t.TaskTypeId, t.Description, ty.TypeImageUrl,
         t.TaskStatusId, st.StatusImageUrl, t.TaskPriorityId, pr.PriorityImageUrl,
         t.CreatedBy, t.CategoryId, c.Description AS PCDescription,
         t.TaskCode, t.TaskName, t.EstimationTime, t.StartFrom, t.FinishTo,
         fn_tmTaskTimeSpent(t.IdTask) AS TimeSpent,
         ty.Description AS TaskType, st.Description AS TaskStatus,
         pr.Description AS TaskPriority, cu.UserName AS CreatedByName,
         t.CreatedOn, t.LastUpdate, fn_tmTaskAssignees(t.IdTask) AS AssignedTo
  FROM tmTask t
  JOIN tmCategory c ON c.IdCategory = t.CategoryId
  LEFT JOIN tmTaskType ty ON ty.IdTaskType = t.TaskTypeId
  LEFT JOIN tmTaskStatus st ON st.IdTaskStatus = t.TaskStatusId
  LEFT JOIN tmTaskPriority pr ON pr.IdTaskPriority = t.TaskPriorityId
  LEFT JOIN ctUser cu ON cu.IdUser = t.CreatedBy
  WHERE t.Obsolete = 0
    AND c.ProjectId = IdProject
    AND (IdCategory = 0 OR t.CategoryId = IdCategory)
    AND (IdTaskType = 0 OR t.TaskTypeId = IdTaskType)
    AND (vAnyPriority = 1
         OR t.TaskPriorityId IN (IdTaskPriority1, IdTaskPriority2, IdTaskPriority3,
                                 IdTaskPriority4, IdTaskPriority5))
    AND (vAnyStatus = 1
         OR t.TaskStatusId IN (IdTaskStatus1, IdTaskStatus2, IdTaskStatus3,
                               IdTaskStatus4, IdTaskStatus5))
    AND (TaskDate IS NULL OR t.LastUpdate >= TaskDate)
    AND (IdUser = 0
         OR (TaskCreated <> 0 AND t.CreatedBy = IdUser)
         OR ((TaskAssigned <> 0 OR TaskCreated = 0)
             AND EXISTS (SELECT 1 FROM tmTaskAssignment a
                         WHERE a.TaskId = t.IdTask AND a.UserId = IdUser)))
  ORDER BY t.TaskPriorityId, t.TaskCode, t.IdTask;
END
GO
-- The code of the project's latest task that has one (a single value; no row when none).
-- Create proposes the next code from it.
CREATE OR REPLACE PROCEDURE sp_tmTaskCodeSelectLast(
  IN ProjectId INT)
BEGIN
  SELECT t.TaskCode
  FROM tmTask t
  JOIN tmCategory c ON c.IdCategory = t.CategoryId
  WHERE c.ProjectId = ProjectId AND t.TaskCode <> ''
  ORDER BY t.IdTask DESC
  LIMIT 1;
END
GO
-- New task (Create), stamped created and changed now by CreatedBy. EstimationTime in
-- minutes (NULL or 0 = no estimate); StartFrom, FinishTo NULL = not set. RETURN_VALUE =
-- the new IdTask.
CREATE OR REPLACE PROCEDURE sp_tmTaskInsert(
  IN TaskTypeId     INT,
  IN TaskStatusId   INT,
  IN TaskPriorityId INT,
  IN CategoryId     INT,
  IN TaskCode       VARCHAR(50)  CHARACTER SET utf8mb4,
  IN TaskName       VARCHAR(255) CHARACTER SET utf8mb4,
  IN Description    LONGTEXT     CHARACTER SET utf8mb4,
  IN EstimationTime INT,
  IN StartFrom      DATETIME,
  IN FinishTo       DATETIME,
  IN CreatedBy      INT,
  OUT RETURN_VALUE  INT)
BEGIN
  SET TaskCode = TRIM(IFNULL(TaskCode, ''));
  INSERT INTO tmTask (CategoryId, TaskTypeId, TaskStatusId, TaskPriorityId, TaskCode, TaskName,
                      Description, EstimationTime, StartFrom, FinishTo, CreatedBy, CreatedOn,
                      LastUpdate, Obsolete)
  VALUES (CategoryId, TaskTypeId, TaskStatusId, TaskPriorityId, TaskCode, TRIM(TaskName),
          Description, NULLIF(EstimationTime, 0), StartFrom, FinishTo, CreatedBy, NOW(),
          NOW(), 0);
  SET RETURN_VALUE = LAST_INSERT_ID();
END
GO
-- One task (Edit, Attach, Comment, TaskOverview), obsolete or not: the form columns
-- (EstimationTime in minutes or NULL) and what the overview shows.
CREATE OR REPLACE PROCEDURE sp_tmTaskSelect(
  IN IdTask INT)
BEGIN
  SELECT t.TaskCode, t.TaskName, t.CategoryId, t.TaskPriorityId, t.TaskStatusId, t.TaskTypeId,
         t.Description, t.EstimationTime, t.StartFrom, t.FinishTo,
         t.IdTask, c.Description AS Category, c.ProjectId, p.Name AS ProjectName,
         ty.Description AS TaskType, st.Description AS TaskStatus, pr.Description AS TaskPriority,
         ty.TypeImageUrl, st.StatusImageUrl, pr.PriorityImageUrl,
         t.CreatedBy, cu.UserName AS CreatedByName, t.CreatedOn, t.LastUpdate, t.Obsolete,
         fn_tmTaskTimeSpent(t.IdTask) AS TimeSpent,
         fn_tmFormatTime(t.EstimationTime) AS EstimationInHours,
         fn_tmFormatTime(fn_tmTaskTimeSpent(t.IdTask)) AS TimeSpentInHours,
         fn_tmTaskAssignees(t.IdTask) AS AssignedTo
  FROM tmTask t
  LEFT JOIN tmCategory c ON c.IdCategory = t.CategoryId
  LEFT JOIN ctProject p ON p.IdProject = c.ProjectId
  LEFT JOIN tmTaskType ty ON ty.IdTaskType = t.TaskTypeId
  LEFT JOIN tmTaskStatus st ON st.IdTaskStatus = t.TaskStatusId
  LEFT JOIN tmTaskPriority pr ON pr.IdTaskPriority = t.TaskPriorityId
  LEFT JOIN ctUser cu ON cu.IdUser = t.CreatedBy
  WHERE t.IdTask = IdTask;
END
GO
-- Update a task (Edit) and stamp it changed now. EstimationTime 0 or NULL = no estimate;
-- StartFrom, FinishTo NULL (not sent) are stored as NULL.
CREATE OR REPLACE PROCEDURE sp_tmTaskUpdate(
  IN IdTask         INT,
  IN TaskTypeId     INT,
  IN TaskStatusId   INT,
  IN TaskPriorityId INT,
  IN CategoryId     INT,
  IN TaskCode       VARCHAR(50)  CHARACTER SET utf8mb4,
  IN TaskName       VARCHAR(255) CHARACTER SET utf8mb4,
  IN Description    LONGTEXT     CHARACTER SET utf8mb4,
  IN EstimationTime INT,
  IN StartFrom      DATETIME,
  IN FinishTo       DATETIME)
BEGIN
  SET TaskCode = TRIM(IFNULL(TaskCode, ''));
  UPDATE tmTask t
  SET t.TaskTypeId     = TaskTypeId,
      t.TaskStatusId   = TaskStatusId,
      t.TaskPriorityId = TaskPriorityId,
      t.CategoryId     = CategoryId,
      t.TaskCode       = TaskCode,
      t.TaskName       = TRIM(TaskName),
      t.Description    = Description,
      t.EstimationTime = NULLIF(EstimationTime, 0),
      t.StartFrom      = StartFrom,
      t.FinishTo       = FinishTo,
      t.LastUpdate     = NOW()
  WHERE t.IdTask = IdTask;
END
GO
-- The category and project of a task: IdCategory, ProjectId (second column: View reads
-- it by position), Category, ProjectName. No row for an unknown task.
CREATE OR REPLACE PROCEDURE sp_tmTaskProjectSelect(
  IN TaskId INT)
BEGIN
  SELECT t.CategoryId AS IdCategory, c.ProjectId, c.Description AS Category,
         p.Name AS ProjectName
  FROM tmTask t
  JOIN tmCategory c ON c.IdCategory = t.CategoryId
  LEFT JOIN ctProject p ON p.IdProject = c.ProjectId
  WHERE t.IdTask = TaskId;
END
GO
-- Make a task obsolete (the navigator's Delete): it stays in the database, but the
-- navigator, the time sheet task list and the reports leave it out.
CREATE OR REPLACE PROCEDURE sp_tmTaskMakeObsolete(
  IN TaskId INT)
BEGIN
  UPDATE tmTask t
  SET t.Obsolete = 1, t.ObsoleteOn = NOW()
  WHERE t.IdTask = TaskId AND t.Obsolete = 0;
END
GO
-- -------------------------------------------------------------------------------------
-- 5. Procedures: assignments
-- -------------------------------------------------------------------------------------

-- Assign a user to a task (no error when he is assigned already).
CREATE OR REPLACE PROCEDURE sp_tmTaskAssignmentInsert(
  IN TaskId INT,
  IN UserId INT)
BEGIN
  INSERT IGNORE INTO tmTaskAssignment (TaskId, UserId, AssignedOn)
  VALUES (TaskId, UserId, NOW());
END
GO
-- Unassign a user from a task, unless he has time sheets on it.
-- RETURN_VALUE 0 = kept (time sheets exist), 1 = removed (or was not assigned).
CREATE OR REPLACE PROCEDURE sp_tmTaskAssignmentDelete(
  IN TaskId INT,
  IN UserId INT,
  OUT RETURN_VALUE INT)
BEGIN
  IF EXISTS (SELECT 1 FROM tmTaskSheets ts WHERE ts.TaskId = TaskId AND ts.UserId = UserId) THEN
    SET RETURN_VALUE = 0;
  ELSE
    DELETE FROM tmTaskAssignment
    WHERE tmTaskAssignment.TaskId = TaskId AND tmTaskAssignment.UserId = UserId;
    SET RETURN_VALUE = 1;
  END IF;
END
GO
-- The candidate assignees of a task: the active users of its project (effective roles)
-- and whoever is assigned already; Selected = assigned. Ordered by user name.
CREATE OR REPLACE PROCEDURE sp_tmTaskAssignmentsGetSelected(
  IN TaskId INT)
BEGIN
  SELECT u.IdUser, u.UserName AS Username,
         EXISTS (SELECT 1 FROM tmTaskAssignment a
                 WHERE a.TaskId = TaskId AND a.UserId = u.IdUser) AS Selected
  FROM ctUser u
  WHERE EXISTS (SELECT 1 FROM tmTaskAssignment a
                WHERE a.TaskId = TaskId AND a.UserId = u.IdUser)
     OR (u.Active = 1
         AND EXISTS (SELECT 1 FROM tmTask t
                     JOIN tmCategory c ON c.IdCategory = t.CategoryId
                     JOIN vw_tmUserProjectRole v ON v.ProjectId = c.ProjectId
                     WHERE t.IdTask = TaskId AND v.UserId = u.IdUser))
  ORDER BY u.UserName;
END
GO
-- The users assigned to a task (AssignmentOverview).
CREATE OR REPLACE PROCEDURE sp_tmTaskAssignmentSelect(
  IN IdTask INT)
BEGIN
  SELECT u.IdUser AS UserId, u.UserName, u.FirstName, u.LastName, u.Email, a.AssignedOn
  FROM tmTaskAssignment a
  JOIN ctUser u ON u.IdUser = a.UserId
  WHERE a.TaskId = IdTask
  ORDER BY u.UserName;
END
GO
-- The tasks a user may log time on (TimeSheet): assigned to him, not obsolete, not
-- finished; TaskStatusId pre-selects the status on the page.
CREATE OR REPLACE PROCEDURE sp_tmTaskAssignmentSelectByUser(
  IN UserId INT)
BEGIN
  SELECT t.IdTask AS TaskId, t.TaskName, t.TaskStatusId, t.TaskCode, p.Name AS ProjectName
  FROM tmTaskAssignment a
  JOIN tmTask t ON t.IdTask = a.TaskId
  JOIN tmCategory c ON c.IdCategory = t.CategoryId
  LEFT JOIN ctProject p ON p.IdProject = c.ProjectId
  WHERE a.UserId = UserId AND t.Obsolete = 0 AND t.TaskStatusId <> 4
  ORDER BY p.Name, t.TaskName, t.IdTask;
END
GO
-- The user's open tasks in a project (SourceControl File/TaskChooser): TaskName, IdTask.
-- Replaces the placeholder of part 004 (same name and parameters).
CREATE OR REPLACE PROCEDURE sp_scGetUserActiveTasks(
  IN UserId    INT,
  IN ProjectId INT)
BEGIN
  SELECT CASE WHEN t.TaskCode = '' THEN t.TaskName
              ELSE CONCAT(t.TaskCode, ' ', t.TaskName) END AS TaskName,
         t.IdTask
  FROM tmTaskAssignment a
  JOIN tmTask t ON t.IdTask = a.TaskId
  JOIN tmCategory c ON c.IdCategory = t.CategoryId
  WHERE a.UserId = UserId AND c.ProjectId = ProjectId
    AND t.Obsolete = 0 AND t.TaskStatusId <> 4
  ORDER BY t.TaskCode, t.TaskName, t.IdTask;
END
GO
-- -------------------------------------------------------------------------------------
-- 6. Procedures: attachments
-- -------------------------------------------------------------------------------------

-- Attach a file to a task, dated now.
CREATE OR REPLACE PROCEDURE sp_tmTaskAttachmentInsert(
  IN UserId      INT,
  IN TaskId      INT,
  IN FileContent LONGBLOB,
  IN FileLength  INT,
  IN ContentType VARCHAR(255) CHARACTER SET utf8mb4,
  IN FileName    VARCHAR(255) CHARACTER SET utf8mb4,
  IN Description TEXT         CHARACTER SET utf8mb4)
BEGIN
  INSERT INTO tmTaskAttachment (TaskId, UserId, FileContent, FileLength, ContentType, FileName,
                                Description, AttachDate)
  VALUES (TaskId, UserId, FileContent, IFNULL(FileLength, OCTET_LENGTH(FileContent)),
          ContentType, FileName, Description, NOW());
END
GO
-- The attachments of a task without their content, oldest first.
CREATE OR REPLACE PROCEDURE sp_tmTaskAttachmentSelect(
  IN TaskId INT)
BEGIN
  SELECT ta.TaskId, ta.Description, ta.FileName, ta.FileLength, ta.ContentType, ta.AttachDate,
         u.UserName, t.TaskCode, t.TaskName, ta.IdTaskAttachment
  FROM tmTaskAttachment ta
  JOIN tmTask t ON t.IdTask = ta.TaskId
  LEFT JOIN ctUser u ON u.IdUser = ta.UserId
  WHERE ta.TaskId = TaskId
  ORDER BY ta.AttachDate, ta.IdTaskAttachment;
END
GO
-- The content of one attachment (a single value; no row when unknown).
CREATE OR REPLACE PROCEDURE sp_tmTaskAttachmentSelectSingle(
  IN TaskAttachmentId INT)
BEGIN
  SELECT ta.FileContent
  FROM tmTaskAttachment ta
  WHERE ta.IdTaskAttachment = TaskAttachmentId;
END
GO
-- Delete an attachment.
CREATE OR REPLACE PROCEDURE sp_tmTaskAttachmentDelete(
  IN TaskAttachmentId INT)
BEGIN
  DELETE FROM tmTaskAttachment
  WHERE tmTaskAttachment.IdTaskAttachment = TaskAttachmentId;
END
GO
-- -------------------------------------------------------------------------------------
-- 7. Procedures: comments, notification preferences, notification log
-- -------------------------------------------------------------------------------------

-- The comments of a task, oldest first. CommentType: the kind (User comment, File
-- check-in).
CREATE OR REPLACE PROCEDURE sp_tmTaskCommentSelect(
  IN TaskId INT)
BEGIN
  SELECT tc.TaskId, tc.Comment, tc.CommentDate, u.UserName, t.TaskCode, t.TaskName,
         tc.IdTaskComment, tc.CommentTypeCode, ct.Description AS CommentType
  FROM tmTaskComment tc
  JOIN tmTask t ON t.IdTask = tc.TaskId
  LEFT JOIN ctUser u ON u.IdUser = tc.UserId
  LEFT JOIN tmCommentType ct ON ct.Code = tc.CommentTypeCode
  WHERE tc.TaskId = TaskId
  ORDER BY tc.CommentDate, tc.IdTaskComment;
END
GO
-- New comment on a task, dated now. CommentTypeCode: USER when not sent (the Comment
-- page), FILE from the SourceControl check-in pages. RETURN_VALUE = the new IdTaskComment.
CREATE OR REPLACE PROCEDURE sp_tmTaskCommentInsert(
  IN TaskId          INT,
  IN UserId          INT,
  IN Comment         LONGTEXT    CHARACTER SET utf8mb4,
  IN CommentTypeCode VARCHAR(10) CHARACTER SET utf8mb4,
  OUT RETURN_VALUE   INT)
BEGIN
  SET CommentTypeCode = UPPER(IFNULL(NULLIF(TRIM(CommentTypeCode), ''), 'USER'));
  INSERT IGNORE INTO tmCommentType (Code, Description) VALUES (CommentTypeCode, CommentTypeCode);
  INSERT INTO tmTaskComment (TaskId, UserId, Comment, CommentTypeCode, CommentDate)
  VALUES (TaskId, UserId, Comment, CommentTypeCode, NOW());
  SET RETURN_VALUE = LAST_INSERT_ID();
END
GO
-- Delete a comment.
CREATE OR REPLACE PROCEDURE sp_tmTaskCommentDelete(
  IN IdTaskComment INT)
BEGIN
  DELETE FROM tmTaskComment
  WHERE tmTaskComment.IdTaskComment = IdTaskComment;
END
GO
-- The users to notify of a comment on a task: the active users of the task's project
-- (effective roles), with Selected from the list UserId saved for that project, or, when
-- he has saved none, Selected for the task's assignees other than himself.
CREATE OR REPLACE PROCEDURE sp_tmNotificationPreferencesSelect(
  IN TaskId INT,
  IN UserId INT)
BEGIN
  DECLARE vProject INT DEFAULT NULL;
  DECLARE vSaved   TINYINT DEFAULT 0;
  SET vProject = (SELECT c.ProjectId FROM tmTask t
                  JOIN tmCategory c ON c.IdCategory = t.CategoryId
                  WHERE t.IdTask = TaskId);
  SET vSaved = EXISTS (SELECT 1 FROM tmNotificationPreference np
                       WHERE np.ProjectId = vProject AND np.UserId = UserId);
  SELECT u.IdUser, u.UserName AS Username,
         CASE WHEN vSaved = 1
              THEN EXISTS (SELECT 1 FROM tmNotificationPreference np
                           WHERE np.ProjectId = vProject AND np.UserId = UserId
                             AND np.NotifyUserId = u.IdUser)
              ELSE u.IdUser <> IFNULL(UserId, 0)
                   AND EXISTS (SELECT 1 FROM tmTaskAssignment a
                               WHERE a.TaskId = TaskId AND a.UserId = u.IdUser) END AS Selected
  FROM ctUser u
  WHERE u.Active = 1
    AND EXISTS (SELECT 1 FROM vw_tmUserProjectRole v
                WHERE v.ProjectId = vProject AND v.UserId = u.IdUser)
  ORDER BY u.UserName;
END
GO
-- Clear the list of users that UserId notifies in the project; it counts as saved (and
-- empty) until sp_tmNotificationPreferencesInsert adds users to it.
CREATE OR REPLACE PROCEDURE sp_tmNotificationPreferencesDelete(
  IN ProjectId INT,
  IN UserId    INT)
BEGIN
  DELETE FROM tmNotificationPreference
  WHERE tmNotificationPreference.ProjectId = ProjectId
    AND tmNotificationPreference.UserId = UserId;
  INSERT IGNORE INTO tmNotificationPreference (ProjectId, UserId, NotifyUserId)
  VALUES (ProjectId, UserId, 0);
END
GO
-- Add a user to the list that UserId notifies in the project.
CREATE OR REPLACE PROCEDURE sp_tmNotificationPreferencesInsert(
  IN ProjectId    INT,
  IN UserId       INT,
  IN NotifyUserId INT)
BEGIN
  INSERT IGNORE INTO tmNotificationPreference (ProjectId, UserId, NotifyUserId)
  VALUES (ProjectId, UserId, 0), (ProjectId, UserId, NotifyUserId);
END
GO
-- Log one comment notification with its outcome.
CREATE OR REPLACE PROCEDURE sp_tmNotifyUsersInsert(
  IN TaskCommentId INT,
  IN UserId        INT,
  IN Succeeded     TINYINT(1))
BEGIN
  INSERT INTO tmNotifyUsers (TaskCommentId, UserId, Succeeded, NotifyDate)
  VALUES (TaskCommentId, UserId, IFNULL(Succeeded, 0), NOW());
END
GO
-- -------------------------------------------------------------------------------------
-- 8. Procedures: mail. Both queue their mail through sp_ctSendEmail with the sender
--    settings of their ctAppProperty group (Assignment, Comment): Email_From,
--    Email_UserName, Email_UserPassword. The link to the task uses Server
--    Application_Alias (http:// is put in front when it has no scheme).
-- -------------------------------------------------------------------------------------

-- The task lines of a notification mail: code and name, project, category, type, status,
-- priority, dates, estimate, the assignees and the link to the task's page. CR LF lines.
CREATE OR REPLACE FUNCTION fn_tmTaskMailText(
  pTaskId INT)
RETURNS TEXT CHARACTER SET utf8mb4
NOT DETERMINISTIC READS SQL DATA
BEGIN
  DECLARE vNl   VARCHAR(2) CHARACTER SET utf8mb4 DEFAULT CONCAT(CHAR(13 USING utf8mb4), CHAR(10 USING utf8mb4));
  DECLARE vHost VARCHAR(1000) CHARACTER SET utf8mb4 DEFAULT TRIM(IFNULL(fn_scGetAppProperty('Server', 'Application_Alias'), ''));
  DECLARE vText TEXT CHARACTER SET utf8mb4 DEFAULT NULL;
  SET vText = (SELECT CONCAT(
                 'Task: ', CASE WHEN t.TaskCode = '' THEN '' ELSE CONCAT(t.TaskCode, ' ') END, t.TaskName, vNl,
                 'Project: ', IFNULL(p.Name, ''), vNl,
                 'Category: ', IFNULL(c.Description, ''), vNl,
                 'Type: ', IFNULL(ty.Description, ''), vNl,
                 'Status: ', IFNULL(st.Description, ''), vNl,
                 'Priority: ', IFNULL(pr.Description, ''), vNl,
                 'Start: ', IFNULL(DATE_FORMAT(t.StartFrom, '%Y-%m-%d'), '-'), vNl,
                 'Finish: ', IFNULL(DATE_FORMAT(t.FinishTo, '%Y-%m-%d'), '-'), vNl,
                 'Estimation: ', IFNULL(fn_tmFormatTime(t.EstimationTime), '-'), vNl,
                 'Assigned to: ', IFNULL(fn_tmTaskAssignees(t.IdTask), '-'), vNl)
               FROM tmTask t
               LEFT JOIN tmCategory c ON c.IdCategory = t.CategoryId
               LEFT JOIN ctProject p ON p.IdProject = c.ProjectId
               LEFT JOIN tmTaskType ty ON ty.IdTaskType = t.TaskTypeId
               LEFT JOIN tmTaskStatus st ON st.IdTaskStatus = t.TaskStatusId
               LEFT JOIN tmTaskPriority pr ON pr.IdTaskPriority = t.TaskPriorityId
               WHERE t.IdTask = pTaskId);
  IF vHost <> '' THEN
    IF LOCATE('://', vHost) = 0 THEN
      SET vHost = CONCAT('http://', vHost);
    END IF;
    SET vText = CONCAT(IFNULL(vText, ''), vNl, 'View the task: ', TRIM(TRAILING '/' FROM vHost),
                       '/TaskControl/Tasks/View.aspx', CHAR(63 USING utf8mb4), 'TaskId=', pTaskId, vNl);
  END IF;
  RETURN vText;
END
GO
-- Tell a user that his assignment to a task changed: assigned (he is assigned now) or
-- removed (he is not). A user without an e-mail address, or an unknown task, is skipped
-- without an error (the caller runs on a thread of its own and does not catch).
CREATE OR REPLACE PROCEDURE sp_tmSendAssignmentNotifyEmail(
  IN UserId INT,
  IN TaskId INT)
BEGIN
  DECLARE vNl       VARCHAR(2) CHARACTER SET utf8mb4 DEFAULT CONCAT(CHAR(13 USING utf8mb4), CHAR(10 USING utf8mb4));
  DECLARE vEmail    VARCHAR(255) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vHello    VARCHAR(255) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vTask     VARCHAR(400) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vAssigned TINYINT DEFAULT 0;
  SET vEmail = (SELECT TRIM(IFNULL(u.Email, '')) FROM ctUser u WHERE u.IdUser = UserId);
  SET vHello = (SELECT TRIM(CONCAT(IFNULL(u.FirstName, ''), ' ', IFNULL(u.LastName, '')))
                FROM ctUser u WHERE u.IdUser = UserId);
  SET vTask = (SELECT CASE WHEN t.TaskCode = '' THEN t.TaskName
                           ELSE CONCAT(t.TaskCode, ' ', t.TaskName) END
               FROM tmTask t WHERE t.IdTask = TaskId);
  IF IFNULL(vEmail, '') <> '' AND vTask IS NOT NULL THEN
    SET vAssigned = EXISTS (SELECT 1 FROM tmTaskAssignment a
                            WHERE a.TaskId = TaskId AND a.UserId = UserId);
    CALL sp_ctSendEmail(
      fn_scGetAppProperty('Assignment', 'Email_From'),
      vEmail,
      CONCAT('Task ', vTask, CASE WHEN vAssigned = 1 THEN ': you are assigned'
                                  ELSE ': your assignment was removed' END),
      CONCAT('Hello ', IF(vHello = '', 'user', vHello), ',', vNl, vNl,
             CASE WHEN vAssigned = 1 THEN 'You have been assigned to this task:'
                  ELSE 'You are no longer assigned to this task:' END, vNl, vNl,
             IFNULL(fn_tmTaskMailText(TaskId), '')),
      fn_scGetAppProperty('Assignment', 'Email_UserName'),
      fn_scGetAppProperty('Assignment', 'Email_UserPassword'),
      NULL);
  END IF;
END
GO
-- Tell a user about a comment on a task. Fails with an error when the user has no e-mail
-- address: the caller logs that as not succeeded.
CREATE OR REPLACE PROCEDURE sp_tmSendCommentNotifyEmail(
  IN UserId        INT,
  IN TaskCommentId INT)
BEGIN
  DECLARE vNl      VARCHAR(2) CHARACTER SET utf8mb4 DEFAULT CONCAT(CHAR(13 USING utf8mb4), CHAR(10 USING utf8mb4));
  DECLARE vEmail   VARCHAR(255) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vHello   VARCHAR(255) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vTaskId  INT DEFAULT NULL;
  DECLARE vTask    VARCHAR(400) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vAuthor  VARCHAR(100) CHARACTER SET utf8mb4 DEFAULT NULL;
  DECLARE vDate    DATETIME DEFAULT NULL;
  DECLARE vComment LONGTEXT CHARACTER SET utf8mb4 DEFAULT NULL;
  SET vEmail = (SELECT TRIM(IFNULL(u.Email, '')) FROM ctUser u WHERE u.IdUser = UserId);
  SET vHello = (SELECT TRIM(CONCAT(IFNULL(u.FirstName, ''), ' ', IFNULL(u.LastName, '')))
                FROM ctUser u WHERE u.IdUser = UserId);
  IF IFNULL(vEmail, '') = '' THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'The user has no e-mail address.';
  END IF;
  SET vTaskId = (SELECT tc.TaskId FROM tmTaskComment tc
                 JOIN tmTask t ON t.IdTask = tc.TaskId
                 WHERE tc.IdTaskComment = TaskCommentId);
  SELECT IFNULL(au.UserName, ''), tc.CommentDate, tc.Comment,
         CASE WHEN t.TaskCode = '' THEN t.TaskName ELSE CONCAT(t.TaskCode, ' ', t.TaskName) END
  INTO vAuthor, vDate, vComment, vTask
  FROM tmTaskComment tc
  JOIN tmTask t ON t.IdTask = tc.TaskId
  LEFT JOIN ctUser au ON au.IdUser = tc.UserId
  WHERE tc.IdTaskComment = TaskCommentId;
  CALL sp_ctSendEmail(
    fn_scGetAppProperty('Comment', 'Email_From'),
    vEmail,
    CONCAT('Task ', vTask, ': new comment by ', vAuthor),
    CONCAT('Hello ', IF(vHello = '', 'user', vHello), ',', vNl, vNl,
           vAuthor, ' commented on ', DATE_FORMAT(vDate, '%Y-%m-%d %H:%i'), ':', vNl, vNl,
           IFNULL(vComment, ''), vNl, vNl,
           IFNULL(fn_tmTaskMailText(vTaskId), '')),
    fn_scGetAppProperty('Comment', 'Email_UserName'),
    fn_scGetAppProperty('Comment', 'Email_UserPassword'),
    NULL);
END
GO
-- -------------------------------------------------------------------------------------
-- 9. Procedures: time sheets
-- -------------------------------------------------------------------------------------

-- (Internal) Set the status of a task from a time sheet entry; a real change stamps the
-- task changed now. Unknown statuses are ignored.
CREATE OR REPLACE PROCEDURE sp_tmTaskSetStatus(
  IN pTaskId       INT,
  IN pTaskStatusId INT)
BEGIN
  UPDATE tmTask t
  SET t.TaskStatusId = pTaskStatusId, t.LastUpdate = NOW()
  WHERE t.IdTask = pTaskId AND t.TaskStatusId <> pTaskStatusId
    AND EXISTS (SELECT 1 FROM tmTaskStatus st WHERE st.IdTaskStatus = pTaskStatusId);
END
GO
-- The user's time sheet entries between DateFrom and DateTo (both included; NULL = open),
-- oldest first: TimeSpent as H:MM text, Spent in minutes, Description = the status
-- reported with the entry.
CREATE OR REPLACE PROCEDURE sp_tmTaskSheetsSelectByUser(
  IN UserId   INT,
  IN DateFrom DATETIME,
  IN DateTo   DATETIME)
BEGIN
  SELECT ts.idTaskSheets, t.TaskName, fn_tmFormatHours(ts.TimeSpent) AS TimeSpent, ts.Comment,
         ts.ProgressDate, st.Description, ts.TaskId, t.TaskCode, ts.TaskStatusId,
         ts.TimeSpent AS Spent
  FROM tmTaskSheets ts
  JOIN tmTask t ON t.IdTask = ts.TaskId
  LEFT JOIN tmTaskStatus st ON st.IdTaskStatus = ts.TaskStatusId
  WHERE ts.UserId = UserId
    AND (DateFrom IS NULL OR ts.ProgressDate >= DateFrom)
    AND (DateTo IS NULL OR ts.ProgressDate <= DateTo)
  ORDER BY ts.ProgressDate, ts.idTaskSheets;
END
GO
-- The time sheet entries of a task (TimesheetOverview), oldest first, of every user (UserId
-- 0 or NULL) or of UserId only: user, TimeSpent and Spent in minutes, comment, date and
-- the status reported.
CREATE OR REPLACE PROCEDURE sp_tmTaskSheetsSelectByTask(
  IN TaskId INT,
  IN UserId INT)
BEGIN
  SELECT ts.idTaskSheets, ts.TaskId, ts.UserId, u.UserName,
         ts.TimeSpent, ts.TimeSpent AS Spent,
         fn_tmFormatTime(ts.TimeSpent) AS SpentInHours,
         ts.Comment, ts.ProgressDate, st.Description
  FROM tmTaskSheets ts
  LEFT JOIN ctUser u ON u.IdUser = ts.UserId
  LEFT JOIN tmTaskStatus st ON st.IdTaskStatus = ts.TaskStatusId
  WHERE ts.TaskId = TaskId AND (IFNULL(UserId, 0) = 0 OR ts.UserId = UserId)
  ORDER BY ts.ProgressDate, ts.idTaskSheets;
END
GO
-- New time sheet entry of the user, dated now, and the task's status set to TaskStatusId.
-- Refused with an error for an unknown or obsolete task.
CREATE OR REPLACE PROCEDURE sp_tmTaskSheetsInsert(
  IN UserId       INT,
  IN TaskId       INT,
  IN TimeSpent    INT,
  IN Comment      LONGTEXT CHARACTER SET utf8mb4,
  IN TaskStatusId INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM tmTask t WHERE t.IdTask = TaskId AND t.Obsolete = 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Select the task.';
  END IF;
  CALL sp_tmTaskSetStatus(TaskId, TaskStatusId);
  INSERT INTO tmTaskSheets (TaskId, UserId, TimeSpent, Comment, TaskStatusId, ProgressDate)
  VALUES (TaskId, UserId, TimeSpent, Comment,
          (SELECT st.IdTaskStatus FROM tmTaskStatus st WHERE st.IdTaskStatus = TaskStatusId),
          NOW());
END
GO
-- One time sheet entry for editing: TimeSpent in minutes; TaskStatusId = the task's
-- status now.
CREATE OR REPLACE PROCEDURE sp_tmTaskSheetsSelectById(
  IN idTaskSheets INT)
BEGIN
  SELECT ts.idTaskSheets, ts.TaskId, t.TaskName, ts.TimeSpent, ts.Comment, t.TaskStatusId,
         ts.UserId, ts.ProgressDate
  FROM tmTaskSheets ts
  JOIN tmTask t ON t.IdTask = ts.TaskId
  WHERE ts.idTaskSheets = idTaskSheets;
END
GO
-- Update one of the user's time sheet entries (time, comment, task) and set the task's
-- status. The date stays.
CREATE OR REPLACE PROCEDURE sp_tmTaskSheetsUpdate(
  IN idTaskSheets INT,
  IN UserId       INT,
  IN TaskId       INT,
  IN TimeSpent    INT,
  IN Comment      LONGTEXT CHARACTER SET utf8mb4,
  IN TaskStatusId INT)
BEGIN
  SET TaskId = IFNULL((SELECT t.IdTask FROM tmTask t WHERE t.IdTask = TaskId),
                      (SELECT ts.TaskId FROM tmTaskSheets ts WHERE ts.idTaskSheets = idTaskSheets));
  CALL sp_tmTaskSetStatus(TaskId, TaskStatusId);
  UPDATE tmTaskSheets ts
  SET ts.TaskId       = TaskId,
      ts.TimeSpent    = TimeSpent,
      ts.Comment      = Comment,
      ts.TaskStatusId = IFNULL((SELECT st.IdTaskStatus FROM tmTaskStatus st
                                WHERE st.IdTaskStatus = TaskStatusId), ts.TaskStatusId)
  WHERE ts.idTaskSheets = idTaskSheets;
END
GO
-- Delete a time sheet entry.
CREATE OR REPLACE PROCEDURE sp_tmTaskSheetsDelete(
  IN IdTaskSheets INT)
BEGIN
  DELETE FROM tmTaskSheets
  WHERE tmTaskSheets.idTaskSheets = IdTaskSheets;
END
GO
-- -------------------------------------------------------------------------------------
-- 10. Procedures: reports
--    The five procedures of ReportTasks (BehindSchedule, BehindEstimation, Changes,
--    CodeChanges, TimeSheets) fill one grid and return the same columns, in this order:
--      IdTask, TaskCode, TaskName, Project, Category, TaskType, TaskStatusId, TaskStatus,
--      TaskPriorityId, TaskPriority, TypeImageUrl, StatusImageUrl, PriorityImageUrl,
--      StartFrom, FinishTo, EstimationTime, TimeSpent (minutes, the task's total),
--      EstimationInHours, TimeSpentInHours (Utility.FormatTime text), Difference (TimeSpent
--      minus EstimationTime, NULL without an estimate), LastUpdate,
--      UserName (who: the assignees, the time sheet's user, the committer),
--      ReportDate (the date that puts the row in the report: finish date, last change,
--      time sheet date, check-in date), Spent (minutes of the row: the time sheet's, else
--      the task's total), SpentInHours, Details (the row's text: days late, overrun,
--      created or changed, time sheet comment, file path with version and comment).
--    Their ProjectList is a comma list of project ids.
-- -------------------------------------------------------------------------------------

-- Tasks with the names of their project, category, type, status and priority and the
-- minutes spent on them (the task columns of the reports).
CREATE OR REPLACE VIEW vw_tmTask AS
SELECT t.IdTask, t.TaskCode, t.TaskName, p.Name AS Project, c.ProjectId, t.CategoryId,
       c.Description AS Category, t.TaskTypeId, ty.Description AS TaskType,
       t.TaskStatusId, st.Description AS TaskStatus,
       t.TaskPriorityId, pr.Description AS TaskPriority,
       ty.TypeImageUrl, st.StatusImageUrl, pr.PriorityImageUrl,
       t.StartFrom, t.FinishTo, t.EstimationTime,
       (SELECT CAST(IFNULL(SUM(ts.TimeSpent), 0) AS INT) FROM tmTaskSheets ts
        WHERE ts.TaskId = t.IdTask) AS TimeSpent,
       t.CreatedBy, t.CreatedOn, t.LastUpdate, t.Obsolete
FROM tmTask t
JOIN tmCategory c ON c.IdCategory = t.CategoryId
JOIN ctProject p ON p.IdProject = c.ProjectId
LEFT JOIN tmTaskType ty ON ty.IdTaskType = t.TaskTypeId
LEFT JOIN tmTaskStatus st ON st.IdTaskStatus = t.TaskStatusId
LEFT JOIN tmTaskPriority pr ON pr.IdTaskPriority = t.TaskPriorityId
GO
-- Behind schedule: tasks of the projects that are not obsolete, not finished (status 4)
-- and whose finish date lies between FinishFrom and FinishTo and is past. The page sends
-- FinishFrom 1800-01-01 for everything overdue up to FinishTo. Latest first overdue first.
CREATE OR REPLACE PROCEDURE sp_tmReportBehindSchedule(
  IN ProjectList VARCHAR(4000) CHARACTER SET utf8mb4,
  IN FinishFrom  DATETIME,
  IN FinishTo    DATETIME)
BEGIN
  SELECT v.IdTask, v.TaskCode, v.TaskName, v.Project, v.Category, v.TaskType,
         v.TaskStatusId, v.TaskStatus, v.TaskPriorityId, v.TaskPriority,
         v.TypeImageUrl, v.StatusImageUrl, v.PriorityImageUrl,
         v.StartFrom, v.FinishTo, v.EstimationTime, v.TimeSpent,
         fn_tmFormatTime(v.EstimationTime) AS EstimationInHours,
         fn_tmFormatTime(v.TimeSpent) AS TimeSpentInHours,
         CAST(v.TimeSpent - v.EstimationTime AS INT) AS Difference, v.LastUpdate,
         fn_tmTaskAssignees(v.IdTask) AS UserName,
         v.FinishTo AS ReportDate,
         v.TimeSpent AS Spent, fn_tmFormatTime(v.TimeSpent) AS SpentInHours,
         CAST(CONCAT(DATEDIFF(NOW(), v.FinishTo), ' day(s) late') AS CHAR(2000)) AS Details
  FROM vw_tmTask v
  WHERE v.Obsolete = 0
    AND FIND_IN_SET(v.ProjectId, REPLACE(IFNULL(ProjectList, ''), ' ', '')) > 0
    AND v.TaskStatusId <> 4
    AND v.FinishTo IS NOT NULL
    AND v.FinishTo < NOW()
    AND (FinishFrom IS NULL OR v.FinishTo >= FinishFrom)
    AND (FinishTo IS NULL OR v.FinishTo <= FinishTo)
  ORDER BY v.FinishTo, v.TaskPriorityId, v.TaskCode;
END
GO
-- Behind estimation (underestimated): tasks of the projects that are not obsolete, have an
-- estimate and more minutes spent than estimated, and whose finish date lies between
-- FinishFrom and FinishTo or is not set. Largest overrun first.
CREATE OR REPLACE PROCEDURE sp_tmReportBehindEstimation(
  IN ProjectList VARCHAR(4000) CHARACTER SET utf8mb4,
  IN FinishFrom  DATETIME,
  IN FinishTo    DATETIME)
BEGIN
  SELECT v.IdTask, v.TaskCode, v.TaskName, v.Project, v.Category, v.TaskType,
         v.TaskStatusId, v.TaskStatus, v.TaskPriorityId, v.TaskPriority,
         v.TypeImageUrl, v.StatusImageUrl, v.PriorityImageUrl,
         v.StartFrom, v.FinishTo, v.EstimationTime, v.TimeSpent,
         fn_tmFormatTime(v.EstimationTime) AS EstimationInHours,
         fn_tmFormatTime(v.TimeSpent) AS TimeSpentInHours,
         CAST(v.TimeSpent - v.EstimationTime AS INT) AS Difference, v.LastUpdate,
         fn_tmTaskAssignees(v.IdTask) AS UserName,
         v.FinishTo AS ReportDate,
         v.TimeSpent AS Spent, fn_tmFormatTime(v.TimeSpent) AS SpentInHours,
         CAST(CONCAT('Over the estimate by ', fn_tmFormatTime(v.TimeSpent - v.EstimationTime))
              AS CHAR(2000)) AS Details
  FROM vw_tmTask v
  WHERE v.Obsolete = 0
    AND FIND_IN_SET(v.ProjectId, REPLACE(IFNULL(ProjectList, ''), ' ', '')) > 0
    AND v.EstimationTime > 0
    AND v.TimeSpent > v.EstimationTime
    AND (v.FinishTo IS NULL
         OR ((FinishFrom IS NULL OR v.FinishTo >= FinishFrom)
             AND (FinishTo IS NULL OR v.FinishTo <= FinishTo)))
  ORDER BY v.TimeSpent - v.EstimationTime DESC, v.TaskCode;
END
GO
-- Changed tasks: tasks of the projects that are not obsolete and were created or changed
-- (edited, status set) between LastUpdateFrom and LastUpdateTo, by their last change,
-- latest first.
CREATE OR REPLACE PROCEDURE sp_tmReportChanges(
  IN ProjectList    VARCHAR(4000) CHARACTER SET utf8mb4,
  IN LastUpdateFrom DATETIME,
  IN LastUpdateTo   DATETIME)
BEGIN
  SELECT v.IdTask, v.TaskCode, v.TaskName, v.Project, v.Category, v.TaskType,
         v.TaskStatusId, v.TaskStatus, v.TaskPriorityId, v.TaskPriority,
         v.TypeImageUrl, v.StatusImageUrl, v.PriorityImageUrl,
         v.StartFrom, v.FinishTo, v.EstimationTime, v.TimeSpent,
         fn_tmFormatTime(v.EstimationTime) AS EstimationInHours,
         fn_tmFormatTime(v.TimeSpent) AS TimeSpentInHours,
         CAST(v.TimeSpent - v.EstimationTime AS INT) AS Difference, v.LastUpdate,
         fn_tmTaskAssignees(v.IdTask) AS UserName,
         v.LastUpdate AS ReportDate,
         v.TimeSpent AS Spent, fn_tmFormatTime(v.TimeSpent) AS SpentInHours,
         CAST(CASE WHEN v.LastUpdate = v.CreatedOn THEN 'Created' ELSE 'Changed' END
              AS CHAR(2000)) AS Details
  FROM vw_tmTask v
  WHERE v.Obsolete = 0
    AND FIND_IN_SET(v.ProjectId, REPLACE(IFNULL(ProjectList, ''), ' ', '')) > 0
    AND (LastUpdateFrom IS NULL OR v.LastUpdate >= LastUpdateFrom)
    AND (LastUpdateTo IS NULL OR v.LastUpdate <= LastUpdateTo)
  ORDER BY v.LastUpdate DESC, v.TaskCode;
END
GO
-- Code changes: the SourceControl check-ins and additions (revisions of files, part 004
-- scRevision) linked to a task of the projects, made between DateFrom and DateTo; one row
-- per revision, oldest first. UserName = who checked in; Details = file path, version and
-- check-in comment.
CREATE OR REPLACE PROCEDURE sp_tmReportCodeChanges(
  IN ProjectList VARCHAR(4000) CHARACTER SET utf8mb4,
  IN DateFrom    DATETIME,
  IN DateTo      DATETIME)
BEGIN
  SELECT v.IdTask, v.TaskCode, v.TaskName, v.Project, v.Category, v.TaskType,
         v.TaskStatusId, v.TaskStatus, v.TaskPriorityId, v.TaskPriority,
         v.TypeImageUrl, v.StatusImageUrl, v.PriorityImageUrl,
         v.StartFrom, v.FinishTo, v.EstimationTime, v.TimeSpent,
         fn_tmFormatTime(v.EstimationTime) AS EstimationInHours,
         fn_tmFormatTime(v.TimeSpent) AS TimeSpentInHours,
         CAST(v.TimeSpent - v.EstimationTime AS INT) AS Difference, v.LastUpdate,
         u.UserName,
         r.TimeStamp AS ReportDate,
         v.TimeSpent AS Spent, fn_tmFormatTime(v.TimeSpent) AS SpentInHours,
         CAST(CONCAT(IFNULL(fo.RelativePath, ''), IFNULL(f.Name, ''), ' version ', r.Version,
                     CASE WHEN IFNULL(r.Comment, '') = '' THEN '' ELSE CONCAT(': ', r.Comment) END)
              AS CHAR(2000)) AS Details
  FROM scRevision r
  JOIN vw_tmTask v ON v.IdTask = r.TaskId
  LEFT JOIN scFile f ON f.IdFile = r.FileId
  LEFT JOIN scFolder fo ON fo.IdFolder = f.FolderId
  LEFT JOIN ctUser u ON u.IdUser = r.UserId
  WHERE r.FileId IS NOT NULL
    AND FIND_IN_SET(v.ProjectId, REPLACE(IFNULL(ProjectList, ''), ' ', '')) > 0
    AND (DateFrom IS NULL OR r.TimeStamp >= DateFrom)
    AND (DateTo IS NULL OR r.TimeStamp <= DateTo)
  ORDER BY r.TimeStamp, r.IdRevision;
END
GO
-- Time sheets: the time sheet entries on tasks of the projects made between
-- ProgressDateFrom and ProgressDateTo, one row each, by date and user. Spent = the
-- entry's minutes, Details = its comment.
CREATE OR REPLACE PROCEDURE sp_tmReportTimeSheets(
  IN ProjectList      VARCHAR(4000) CHARACTER SET utf8mb4,
  IN ProgressDateFrom DATETIME,
  IN ProgressDateTo   DATETIME)
BEGIN
  SELECT v.IdTask, v.TaskCode, v.TaskName, v.Project, v.Category, v.TaskType,
         v.TaskStatusId, v.TaskStatus, v.TaskPriorityId, v.TaskPriority,
         v.TypeImageUrl, v.StatusImageUrl, v.PriorityImageUrl,
         v.StartFrom, v.FinishTo, v.EstimationTime, v.TimeSpent,
         fn_tmFormatTime(v.EstimationTime) AS EstimationInHours,
         fn_tmFormatTime(v.TimeSpent) AS TimeSpentInHours,
         CAST(v.TimeSpent - v.EstimationTime AS INT) AS Difference, v.LastUpdate,
         u.UserName,
         ts.ProgressDate AS ReportDate,
         ts.TimeSpent AS Spent, fn_tmFormatTime(ts.TimeSpent) AS SpentInHours,
         CAST(IFNULL(ts.Comment, '') AS CHAR(2000)) AS Details
  FROM tmTaskSheets ts
  JOIN vw_tmTask v ON v.IdTask = ts.TaskId
  LEFT JOIN ctUser u ON u.IdUser = ts.UserId
  WHERE FIND_IN_SET(v.ProjectId, REPLACE(IFNULL(ProjectList, ''), ' ', '')) > 0
    AND (ProgressDateFrom IS NULL OR ts.ProgressDate >= ProgressDateFrom)
    AND (ProgressDateTo IS NULL OR ts.ProgressDate <= ProgressDateTo)
  ORDER BY ts.ProgressDate, u.UserName, ts.idTaskSheets;
END
GO
-- Current assignments: the open tasks (not obsolete, not finished) assigned to the users
-- of UserList (a comma list of user ids; NULL, empty or the text NULL = every user), in
-- the projects where the requester UserId has the right CurrentAssignmentsReport. One row
-- per user and task, by user, priority and finish date. UserTimeSpent = the user's
-- minutes on the task, TimeSpent = everybody's.
CREATE OR REPLACE PROCEDURE sp_tmReportCurrentAssignments(
  IN UserList VARCHAR(4000) CHARACTER SET utf8mb4,
  IN UserId   INT)
BEGIN
  DECLARE vList VARCHAR(4000) CHARACTER SET utf8mb4 DEFAULT REPLACE(TRIM(IFNULL(UserList, '')), ' ', '');
  IF UPPER(vList) = 'NULL' THEN
    SET vList = '';
  END IF;
  SELECT u.IdUser AS UserId, u.UserName, u.FirstName, u.LastName,
         v.IdTask, v.TaskCode, v.TaskName, v.Project, v.Category, v.TaskType,
         v.TaskStatusId, v.TaskStatus, v.TaskPriorityId, v.TaskPriority,
         v.TypeImageUrl, v.StatusImageUrl, v.PriorityImageUrl,
         v.StartFrom, v.FinishTo, v.EstimationTime, v.TimeSpent,
         (SELECT CAST(IFNULL(SUM(ts.TimeSpent), 0) AS INT) FROM tmTaskSheets ts
          WHERE ts.TaskId = v.IdTask AND ts.UserId = u.IdUser) AS UserTimeSpent,
         fn_tmFormatTime(v.EstimationTime) AS EstimationInHours,
         fn_tmFormatTime(v.TimeSpent) AS TimeSpentInHours,
         fn_tmFormatTime((SELECT CAST(IFNULL(SUM(ts.TimeSpent), 0) AS INT) FROM tmTaskSheets ts
                          WHERE ts.TaskId = v.IdTask AND ts.UserId = u.IdUser)) AS UserTimeSpentInHours,
         a.AssignedOn
  FROM tmTaskAssignment a
  JOIN ctUser u ON u.IdUser = a.UserId
  JOIN vw_tmTask v ON v.IdTask = a.TaskId
  WHERE v.Obsolete = 0
    AND v.TaskStatusId <> 4
    AND (vList = '' OR FIND_IN_SET(u.IdUser, vList) > 0)
    AND fn_tmHasRight(UserId, v.ProjectId, 'CurrentAssignmentsReport') = 1
  ORDER BY u.UserName, u.IdUser, v.TaskPriorityId, v.FinishTo IS NULL, v.FinishTo, v.TaskCode;
END
GO
-- Unassigned tasks: tasks nobody is assigned to, not obsolete and not finished, of project
-- ProjectId (-1 or NULL = every active project) where the requester UserId has the right
-- UnassignedTaskReport. By project, priority and code.
CREATE OR REPLACE PROCEDURE sp_tmReportUnassignedTasks(
  IN ProjectId INT,
  IN UserId    INT)
BEGIN
  SELECT v.IdTask, v.TaskCode, v.TaskName, v.Project, v.ProjectId, v.Category, v.TaskType,
         v.TaskStatusId, v.TaskStatus, v.TaskPriorityId, v.TaskPriority,
         v.TypeImageUrl, v.StatusImageUrl, v.PriorityImageUrl,
         v.StartFrom, v.FinishTo, v.EstimationTime, v.TimeSpent,
         fn_tmFormatTime(v.EstimationTime) AS EstimationInHours,
         fn_tmFormatTime(v.TimeSpent) AS TimeSpentInHours,
         cu.UserName AS CreatedByName, v.CreatedOn, v.LastUpdate
  FROM vw_tmTask v
  JOIN ctProject p ON p.IdProject = v.ProjectId
  LEFT JOIN ctUser cu ON cu.IdUser = v.CreatedBy
  WHERE v.Obsolete = 0
    AND v.TaskStatusId <> 4
    AND NOT EXISTS (SELECT 1 FROM tmTaskAssignment a WHERE a.TaskId = v.IdTask)
    AND (IFNULL(ProjectId, -1) = -1 AND p.Active = 1 OR v.ProjectId = ProjectId)
    AND fn_tmHasRight(UserId, v.ProjectId, 'UnassignedTaskReport') = 1
  ORDER BY v.Project, v.TaskPriorityId, v.TaskCode, v.IdTask;
END
GO
-- User efficiency: per user, the estimate of the tasks he worked on against the time he
-- spent on them. Counted are the time sheets dated from FromDate through the whole day
-- ToDate (the page sends bare dates; NULL = open) on tasks that are not obsolete and
-- have an estimate, of the user UserId (NULL or -1 = every user), in the projects where
-- the requester UserRequestedId has the right
-- UserEfficiencyReport (his own time sheets always). A task's estimate is shared equally
-- among the users who have time sheets on it. Estimated and Spent in minutes; Difference
-- = Estimated - Spent; Efficiency = Estimated * 100 / Spent (percent).
CREATE OR REPLACE PROCEDURE sp_tmReportUserEfficiency(
  IN UserRequestedId INT,
  IN UserId          INT,
  IN FromDate        DATETIME,
  IN ToDate          DATETIME)
BEGIN
  SELECT u.IdUser AS UserId, u.UserName, u.FirstName, u.LastName,
         CAST(COUNT(*) AS INT) AS Tasks,
         CAST(ROUND(SUM(x.Estimated)) AS INT) AS Estimated,
         CAST(SUM(x.Spent) AS INT) AS Spent,
         fn_tmFormatTime(CAST(ROUND(SUM(x.Estimated)) AS INT)) AS EstimatedInHours,
         fn_tmFormatTime(CAST(SUM(x.Spent) AS INT)) AS SpentInHours,
         CAST(ROUND(SUM(x.Estimated)) - SUM(x.Spent) AS INT) AS Difference,
         CAST(ROUND(SUM(x.Estimated) * 100 / SUM(x.Spent), 2) AS DECIMAL(12,2)) AS Efficiency
  FROM (SELECT ts.UserId AS WorkerId, ts.TaskId,
               SUM(ts.TimeSpent) AS Spent,
               t.EstimationTime / (SELECT COUNT(DISTINCT w.UserId) FROM tmTaskSheets w
                                   WHERE w.TaskId = ts.TaskId) AS Estimated
        FROM tmTaskSheets ts
        JOIN tmTask t ON t.IdTask = ts.TaskId
        JOIN tmCategory c ON c.IdCategory = t.CategoryId
        WHERE t.Obsolete = 0
          AND t.EstimationTime > 0
          AND (IFNULL(UserId, -1) <= 0 OR ts.UserId = UserId)
          AND (FromDate IS NULL OR ts.ProgressDate >= FromDate)
          AND (ToDate IS NULL OR ts.ProgressDate < DATE(ToDate) + INTERVAL 1 DAY)
          AND (ts.UserId = UserRequestedId
               OR fn_tmHasRight(UserRequestedId, c.ProjectId, 'UserEfficiencyReport') = 1)
        GROUP BY ts.UserId, ts.TaskId, t.EstimationTime) x
  JOIN ctUser u ON u.IdUser = x.WorkerId
  GROUP BY u.IdUser, u.UserName, u.FirstName, u.LastName
  HAVING SUM(x.Spent) > 0
  ORDER BY u.UserName;
END
GO
-- Time sheets summary: one row per time sheet entry from DateFrom (included) to DateTo
-- (excluded), of the user UserParamId and the project ProjectId (NULL or -1 = all), in
-- the projects where the requester UserId has the right TimesheetsSummaryReport. Sorted
-- for the page's subtotals by OrderBy: Week (Year, Week), Month (Year, Month) or
-- MonthWeek (Year, Month, Week), then UserName and time. Week as T-SQL DATEPART(week);
-- Spent in minutes, SpentInHours as Utility.FormatTime; Class = DataTableItem (the
-- page gives its subtotal rows the classes DataTableSubtotal1-3 and DataTableTotal).
CREATE OR REPLACE PROCEDURE sp_tmReportTimeSheetsSummary(
  IN UserId      INT,
  IN UserParamId INT,
  IN ProjectId   INT,
  IN DateFrom    DATETIME,
  IN DateTo      DATETIME,
  IN OrderBy     VARCHAR(20) CHARACTER SET utf8mb4)
BEGIN
  SET OrderBy = IFNULL(TRIM(OrderBy), 'Week');
  SELECT CAST(YEAR(ts.ProgressDate) AS INT) AS Year,
         CAST(MONTH(ts.ProgressDate) AS INT) AS Month,
         CAST(fn_tmWeek(ts.ProgressDate) AS INT) AS Week,
         CAST(DAYOFMONTH(ts.ProgressDate) AS INT) AS Day,
         u.UserName, ts.ProgressDate AS Timestamp, p.Name AS Project, t.IdTask,
         CASE WHEN t.TaskCode = '' THEN t.TaskName ELSE CONCAT(t.TaskCode, ' ', t.TaskName) END AS Task,
         ts.TimeSpent AS Spent, fn_tmFormatTime(ts.TimeSpent) AS SpentInHours,
         CAST('DataTableItem' AS CHAR(30)) AS Class
  FROM tmTaskSheets ts
  JOIN tmTask t ON t.IdTask = ts.TaskId
  JOIN tmCategory c ON c.IdCategory = t.CategoryId
  JOIN ctProject p ON p.IdProject = c.ProjectId
  JOIN ctUser u ON u.IdUser = ts.UserId
  WHERE (DateFrom IS NULL OR ts.ProgressDate >= DateFrom)
    AND (DateTo IS NULL OR ts.ProgressDate < DateTo)
    AND (IFNULL(UserParamId, -1) <= 0 OR ts.UserId = UserParamId)
    AND (IFNULL(ProjectId, -1) <= 0 OR c.ProjectId = ProjectId)
    AND fn_tmHasRight(UserId, c.ProjectId, 'TimesheetsSummaryReport') = 1
  ORDER BY YEAR(ts.ProgressDate),
           CASE WHEN OrderBy = 'Week' THEN fn_tmWeek(ts.ProgressDate)
                ELSE MONTH(ts.ProgressDate) END,
           CASE WHEN OrderBy = 'MonthWeek' THEN fn_tmWeek(ts.ProgressDate) ELSE 0 END,
           u.UserName, ts.ProgressDate, ts.idTaskSheets;
END
GO
-- -------------------------------------------------------------------------------------
-- 11. Seed data (inserted only when missing; a repair never overwrites edited values,
--     except the grants of the built-in roles: see part 002)
--     The image URLs are application relative (~/gfx/task/...), for image controls.
-- -------------------------------------------------------------------------------------

-- Task types (the navigator's radio buttons, in their order).
INSERT IGNORE INTO tmTaskType (IdTaskType, Description, TypeImageUrl) VALUES
  (1, 'Issue',         '~/gfx/task/TypeIssue.gif'),
  (2, 'New feature',   '~/gfx/task/TypeNewFeature.gif'),
  (3, 'Improvement',   '~/gfx/task/TypeImprovement.gif'),
  (4, 'Documentation', '~/gfx/task/TypeDocumentation.gif'),
  (5, 'Testing',       '~/gfx/task/TypeTesting.gif')
GO
-- Task priorities with the ids of enum PriorityTask (003).
INSERT IGNORE INTO tmTaskPriority (IdTaskPriority, Description, PriorityImageUrl) VALUES
  (1, 'Blocker',  '~/gfx/task/PriorityBlocker.gif'),
  (2, 'Critical', '~/gfx/task/PriorityCritical.gif'),
  (3, 'Major',    '~/gfx/task/PriorityMajor.gif'),
  (4, 'Minor',    '~/gfx/task/PriorityMinor.gif'),
  (5, 'Trivial',  '~/gfx/task/PriorityTrivial.gif')
GO
-- Task statuses with the ids of enum StatusTask (003).
INSERT IGNORE INTO tmTaskStatus (IdTaskStatus, Description, StatusImageUrl) VALUES
  (1, 'Planning',   '~/gfx/task/StatusPlanning.gif'),
  (2, 'Starting',   '~/gfx/task/StatusStarting.gif'),
  (3, 'In process', '~/gfx/task/StatusInProcess.gif'),
  (4, 'Finished',   '~/gfx/task/StatusFinished.gif'),
  (5, 'Has errors', '~/gfx/task/StatusHasErrors.gif')
GO
-- Comment kinds.
INSERT IGNORE INTO tmCommentType (Code, Description) VALUES
  ('USER', 'Comment'),
  ('FILE', 'File check-in')
GO
-- The category General for every project that has no category (projects made before
-- this part; later ones get it from tr_tmProjectCategory).
INSERT INTO tmCategory (ProjectId, Description)
SELECT p.IdProject, 'General'
FROM ctProject p
WHERE NOT EXISTS (SELECT 1 FROM tmCategory c WHERE c.ProjectId = p.IdProject)
GO
-- The rights that TaskControl checks (HasRight with the task's project, and the rights
-- the report pages filter their project lists by). ObsoleteTask, ViewAttach (Attach),
-- WriteTaskSheet and UserEfficiencyReport are named by the pages but not all checked.
-- A description longer than 50 (an older default) gets the new one; the others stay.
INSERT INTO atRight (Name, Description)
SELECT n.Name, n.Description
FROM (SELECT 'CanNavigate' AS Name, 'TaskControl: browse the project tasks (navigator)' AS Description
  UNION ALL SELECT 'ViewAllTasks', 'TaskControl: see tasks of every user (navigator)'
  UNION ALL SELECT 'ViewTask', 'TaskControl: view a task'
  UNION ALL SELECT 'CreateTask', 'TaskControl: create tasks'
  UNION ALL SELECT 'EditTask', 'TaskControl: edit tasks'
  UNION ALL SELECT 'Obsolete', 'TaskControl: make tasks obsolete'
  UNION ALL SELECT 'ObsoleteTask', 'TaskControl: make tasks obsolete (page access)'
  UNION ALL SELECT 'AddAssignment', 'TaskControl: assign users to tasks'
  UNION ALL SELECT 'DeleteAssignment', 'TaskControl: remove users from tasks'
  UNION ALL SELECT 'AddAttach', 'TaskControl: attach files to tasks'
  UNION ALL SELECT 'DelAttach', 'TaskControl: delete task attachments'
  UNION ALL SELECT 'ViewAttach', 'TaskControl: see task attachments'
  UNION ALL SELECT 'AddComment', 'TaskControl: comment on tasks'
  UNION ALL SELECT 'DeleteComment', 'TaskControl: delete task comments'
  UNION ALL SELECT 'WriteTaskSheet', 'TaskControl: keep a time sheet'
  UNION ALL SELECT 'GenerateTaskReport', 'TaskControl report: time sheets'
  UNION ALL SELECT 'TimesheetsSummaryReport', 'TaskControl report: time sheets summary'
  UNION ALL SELECT 'CurrentAssignmentsReport', 'TaskControl report: current assignments'
  UNION ALL SELECT 'UnassignedTaskReport', 'TaskControl report: unassigned tasks'
  UNION ALL SELECT 'UnderestimatedTaskReport', 'TaskControl report: tasks behind estimation'
  UNION ALL SELECT 'BehindScheduleReport', 'TaskControl report: tasks behind schedule'
  UNION ALL SELECT 'TaskChangesReport', 'TaskControl report: changed tasks'
  UNION ALL SELECT 'CodeChangesReport', 'TaskControl report: code changes'
  UNION ALL SELECT 'UserEfficiencyReport', 'TaskControl report: user efficiency') n
ON DUPLICATE KEY UPDATE
  Description = IF(CHAR_LENGTH(atRight.Description) > 50, VALUES(Description), atRight.Description)
GO
-- Databases made before atRight.Description held 50 characters get the narrower column,
-- now that every seeded description fits (a longer text that is no seed would be cut).
SET STATEMENT sql_mode = '' FOR
ALTER TABLE atRight MODIFY Description VARCHAR(50) NULL
GO
-- Grants of the TaskControl rights, given again on every run (see part 002). Every right to
-- Project administrator (0), Project manager (3) and Administrator (12, which
-- sp_atGetUserProjectRoles gives its holders in every project). The other project roles:
--   Developer (1): navigate, view, comment, attach, time sheet, time sheet and code reports;
--   Task creator (2): as a developer, and create and edit tasks and assign users;
--   Business manager (4) and Task report (7): navigate, all tasks, view, the reports;
--   Task assignability (5): navigate, view, see attachments, comment, time sheet;
--   Tester (6): navigate, all tasks, view, create, comment, attach, time sheet.
INSERT INTO atRoleRight (RoleId, RightId)
SELECT ro.IdRole, r.IdRight
FROM (SELECT 'CanNavigate' AS Name, '0,1,2,3,4,5,6,7,12' AS Roles
  UNION ALL SELECT 'ViewAllTasks', '0,3,4,6,7,12'
  UNION ALL SELECT 'ViewTask', '0,1,2,3,4,5,6,7,12'
  UNION ALL SELECT 'CreateTask', '0,2,3,6,12'
  UNION ALL SELECT 'EditTask', '0,2,3,12'
  UNION ALL SELECT 'Obsolete', '0,3,12'
  UNION ALL SELECT 'ObsoleteTask', '0,3,12'
  UNION ALL SELECT 'AddAssignment', '0,2,3,12'
  UNION ALL SELECT 'DeleteAssignment', '0,3,12'
  UNION ALL SELECT 'AddAttach', '0,1,2,3,6,12'
  UNION ALL SELECT 'DelAttach', '0,3,12'
  UNION ALL SELECT 'ViewAttach', '0,1,2,3,4,5,6,7,12'
  UNION ALL SELECT 'AddComment', '0,1,2,3,5,6,12'
  UNION ALL SELECT 'DeleteComment', '0,3,12'
  UNION ALL SELECT 'WriteTaskSheet', '0,1,2,3,5,6,12'
  UNION ALL SELECT 'GenerateTaskReport', '0,1,2,3,4,7,12'
  UNION ALL SELECT 'TimesheetsSummaryReport', '0,3,4,7,12'
  UNION ALL SELECT 'CurrentAssignmentsReport', '0,3,4,7,12'
  UNION ALL SELECT 'UnassignedTaskReport', '0,3,4,7,12'
  UNION ALL SELECT 'UnderestimatedTaskReport', '0,3,4,7,12'
  UNION ALL SELECT 'BehindScheduleReport', '0,3,4,7,12'
  UNION ALL SELECT 'TaskChangesReport', '0,3,4,7,12'
  UNION ALL SELECT 'CodeChangesReport', '0,1,2,3,4,7,12'
  UNION ALL SELECT 'UserEfficiencyReport', '0,3,4,7,12') g
JOIN atRight r ON r.Name = g.Name
JOIN atRole ro ON FIND_IN_SET(ro.IdRole, g.Roles) > 0
GO
