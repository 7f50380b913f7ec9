-- Stands in for the central server's database (CSLNCentral): the library tables that offline clients
-- download (LogFilesTransfer.aspx, GetSynchronizationData) and the uploads of CSLNService.asmx.
-- Loaded by the SQL Server stand-in (stubs/sqlserver), alone or after the site's schema.

CREATE DATABASE CSLNCentral
GO
USE CSLNCentral
GO

CREATE TABLE Uploads (
    RecordID int IDENTITY(1,1) NOT NULL,
    AccountID nvarchar(50) NOT NULL,
    Kind nvarchar(20) NOT NULL,
    Size int NOT NULL,
    Data varbinary(max) NULL,
    CreateTime datetime NULL
)
GO
CREATE PROCEDURE SaveUpload
    @AccountID nvarchar(50),
    @Kind nvarchar(20),
    @Size int,
    @Data varbinary(max)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO Uploads (AccountID, Kind, Size, Data, CreateTime) VALUES (@AccountID, @Kind, @Size, @Data, GETDATE())
END
GO

CREATE TABLE LibraryProfile (
    RecordID int IDENTITY(1001,1) NOT NULL,
    LibraryName nvarchar(100) NOT NULL,
    DomainName nvarchar(50) NULL,
    SystemID nvarchar(50) NULL,
    Status int NULL,
    RecordType int NULL,
    Updated datetime NULL
)
GO
CREATE TABLE Location (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NOT NULL,
    Name nvarchar(100) NOT NULL,
    Shelves int NULL,
    CreateTime datetime NULL
)
GO

INSERT INTO LibraryProfile (LibraryName, DomainName, SystemID, Status, RecordType, Updated) VALUES (N'中心图书馆', 'central', 'csln-central', 1, 0, '2024-01-01')
INSERT INTO LibraryProfile (LibraryName, DomainName, SystemID, Status, RecordType, Updated) VALUES (N'第一分馆', 'branch1', 'csln-branch1', 0, 1, '2024-03-01')
GO
INSERT INTO Location (LibraryID, Name, Shelves, CreateTime) VALUES (1002, N'总服务台', 4, '2024-01-05')
INSERT INTO Location (LibraryID, Name, Shelves, CreateTime) VALUES (1002, N'期刊阅览室', 12, '2024-02-10')
INSERT INTO Location (LibraryID, Name, Shelves, CreateTime) VALUES (1002, N'少儿阅览室', 8, '2024-03-15')
INSERT INTO Location (LibraryID, Name, Shelves, CreateTime) VALUES (1001, N'书库', 30, '2024-01-20')
GO
