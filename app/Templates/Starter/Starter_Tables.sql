CREATE TABLE [dbo].[Departments] ([DepartmentID] int NOT NULL PRIMARY KEY, [Name] nvarchar(50) NOT NULL, [Notes] nvarchar(4000) NULL)
GO
CREATE TABLE [dbo].[Employees] ([EmployeeID] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(100) NOT NULL, [Email] nvarchar(200) NULL,
    [Salary] decimal(18,2) NOT NULL DEFAULT 0, [Active] bit NOT NULL DEFAULT 1, [DepartmentID] int NULL, [Started] datetime NULL)
GO
CREATE INDEX [IX_Employees_Department] ON [Employees] ([DepartmentID], [Name] DESC)
GO
