-- Schema of the prodcepdi database: the tables the prodcepdiEntities model maps.
CREATE TABLE IF NOT EXISTS cancelacionregistros (
  idregistro INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcliente INT NULL,
  fecharegistro DATETIME NULL,
  rfcemisor VARCHAR(13) NULL,
  rfcreceptor VARCHAR(13) NULL,
  uuid VARCHAR(36) NULL,
  total VARCHAR(30) NULL,
  status TINYINT NULL,
  fechacambio DATETIME NULL,
  intentos TINYINT NULL,
  identificador VARCHAR(250) NULL
);

CREATE TABLE IF NOT EXISTS timbres (
  idtimbre INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  uuid VARCHAR(36) NULL,
  serie VARCHAR(25) NULL,
  rfcemisor VARCHAR(13) NULL,
  rfcreceptor VARCHAR(13) NULL,
  total DECIMAL(18,2) NULL
);

CREATE TABLE IF NOT EXISTS dic_immex_jalrero (
  iddic INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  razonsocial VARCHAR(250) NULL,
  immex VARCHAR(50) NULL
);
