-- Usuarios del login (LoginUtils): contraseña guardada como SHA1 hexadecimal, proyectos autorizados, despachantes y clientes.
CREATE TABLE IF NOT EXISTS Usuarios (
  UserId VARCHAR(64) NOT NULL PRIMARY KEY,
  UserName VARCHAR(100) NOT NULL UNIQUE,
  PasswordHash VARCHAR(64) NOT NULL,
  Activo BIT NOT NULL DEFAULT 1
);
CREATE TABLE IF NOT EXISTS UsuarioProyectos (
  UserId VARCHAR(64) NOT NULL,
  Proyecto VARCHAR(100) NOT NULL,
  PRIMARY KEY (UserId, Proyecto)
);
CREATE TABLE IF NOT EXISTS UsuarioDespachantes (
  UserId VARCHAR(64) NOT NULL,
  CUIT VARCHAR(11) NOT NULL,
  Nombre VARCHAR(100) NOT NULL,
  PRIMARY KEY (UserId, CUIT)
);
CREATE TABLE IF NOT EXISTS UsuarioClientes (
  UserId VARCHAR(64) NOT NULL,
  NroCliente INT NOT NULL,
  Nombre VARCHAR(100) NOT NULL,
  PRIMARY KEY (UserId, NroCliente)
);
INSERT IGNORE INTO Usuarios (UserId, UserName, PasswordHash) VALUES
  ('u-0001', 'despachante', '2b0255575f79362efecea849bc5b0297ce9f6ccc'),
  ('u-0002', 'operador', '4863aab1c0ac2a4e1ff559e97154f651b359217b'),
  ('u-0003', 'admin', '7110eda4d09e062aa5e4a390b0a572ac0d2c0220');
INSERT IGNORE INTO UsuarioProyectos VALUES
  ('u-0001', 'Privenex.AutomatizadorMaria.Web'), ('u-0001', 'Privenex.AvisodeCargaApiNet'),
  ('u-0002', 'Privenex.AutomatizadorMaria.Web'), ('u-0003', 'Privenex.AutomatizadorMaria.Web');
INSERT IGNORE INTO UsuarioDespachantes VALUES
  ('u-0001', '20000000001', 'Despachante Uno'), ('u-0001', '20123456786', 'Despachante Dos'),
  ('u-0002', '27111111117', 'Despachante Tres');
INSERT IGNORE INTO UsuarioClientes VALUES ('u-0001', 1001, 'Cliente Uno'), ('u-0002', 1002, 'Cliente Dos');
