-- Stand-in for the program's two MySQL servers: the user and the databases that appsettings.json
-- names. The local database starts empty: the program's schema code creates its tables.
CREATE DATABASE IF NOT EXISTS ixvavia;
CREATE DATABASE IF NOT EXISTS ixvavia_external;

CREATE USER IF NOT EXISTS 'ixvavia'@'localhost' IDENTIFIED BY 'ixvavia';
CREATE USER IF NOT EXISTS 'ixvavia'@'127.0.0.1' IDENTIFIED BY 'ixvavia';
-- Every database whose name starts with ixvavia, so that a test can make its own.
GRANT ALL PRIVILEGES ON `ixvavia%`.* TO 'ixvavia'@'localhost';
GRANT ALL PRIVILEGES ON `ixvavia%`.* TO 'ixvavia'@'127.0.0.1';

-- The publisher's server. Its licence table stays empty: this stand-in grants no licence.
USE ixvavia_external;
CREATE TABLE IF NOT EXISTS license (email VARCHAR(500), IsValide TINYINT(1));
CREATE TABLE IF NOT EXISTS clients (clientName VARCHAR(200), IsDBNeedUpdated TINYINT(1), clientERPVersion VARCHAR(50));
INSERT INTO clients (clientName, IsDBNeedUpdated)
    SELECT 'LorvaTro', 1 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM clients WHERE clientName = 'LorvaTro');
