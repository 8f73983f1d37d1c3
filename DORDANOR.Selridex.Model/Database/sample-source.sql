-- A small source database for data sources of the SQL Server and Oracle types (MariaDB stands in
-- for their servers): debtors and their facilities. scripts/db.sh loads it into the database
-- `sample`, which the database user may read; sample-source/ holds the same rows as CSV files.
CREATE TABLE `sample`.`Customer` (
    `CIF` VARCHAR(20) NOT NULL,
    `Name` VARCHAR(100) NOT NULL,
    `BirthDate` DATE NULL,
    `City` VARCHAR(50) NULL,
    PRIMARY KEY (`CIF`)
);
CREATE TABLE `sample`.`Account` (
    `AccountNo` VARCHAR(20) NOT NULL,
    `CIF` VARCHAR(20) NOT NULL,
    `Product` VARCHAR(20) NOT NULL,
    `Balance` DECIMAL(18,2) NOT NULL,
    PRIMARY KEY (`AccountNo`)
);
INSERT INTO `sample`.`Customer` VALUES
    ('C0001', 'Ana Putri', '1985-04-12', 'Jakarta'),
    ('C0002', 'Budi Santoso', '1979-11-03', 'Bandung'),
    ('C0003', 'Citra Dewi', '1992-07-25', 'Surabaya');
INSERT INTO `sample`.`Account` VALUES
    ('A1001', 'C0001', 'LOAN', 150000000.00),
    ('A1002', 'C0001', 'CARD', 12500000.00),
    ('A1003', 'C0002', 'LOAN', 320000000.00),
    ('A1004', 'C0003', 'LOAN', 87500000.00);
