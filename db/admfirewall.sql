-- The databases that UsuariosDAO reads and writes, and the user its connection strings name.
-- Can be loaded again over an existing one: mysql -u root < db/admfirewall.sql

CREATE DATABASE IF NOT EXISTS admfirewall;
CREATE DATABASE IF NOT EXISTS postfix;

-- senha is AES_ENCRYPT(password, CONCAT(usuarioID, '|', usuario)); validade is issued by the server side.
CREATE TABLE IF NOT EXISTS admfirewall.usuarios (
	usuarioID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	usuario VARCHAR(64) NOT NULL UNIQUE,
	senha BLOB,
	validade BLOB
);

CREATE TABLE IF NOT EXISTS admfirewall.usuarios_dados (
	usuarioID INT NOT NULL PRIMARY KEY,
	primeiro_nome VARCHAR(64) NOT NULL,
	ultimo_nome VARCHAR(64) NOT NULL
);

CREATE TABLE IF NOT EXISTS admfirewall.usuarios_online (
	usuarioID INT NOT NULL PRIMARY KEY,
	data DATETIME
);

CREATE TABLE IF NOT EXISTS admfirewall.logos (
	imagem VARCHAR(255) NOT NULL,
	sel TINYINT NOT NULL DEFAULT 0
);

-- senha is ENCRYPT(password), as the mail server checks it.
CREATE TABLE IF NOT EXISTS postfix.emails (
	usuarioID INT NOT NULL PRIMARY KEY,
	senha VARCHAR(255)
);

CREATE USER IF NOT EXISTS 'admfirewall'@'localhost' IDENTIFIED BY 'CHANGE_ME';
GRANT SELECT, UPDATE ON admfirewall.* TO 'admfirewall'@'localhost';
GRANT SELECT, UPDATE ON postfix.emails TO 'admfirewall'@'localhost';
