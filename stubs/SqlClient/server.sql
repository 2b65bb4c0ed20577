-- The SQL Server stand-in's own database (stubs/SqlClient works over MariaDB): master with
-- sysdatabases(name), as the wizard's "SELECT name FROM master.dbo.sysdatabases" reads it.
-- Run by ./site start with the mariadb client; re-runs cleanly.
CREATE DATABASE IF NOT EXISTS master;
CREATE OR REPLACE VIEW master.sysdatabases AS
    SELECT SCHEMA_NAME AS name FROM information_schema.SCHEMATA;
