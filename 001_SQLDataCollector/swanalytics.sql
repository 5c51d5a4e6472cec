-- Database, table and user that DataCollector.exe (src/MainForm.cs) writes its usage rows to.
CREATE DATABASE IF NOT EXISTS swanalytics;

CREATE TABLE IF NOT EXISTS swanalytics.swAnalyticsTable (
    Date DATE,
    Time TIME(6),
    IPaddress VARCHAR(45),
    UsersMacAdd VARCHAR(64),
    WindowsVersion VARCHAR(255),
    AppName VARCHAR(255),
    AppVersion VARCHAR(255),
    Function VARCHAR(255),
    AdditionalData VARCHAR(255),
    LicenseType VARCHAR(255)
);

CREATE USER IF NOT EXISTS 'monitor'@'%' IDENTIFIED BY '<password>';
GRANT INSERT ON swanalytics.swAnalyticsTable TO 'monitor'@'%';
