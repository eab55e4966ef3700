INSERT INTO [dbo].[Employees] ([EmployeeID], [Name], [Email], [Active]) VALUES ('E1A1C2D3-0000-4000-8000-000000000001', 'Administrator', 'partner@partner.example', 1)
GO
