-- AutomatizadorMaria (parte 003): despachos que el automatizador valida y oficializa en MARIA, sus filas, archivos subidos,
-- historial, procesos y eventos de los terminales, ventanas de MARIA, perfiles, conversiones de licencia, notificaciones.
-- Las filas de un despacho se ligan por AutomatizadorMaria_DDTID.
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_DDT (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  IEXT VARCHAR(100), IDDT VARCHAR(50), ISTA VARCHAR(20),
  CDDTAGR VARCHAR(20), CDDTBUR VARCHAR(10), CDDTBURDST VARCHAR(10), CDDTCRPZN1 VARCHAR(100),
  CDDTDEVASS VARCHAR(10), CDDTDEVFLE VARCHAR(10), CDDTDEVFOB VARCHAR(10), CDDTFACPAG VARCHAR(10), CDDTINCOTE VARCHAR(10),
  CDDTIVA VARCHAR(10), CDDTPAIDST VARCHAR(10), CDDTPFXTIT VARCHAR(20), CDDTPRD VARCHAR(10),
  LDDTNOMFOD VARCHAR(200), LDDTNOMIOE VARCHAR(200), NDDTIMMIOE VARCHAR(20),
  MDDTASS DOUBLE, MDDTFLE DOUBLE, MDDTFOB DOUBLE,
  EstadoValidacionID INT, EstadoOficializacionID INT, ErrorValidacion TEXT, ErrorOficializacion TEXT,
  ErrorValidacionAceptado BOOLEAN NOT NULL DEFAULT 0, ErrorOficializacionAceptado BOOLEAN NOT NULL DEFAULT 0,
  ValidacionCorrectaAceptada BOOLEAN NOT NULL DEFAULT 0, TipoValidacionID INT, PerfilVentanasMariaID INT, DatosValidos BOOLEAN,
  KEY (CDDTAGR)
);
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_ART (
  ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL,
  NART VARCHAR(10), NARTEXT VARCHAR(10), LISTA VARCHAR(50), CARTPAYORI VARCHAR(10), CARTPAYPRC VARCHAR(10), IESPNCE VARCHAR(30),
  KEY (AutomatizadorMaria_DDTID)
);
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_CPL (
  ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, NART VARCHAR(10), CCPL VARCHAR(50), KEY (AutomatizadorMaria_DDTID)
);
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_SRG (
  ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, NART VARCHAR(10), CSRG VARCHAR(50), KEY (AutomatizadorMaria_DDTID)
);
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_DVD (
  ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, IDVD VARCHAR(50), NART VARCHAR(10),
  CDVDDOC VARCHAR(50), CDVDPRSDOC VARCHAR(50), LDVDREFDOC VARCHAR(200), KEY (AutomatizadorMaria_DDTID)
);
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_IEXTS (
  ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, REF VARCHAR(100), KEY (AutomatizadorMaria_DDTID)
);
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_CCM (
  ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, IDDT VARCHAR(50), NART DOUBLE, CCCM VARCHAR(50),
  MCCM VARCHAR(200), DESARROLLO DOUBLE, CCCMNART VARCHAR(50), KEY (AutomatizadorMaria_DDTID)
);
-- Filas de MARIA que esta parte sólo borra con su despacho.
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_BUL (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_TRC (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_SBT (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_LQA (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_LPP (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_LIT (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_IMP (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_DIB (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_DHA (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_DCN (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_CIB (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
CREATE TABLE IF NOT EXISTS AutomatizadorMaria_TPR (ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, KEY (AutomatizadorMaria_DDTID));
-- Documentos que el proveedor debe presentar, por ítem.
CREATE TABLE IF NOT EXISTS Despacho_Documentos (
  ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, NARTTEXT VARCHAR(10), DOCUMENTO VARCHAR(50),
  DESCRIPT VARCHAR(200), TAG VARCHAR(50), KEY (AutomatizadorMaria_DDTID)
);
CREATE TABLE IF NOT EXISTS ArchivoDespacho (
  ID INT AUTO_INCREMENT PRIMARY KEY, Nombre VARCHAR(255), IEXT VARCHAR(100), Subregimen VARCHAR(20), CuitDespachante VARCHAR(20),
  CuitImpoExpo VARCHAR(20), Aduana VARCHAR(10), Hash CHAR(40), UserId VARCHAR(64), FechaCreado DATETIME NOT NULL,
  AutomatizadorMaria_DDTID INT, Progreso INT, DescripcionProgreso VARCHAR(255), Error TEXT, KEY (UserId), KEY (AutomatizadorMaria_DDTID)
);
-- Estados: EstadoProcesoArchivoDespacho (1 en cola, 2 procesando).
CREATE TABLE IF NOT EXISTS ProcesoArchivoDespacho (
  ID INT AUTO_INCREMENT PRIMARY KEY, ArchivoDespachoID INT NOT NULL, Terminal INT NOT NULL, EstadoProcesoArchivoDespachoID INT NOT NULL,
  KEY (ArchivoDespachoID)
);
CREATE TABLE IF NOT EXISTS ProcesoDespacho (
  ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, Terminal INT NOT NULL,
  FechaInicio DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP, FechaFin DATETIME, KEY (AutomatizadorMaria_DDTID)
);
-- Mensaje: JSON {"Tipo": "Cancelar" | nombre de la ventana VentanaMaria_*, "Ventana": {...}}.
CREATE TABLE IF NOT EXISTS Events (
  ID INT AUTO_INCREMENT PRIMARY KEY, ProcesoID INT NOT NULL, Source INT NOT NULL, Destination INT NOT NULL, Mensaje LONGTEXT NOT NULL,
  Fecha DATETIME NOT NULL, Servido BOOLEAN NOT NULL DEFAULT 0, FechaServido DATETIME, KEY (ProcesoID)
);
CREATE TABLE IF NOT EXISTS VentanaMaria (
  ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT NOT NULL, Hash CHAR(32) NOT NULL, Tipo VARCHAR(100) NOT NULL,
  Contenido LONGTEXT NOT NULL, Fecha DATETIME NOT NULL, KEY (AutomatizadorMaria_DDTID), KEY (Hash)
);
CREATE TABLE IF NOT EXISTS Simstatus (
  Terminal INT PRIMARY KEY, Coordinador_URL VARCHAR(255), Coordinador_SegundosRestantesSesion INT
);
-- AccionID: AccionEnum (1 validando). Progreso: porcentaje como lo informa el automatizador.
CREATE TABLE IF NOT EXISTS HistorialAcciones (
  ID INT AUTO_INCREMENT PRIMARY KEY, AccionID INT NOT NULL, AutomatizadorMaria_DDTID INT NOT NULL, FechaInicio DATETIME NOT NULL,
  FechaFin DATETIME, UserId VARCHAR(64), TipoValidacionID INT, ItemActual INT, Progreso VARCHAR(20) NOT NULL DEFAULT '0',
  DescripcionProgreso VARCHAR(255), KEY (AutomatizadorMaria_DDTID)
);
CREATE TABLE IF NOT EXISTS PerfilVentanasMaria (
  ID INT AUTO_INCREMENT PRIMARY KEY, UserId VARCHAR(64) NOT NULL, Nombre VARCHAR(100) NOT NULL, KEY (UserId)
);
CREATE TABLE IF NOT EXISTS EstadoConversionLicencia (ID INT PRIMARY KEY, Descripcion VARCHAR(100) NOT NULL);
INSERT IGNORE INTO EstadoConversionLicencia VALUES (1, 'Conversión pendiente');
CREATE TABLE IF NOT EXISTS ConversionLicencia (
  ID INT AUTO_INCREMENT PRIMARY KEY, AutomatizadorMaria_DDTID INT, CuitDespachante VARCHAR(20), NroDespacho VARCHAR(50),
  Subregimen VARCHAR(20), EstadoConversionLicenciaID INT NOT NULL, Error TEXT, Progreso INT, DescripcionProgreso VARCHAR(255),
  UserId VARCHAR(64), FechaCreado DATETIME NOT NULL, KEY (CuitDespachante)
);
CREATE TABLE IF NOT EXISTS NotificacionMaria (
  ID INT AUTO_INCREMENT PRIMARY KEY, CuitDespachante VARCHAR(20), CuitImpoExpo VARCHAR(20), Fecha DATETIME NOT NULL,
  Asunto VARCHAR(255), Mensaje TEXT, KEY (CuitDespachante), KEY (CuitImpoExpo)
);
-- Aduanas (DatosGenericosUtils_Estaticos.ObtenerAduanaPorCodigo), por su código de MARIA.
CREATE TABLE IF NOT EXISTS Aduana (Codigo VARCHAR(3) PRIMARY KEY, Nombre VARCHAR(100) NOT NULL);
INSERT IGNORE INTO Aduana VALUES ('001', 'BUENOS AIRES'), ('003', 'BAHIA BLANCA'), ('008', 'CAMPANA'), ('073', 'EZEIZA');
-- Campos de carátula obligatorios por subrégimen (DespachoUtils.ObtenerCamposSubregimen); un campo sin fila no es obligatorio.
CREATE TABLE IF NOT EXISTS CampoSubRegimen (
  Subregimen VARCHAR(20) NOT NULL, Campo VARCHAR(20) NOT NULL, Obligatorio BOOLEAN NOT NULL DEFAULT 1, PRIMARY KEY (Subregimen, Campo)
);
INSERT IGNORE INTO CampoSubRegimen (Subregimen, Campo) VALUES
  ('IC04', 'CDDTAGR'), ('IC04', 'CDDTDEVASS'), ('IC04', 'CDDTDEVFLE'), ('IC04', 'CDDTDEVFOB'), ('IC04', 'CDDTINCOTE'), ('IC04', 'CDDTIVA'),
  ('IC04', 'CDDTPRD'), ('IC04', 'LDDTNOMFOD'), ('IC04', 'MDDTASS'), ('IC04', 'MDDTFLE'), ('IC04', 'MDDTFOB'), ('IC04', 'NDDTIMMIOE'),
  ('EC01', 'CDDTAGR'), ('EC01', 'CDDTDEVFOB'), ('EC01', 'CDDTINCOTE'), ('EC01', 'CDDTPAIDST'), ('EC01', 'LDDTNOMFOD'), ('EC01', 'MDDTFOB'),
  ('EC01', 'NDDTIMMIOE');
