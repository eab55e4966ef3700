-- The central database of the access-controller store, with sample rows (Xml/AccessController.xml describes it)
CREATE TABLE [dbo].[SilverSolutions] ([SolutionID] uniqueidentifier NOT NULL PRIMARY KEY, [SolutionName] nvarchar(100) NOT NULL, [Realm] nvarchar(100) NULL, [PartnerID] uniqueidentifier NULL,
    [TemplateID] uniqueidentifier NULL, [SourceTemplateID] uniqueidentifier NULL, [Active] bit NOT NULL DEFAULT 0, [Deleted] bit NOT NULL DEFAULT 0, [ConfigHash] nvarchar(100) NULL);
CREATE TABLE [dbo].[SilverAccessControllers] ([AccessControllerID] uniqueidentifier NOT NULL PRIMARY KEY, [Solution] nvarchar(100) NOT NULL, [AccessControllerType] nvarchar(50) NOT NULL,
    [BusinessController] nvarchar(100) NULL, [BusinessControllerLookupName] nvarchar(100) NULL, [IsDefault] bit NOT NULL DEFAULT 0, [CheckProperty] nvarchar(100) NULL);
CREATE TABLE [dbo].[SilverUsers] ([UserID] uniqueidentifier NOT NULL PRIMARY KEY, [UserName] nvarchar(100) NOT NULL, [Email] nvarchar(200) NULL, [Solution] nvarchar(100) NULL,
    [AccessControllerID] uniqueidentifier NULL, [AccessControllerType] nvarchar(50) NULL, [BusinessController] nvarchar(100) NULL, [UserControllerID] nvarchar(100) NULL, [PartnerID] uniqueidentifier NULL);
CREATE TABLE [dbo].[SilverPreferences] ([PreferenceID] uniqueidentifier NOT NULL PRIMARY KEY, [Solution] nvarchar(100) NOT NULL, [UserID] uniqueidentifier NULL, [Name] nvarchar(100) NOT NULL, [Value] nvarchar(4000) NULL);
CREATE TABLE [dbo].[SilverTemplates] ([TemplateID] uniqueidentifier NOT NULL PRIMARY KEY, [TemplateName] nvarchar(100) NOT NULL, [PartnerID] uniqueidentifier NULL);
CREATE TABLE [dbo].[SilverInstances] ([InstanceID] uniqueidentifier NOT NULL PRIMARY KEY, [InstanceName] nvarchar(100) NOT NULL, [PartnerID] uniqueidentifier NOT NULL);
CREATE TABLE [dbo].[SilverRecoders] ([RecoderID] uniqueidentifier NOT NULL PRIMARY KEY, [SolutionID] uniqueidentifier NOT NULL, [OrgSolutionName] nvarchar(100) NOT NULL, [NewSolutionName] nvarchar(100) NOT NULL, [PartnerID] uniqueidentifier NULL);
CREATE TABLE [dbo].[SilverDeployments] ([SolutionID] uniqueidentifier NOT NULL PRIMARY KEY, [PartnerID] uniqueidentifier NULL, [TemplateID] uniqueidentifier NULL, [ConfigHash] nvarchar(100) NULL, [DeploymentState] int NOT NULL DEFAULT 0);

INSERT INTO [dbo].[SilverInstances] ([InstanceID], [InstanceName], [PartnerID]) VALUES ('1EC83F0D-FEAA-4906-911F-99CB9A665566', 'Sample instance', '2F4872B1-F8BF-4805-B6E1-0E5A6283EB1B');
INSERT INTO [dbo].[SilverTemplates] ([TemplateID], [TemplateName], [PartnerID]) VALUES ('06536635-B75A-4A2F-9462-B02059BF8FB8', 'Starter', '2F4872B1-F8BF-4805-B6E1-0E5A6283EB1B');
INSERT INTO [dbo].[SilverSolutions] ([SolutionID], [SolutionName], [Realm], [PartnerID], [TemplateID], [SourceTemplateID], [Active], [Deleted]) VALUES
    ('1A25B663-98E7-4A45-8D31-78EBBBFED58C', 'Demo', 'Demo', '2F4872B1-F8BF-4805-B6E1-0E5A6283EB1B', '00000000-0000-0000-0000-000000000000', '00000000-0000-0000-0000-000000000000', 1, 0),
    ('740E22E8-105D-40CF-8A62-D0B49EB35279', 'Archive', 'Archive', '2F4872B1-F8BF-4805-B6E1-0E5A6283EB1B', '06536635-B75A-4A2F-9462-B02059BF8FB8', '06536635-B75A-4A2F-9462-B02059BF8FB8', 0, 0),
    ('31FBEC0B-3ED9-40A7-A912-1E282DA5BF07', 'Starter', 'Starter', '2F4872B1-F8BF-4805-B6E1-0E5A6283EB1B', NULL, NULL, 1, 0);
INSERT INTO [dbo].[SilverAccessControllers] ([AccessControllerID], [Solution], [AccessControllerType], [BusinessController], [BusinessControllerLookupName], [IsDefault], [CheckProperty]) VALUES
    ('B23276D3-49AF-494A-84FE-FD8D57B0C38F', 'Demo', 'InternalUser', 'Employees', 'EmployeeLookup', 1, 'Email'),
    ('A830E036-2CD8-4B94-8707-382E4DE0F70D', 'Demo', 'ExternalUser', 'Contacts', 'ContactLookup', 0, 'Email');
INSERT INTO [dbo].[SilverUsers] ([UserID], [UserName], [Email], [Solution], [AccessControllerID], [AccessControllerType], [BusinessController], [UserControllerID], [PartnerID]) VALUES
    ('B02A1915-28BD-4254-81EE-0EFFB00DBDC4', 'ann', 'ann@demo.example', 'Demo', 'B23276D3-49AF-494A-84FE-FD8D57B0C38F', 'InternalUser', 'Employees', NULL, '2F4872B1-F8BF-4805-B6E1-0E5A6283EB1B'),
    ('A17898DE-B8F3-4831-B8EA-AA00BADE7879', 'bob', 'bob@demo.example', 'Demo', 'B23276D3-49AF-494A-84FE-FD8D57B0C38F', 'InternalUser', 'Employees', NULL, '2F4872B1-F8BF-4805-B6E1-0E5A6283EB1B'),
    ('F3B44334-4165-49D2-8728-653412B4525C', 'carol', 'carol@partner.example', 'Demo', 'A830E036-2CD8-4B94-8707-382E4DE0F70D', 'ExternalUser', 'Contacts', NULL, '2F4872B1-F8BF-4805-B6E1-0E5A6283EB1B'),
    ('12CD093E-5E88-4CEF-A81C-AE9DF32522F3', 'partner', 'partner@partner.example', NULL, NULL, NULL, NULL, NULL, '2F4872B1-F8BF-4805-B6E1-0E5A6283EB1B');
INSERT INTO [dbo].[SilverPreferences] ([PreferenceID], [Solution], [UserID], [Name], [Value]) VALUES
    ('222DC8D1-88E5-4839-96C1-D560EA7BAB4B', 'Demo', 'B02A1915-28BD-4254-81EE-0EFFB00DBDC4', 'StartPage', 'Dashboard');
