-- The database of the solution Demo (identifier Data), with sample rows
CREATE TABLE [dbo].[Employees] ([EmployeeID] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(100) NOT NULL, [Email] nvarchar(200) NULL, [Active] bit NOT NULL DEFAULT 1);
INSERT INTO [dbo].[Employees] ([EmployeeID], [Name], [Email], [Active]) VALUES
    ('BF9B99E2-1AB8-424B-9E5C-CED242CE6252', 'Ann Smith', 'ann@demo.example', 1),
    ('F5F63FC2-7055-4D73-A46A-8C63125962F3', 'Bob Jones', 'bob@demo.example', 1),
    ('12434FCE-5270-4804-958F-6A60D5CF13FF', 'Dave Brown', 'dave@demo.example', 0);
