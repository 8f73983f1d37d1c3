-- What the program needs to start and be used: the roles the controllers check, one company
-- (without a licence), its LOCAL "Sys Admin" user (user name admin, password Selridex#1; the
-- password is stored encrypted under the user's SecurityKey, as UserService checks it), the
-- settings the code reads, the navigation modules and access names that the module permission
-- checks use, a group holding every access name, and the company's job notification row.
-- scripts/db.sh replaces @RUN_DIR@ with the run folder when it loads this file.

INSERT INTO `dbo`.`Role` (`RoleId`, `Name`) VALUES (1, 'Sys Admin'), (2, 'Admin'), (3, 'User');

INSERT INTO `dbo`.`Company` (`CompanyId`, `AppTitle`) VALUES (1, 'Selridex');

INSERT INTO `dbo`.`User` (`UserId`, `UserName`, `PasswordHash`, `SecurityKey`, `DisplayName`, `FirstName`, `Email`,
    `ProviderKey`, `IsActive`, `IsDeleted`, `CompanyId`, `CreatedBy`, `CreatedDate`)
VALUES (1, 'admin', 'SAB8Ug4VYckfLivraeUrgrG5xHO8bnlVcZs5CJFDfWA=', '6f1c2a4e-3b8d-4c7a-9e51-2d7f0b8a9c13',
    'Administrator', 'Administrator', 'admin@selridex.local', 'LOCAL', 1, 0, 1, 'system', NOW());
-- The two accounts of the sample directory (stubs/AccountManagement/sample-directory.txt), as
-- users of the "User" role who sign in with the WINDOWS and MACHINE provider keys.
INSERT INTO `dbo`.`User` (`UserId`, `UserName`, `DisplayName`, `Email`, `ProviderKey`, `IsActive`, `IsDeleted`, `CompanyId`,
    `CreatedBy`, `CreatedDate`)
VALUES (2, 'jdoe', 'John Doe', 'jdoe@selridex.local', 'Windows', 1, 0, 1, 'system', NOW()),
    (3, 'operator', 'Local Operator', 'operator@selridex.local', 'Machine', 1, 0, 1, 'system', NOW());
INSERT INTO `dbo`.`UserRole` (`UserId`, `RoleId`) VALUES (1, 1), (2, 3), (3, 3);

INSERT INTO `dbo`.`AppConfig` (`Name`, `Value`, `Category`) VALUES
    ('DomainName', 'SELRIDEX.LOCAL', 'System'),
    ('UploadPath', '@RUN_DIR@/files/upload', 'Path'),
    ('PathFile', '@RUN_DIR@/files/export', 'Path'),
    ('DownloadPath', '@RUN_DIR@/files/download', 'Path'),
    ('VersionPath', '@RUN_DIR@/files/version', 'Path'),
    ('APP_ECSREPORT', '@RUN_DIR@/files/ecsreport', 'Path'),
    ('PATHFOLDER_FILE_EXPORT', '@RUN_DIR@/files/export', 'Path'),
    ('APP_ECSREPORT_ROWPERPAGE', '1000', 'System');

INSERT INTO `dbo`.`Menu` (`MenuId`, `Title`, `Description`, `IsEnable`, `OrderNumber`) VALUES
    (1, 'Administration', 'Users, groups and activity', 1, 1),
    (2, 'Report', 'Segments, data and validation', 1, 2);

INSERT INTO `dbo`.`Navigation` (`NavigationId`, `MenuId`, `Title`, `Description`, `Url`, `IsEnable`, `OrderNumber`) VALUES
    (4, 1, 'User Management', 'User Management', '/UserManagement', 1, 1),
    (5, 1, 'Group Management', 'Group Management', '/GroupManagement', 1, 2),
    (7, 2, 'Master Segment', 'Master Segment', '/MasterSegment', 1, 3),
    (10, 2, 'Reference', 'Reference', '/Reference', 1, 4),
    (11, 2, 'Validation Rule', 'Validation Rule', '/ValidationRule', 1, 5),
    (13, 2, 'Data Feeding', 'Data Feeding', '/DataFeeding', 1, 6),
    (14, 2, 'Segment Routine', 'Segment Routine', '/SegmentRoutine', 1, 7),
    (15, 2, 'Report Management', 'Report Management', '/ReportManagement', 1, 8),
    (6027, 2, 'Validation Result', 'Validation Result', '/ValidationResult', 1, 9),
    (6032, 1, 'User Activity Log', 'User Activity Log', '/UserActivityLog', 1, 10),
    (6033, 2, 'Data Replacement', 'Data Replacement', '/DataReplacement', 1, 11),
    (7034, 2, 'Segment Summary', 'Segment Summary', '/SegmentSummary', 1, 12),
    (7035, 2, 'Partial Report', 'Partial Report', '/PartialReport', 1, 13),
    (7045, 2, 'Validation Rule Activation', 'Validation Rule Activation', '/ValidationRuleActivation', 1, 14),
    (7047, 2, 'Reportable Period File', 'Reportable Period File', '/ReportablePeriodFile', 1, 15),
    (7048, 2, 'Selridex Repository', 'Selridex Repository', '/SelridexRepository', 1, 16);

INSERT INTO `dbo`.`NavigationDetail` (`NavigationId`, `Name`, `Description`) VALUES
    (4, 'Edit', 'Edit'),
    (4, 'Delete', 'Delete'),
    (4, 'Set Admin', 'Set Admin'),
    (4, 'Remove Admin', 'Remove Admin'),
    (4, 'Change Password', 'Change Password'),
    (4, 'Add', 'Add'),
    (5, 'Add', 'Add'),
    (5, 'Edit', 'Edit'),
    (5, 'Set Group Member', 'Set Group Member'),
    (5, 'Set Group Permission', 'Set Group Permission'),
    (7, 'Add', 'Add'),
    (7, 'Edit', 'Edit'),
    (7, 'Manage Columns', 'Manage Columns'),
    (7, 'Set Data Operation', 'Set Data Operation'),
    (7, 'Map To Source', 'Map To Source'),
    (7, 'View Version', 'View Version'),
    (7, 'Set Header', 'Set Header'),
    (7, 'Set File Name', 'Set File Name'),
    (7, 'Maaping Data Source By Excel', 'Maaping Data Source By Excel'),
    (7, 'Publish', 'Publish'),
    (10, 'Add Item', 'Add Item'),
    (10, 'Edit Item', 'Edit Item'),
    (10, 'Add Item Category', 'Add Item Category'),
    (10, 'Import reference', 'Import reference'),
    (11, 'Add', 'Add'),
    (11, 'Edit', 'Edit'),
    (11, 'Delete', 'Delete'),
    (13, 'Run Feeding', 'Run Feeding'),
    (13, 'Run Process', 'Run Process'),
    (14, 'Validation', 'Validation'),
    (14, 'Export Txt', 'Export Txt'),
    (14, 'Export Excel', 'Export Excel'),
    (14, 'Download Txt', 'Download Txt'),
    (14, 'Download Excel', 'Download Excel'),
    (14, 'Archive', 'Archive'),
    (14, 'View Report', 'View Report'),
    (15, 'Correction By Form', 'Correction By Form'),
    (15, 'Correction By Excel', 'Correction By Excel'),
    (15, 'Add By Inline', 'Add By Inline'),
    (15, 'Add By Excel', 'Add By Excel'),
    (15, 'Delete', 'Delete'),
    (6027, 'Export With Message', 'Export With Message'),
    (6027, 'Export Without Message', 'Export Without Message'),
    (6027, 'Export Report Validation', 'Export Report Validation'),
    (6027, 'Export Summary Validation', 'Export Summary Validation'),
    (6027, 'Correction By Form', 'Correction By Form'),
    (6027, 'Correction By Excel', 'Correction By Excel'),
    (6032, 'Clear', 'Clear'),
    (6032, 'View', 'View'),
    (6033, 'Add', 'Add'),
    (6033, 'Edit', 'Edit'),
    (6033, 'Delete', 'Delete'),
    (6033, 'Set Aktif / Non Aktif', 'Set Aktif / Non Aktif'),
    (7034, 'Validation', 'Validation'),
    (7034, 'Export Txt', 'Export Txt'),
    (7034, 'Export Excel', 'Export Excel'),
    (7034, 'Download Txt', 'Download Txt'),
    (7034, 'Download Excel', 'Download Excel'),
    (7034, 'Archive', 'Archive'),
    (7034, 'View Report', 'View Report'),
    (7034, 'Correction By Form', 'Correction By Form'),
    (7034, 'Correction By Excel', 'Correction By Excel'),
    (7034, 'Add By Inline', 'Add By Inline'),
    (7034, 'Add By Excel', 'Add By Excel'),
    (7034, 'Delete', 'Delete'),
    (7035, 'Validation', 'Validation'),
    (7035, 'Export Txt', 'Export Txt'),
    (7035, 'Export Excel', 'Export Excel'),
    (7035, 'Download Txt', 'Download Txt'),
    (7035, 'Download Excel', 'Download Excel'),
    (7035, 'Archive', 'Archive'),
    (7035, 'View Report', 'View Report'),
    (7035, 'Correction By Form', 'Correction By Form'),
    (7035, 'Correction By Excel', 'Correction By Excel'),
    (7035, 'Add By Inline', 'Add By Inline'),
    (7035, 'Add By Excel', 'Add By Excel'),
    (7035, 'Delete', 'Delete'),
    (7035, 'Upload', 'Upload'),
    (7035, 'Clear', 'Clear'),
    (7035, 'Delete CIF', 'Delete CIF'),
    (7045, 'Set Aktiv Or Not Aktiv', 'Set Aktiv Or Not Aktiv'),
    (7047, 'Upload File', 'Upload File'),
    (7048, 'Add', 'Add'),
    (7048, 'Edit', 'Edit'),
    (7048, 'Delete', 'Delete');

INSERT INTO `dbo`.`Group` (`GroupId`, `Name`, `Description`, `IsActive`, `CompanyId`, `CreatedBy`, `CreatedDate`)
VALUES (1, 'Sys Admin', 'Every access name', 1, 1, 1, NOW());
INSERT INTO `dbo`.`UserGroup` (`UserId`, `GroupId`) VALUES (1, 1);
-- The company's default administrator group, GroupId 0 (UserRepository, RemoveUserInGroup).
SET @mode = @@sql_mode;
SET SESSION sql_mode = CONCAT(@mode, ',NO_AUTO_VALUE_ON_ZERO');
INSERT INTO `dbo`.`Group` (`GroupId`, `Name`, `Description`, `IsActive`, `CompanyId`, `CreatedBy`, `CreatedDate`)
VALUES (0, 'Administrator', 'Default administrator group', 1, 1, 1, NOW());
SET SESSION sql_mode = @mode;
INSERT INTO `dbo`.`GroupNavigationDetail` (`GroupId`, `NavigationDetailId`)
SELECT 1, `NavigationDetailId` FROM `dbo`.`NavigationDetail`;

INSERT INTO `APP`.`JobNotification` (`JobId`, `JobFeedingCount`, `JobFileExcelCount`, `JobFileTextCount`, `JobFileExcelErrorCount`,
    `JobValidationCount`, `JobGenerateCount`, `JobUploadExcelCount`, `JobArchiveCount`, `CompanyId`)
VALUES (1, 0, 0, 0, 0, 0, 0, 0, 0, 1);

-- The month of the reporting period relative to the database server's (EndDayOfPeriodReporting):
-- -1 last, 0 current, 1 next, the choices of GET api/Segmen/GetListSystemDate.
INSERT INTO `dbo`.`AppConfig` (`Name`, `Value`, `Category`) VALUES ('SystemDate', '-1', 'System');
-- Administration: the Sys Admin pages of the menus (api/Navigation/SysAdmin), and a
-- small template that GenerateInitialData copies to each new company: a delimiter, a file-name
-- header with two details, two references, and a segment with three columns, a conditional on
-- the last one and its detail (on a "Monthly" reportable period when there is none yet).
UPDATE `dbo`.`Navigation` SET `RoleId` = 1 WHERE `NavigationId` IN (4, 5, 6032);
INSERT INTO `dbo`.`ReportablePeriod` (`Name`, `IsDeleted`, `CreatedDate`, `CreatedBy`)
SELECT 'Monthly', 0, NOW(), 1 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM `dbo`.`ReportablePeriod`);
INSERT INTO `dbo`.`InitialDelimiter` (`InitialDelimiterId`, `Code`) VALUES (1, '|');
INSERT INTO `dbo`.`InitialFileNameHeader` (`InitialFileNameHeaderId`) VALUES (1);
INSERT INTO `dbo`.`InitialFileNameHeaderDetail` (`InitialFileNameHeaderId`, `Order`) VALUES (1, 1), (1, 2);
INSERT INTO `dbo`.`InitialReference` (`Category`, `Code`, `Description`) VALUES
    ('Currency', 'IDR', 'Rupiah'), ('Currency', 'USD', 'US Dollar');
