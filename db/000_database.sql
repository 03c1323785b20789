-- The program's database and the account that Web.config names (SERVER, USER, PWD).
CREATE DATABASE IF NOT EXISTS backend CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'backend'@'127.0.0.1' IDENTIFIED BY 'backend';
CREATE USER IF NOT EXISTS 'backend'@'localhost' IDENTIFIED BY 'backend';
GRANT ALL PRIVILEGES ON backend.* TO 'backend'@'127.0.0.1';
GRANT ALL PRIVILEGES ON backend.* TO 'backend'@'localhost';
FLUSH PRIVILEGES;