INSERT INTO `dbo`.`InitialSegmen` (`InitialSegmenId`, `Code`, `Name`, `ReportablePeriodId`)
SELECT 1, 'D01', 'Debtor', MIN(`ReportablePeriodId`) FROM `dbo`.`ReportablePeriod`;
INSERT INTO `dbo`.`InitialSegmenDetail` (`InitialSegmenDetailId`, `InitialSegmenId`, `ColumnName`, `ColumnType`, `Length`, `MCO`, `Sequence`)
VALUES (1, 1, 'CIF', 'Character', 20, 'M', 1), (2, 1, 'Name', 'Character', 100, 'M', 2), (3, 1, 'Currency', 'Character', 3, 'O', 3);
INSERT INTO `dbo`.`InitialConditional` (`InitialConditionalId`, `InitialSegmenDetailId`) VALUES (1, 3);
INSERT INTO `dbo`.`InitialConditionalDetail` (`InitialConditionalId`) VALUES (1);

-- Segment design: the templates of GET api/Segmen/GetReplaceQueryTemplates (BuildDataReplacementQuery
-- fills in {column}, {find} and {replace}) and the operations that conditional rules choose from.
INSERT INTO `dbo`.`AppConfig` (`Name`, `Value`, `Category`) VALUES
    ('Replace', 'REPLACE({column}, {find}, {replace})', 'ReplaceQueryTemplate'),
    ('Trim', 'TRIM({column})', 'ReplaceQueryTemplate');
INSERT INTO `dbo`.`Operation1` (`OperationId`, `Code`, `Name`, `Label`) VALUES
    (1, '=', 'Equal', 'is equal to'),
    (2, '<>', 'Not Equal', 'is not equal to'),
    (3, '>', 'Greater Than', 'is greater than'),
    (4, '<', 'Less Than', 'is less than'),
    (5, 'IS NULL', 'Empty', 'is empty'),
    (6, 'IS NOT NULL', 'Not Empty', 'is filled');

-- The default column every new segment gets (SegmenRepository.Insert): the regulator's data
-- operation, which SetOperationD sets to X to remove a row.
INSERT INTO `dbo`.`DefaultSegmenDetail` (`ColumnName`, `ColumnType`, `Length`, `MCO`, `Description`, `IsDataOperation`)
VALUES ('OperasiData', 'Character', 1, 'M', 'Data operation (C create, U update, X delete)', 1);
