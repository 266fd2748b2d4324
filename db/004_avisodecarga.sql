-- Avisos de carga, depositos de subcuenta, manifiestos, bultos, notificaciones de cierre de ingreso a deposito y
-- comprobantes (AvisoDeCargaDA, ConsultaManifiestoDA, ConsultaBultosDA, ConsultaConstanciaDA, HerramientasEmailController).
-- Parametros como los @nombres del codigo; dentro de un procedimiento el parametro oculta a la columna: columnas con alias.
CREATE TABLE IF NOT EXISTS VersionesBD (
  Version VARCHAR(20) NOT NULL PRIMARY KEY,
  FechaAplicacion DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
INSERT IGNORE INTO VersionesBD (Version) VALUES ('1.2');

CREATE TABLE IF NOT EXISTS AvisosdeCarga (
  Generadorid BIGINT AUTO_INCREMENT PRIMARY KEY,
  Creadopor INT, Creadoel DATETIME, Modificadopor INT, Modificadoel DATETIME,
  CuitDespachante VARCHAR(255), Despacho VARCHAR(255), FechaAviso DATE, HoraAviso VARCHAR(255),
  Calle VARCHAR(255), NroPuerta VARCHAR(255), Localidad VARCHAR(255), Observacion VARCHAR(1000), Telefono VARCHAR(255),
  Estado VARCHAR(50), CodigoRta VARCHAR(100), FechaConsultaCancelacion DATETIME NULL,
  KEY IX_AvisosdeCarga_Despacho (CuitDespachante, Despacho)
);
CREATE TABLE IF NOT EXISTS AvisosdeCargaNoExitosos (
  Generadorid BIGINT AUTO_INCREMENT PRIMARY KEY,
  Creadopor INT, Creadoel DATETIME, Modificadopor INT, Modificadoel DATETIME,
  CuitDespachante VARCHAR(255), Despacho VARCHAR(255), FechaAviso VARCHAR(255), HoraAviso VARCHAR(255),
  Calle VARCHAR(255), NroPuerta VARCHAR(255), Localidad VARCHAR(255), Observacion VARCHAR(1000), Telefono VARCHAR(255),
  MotivoRechazoAviso VARCHAR(1000), EstadoConsultado VARCHAR(100), FechaAVCConsultada VARCHAR(50),
  IdentificadorAVCConsultado VARCHAR(100), Origen VARCHAR(20)
);
-- Importadores cuya subcuenta se consulta en la corrida programada (Habilitado = 1); las filas las carga el administrador.
CREATE TABLE IF NOT EXISTS DatosConsultaDepositosSCM (
  Generadorid BIGINT AUTO_INCREMENT PRIMARY KEY,
  AduanaConexion VARCHAR(10), AduanaRegistro VARCHAR(10), CuitDespachante VARCHAR(20), CuitImportador VARCHAR(20),
  DepConSaldoPendiente VARCHAR(10), TipoSubcuenta VARCHAR(50), Habilitado INT NOT NULL DEFAULT 1,
  FechaUltimaConsulta DATETIME NULL, DireccionEmail VARCHAR(255)
);
CREATE TABLE IF NOT EXISTS Depositos_SubCuenta (
  Generadorid BIGINT AUTO_INCREMENT PRIMARY KEY,
  Creadopor INT, Creadoel DATETIME, Modificadopor INT, Modificadoel DATETIME,
  AduanaRegistro VARCHAR(10), CuitDespachante VARCHAR(20), CuitImportador VARCHAR(20), DepConSaldoPendiente VARCHAR(10),
  TipoSubcuenta VARCHAR(50), FechaAcreditacion VARCHAR(30), MedioDepositado VARCHAR(100), NumeroDeposito VARCHAR(100),
  Importe VARCHAR(50), Saldo VARCHAR(50), FechaEnvioNotificacion DATETIME NULL,
  KEY IX_Depositos_SubCuenta_Nro (NumeroDeposito, CuitImportador)
);
CREATE TABLE IF NOT EXISTS ConsultaManifiesto (
  Generadorid BIGINT AUTO_INCREMENT PRIMARY KEY,
  FechaConsulta DATETIME, Puerto VARCHAR(50), Traslados VARCHAR(50), Fraccionado VARCHAR(50), Consolidado VARCHAR(50),
  Cancelado VARCHAR(50), xxxxx VARCHAR(255), NombreAgenteTranspore VARCHAR(255), EstadoManifiesto VARCHAR(50),
  DocumentoTransporte VARCHAR(100), CierreIngresoDeposito VARCHAR(10), TipoEmbalaje VARCHAR(50), Bandera VARCHAR(50),
  Via VARCHAR(50), FechaArribo VARCHAR(30), NombreTranspore VARCHAR(255), CuitAgenteTransporte VARCHAR(20),
  Marca VARCHAR(255), Manifiesto VARCHAR(50), Deposito VARCHAR(50), Aduana VARCHAR(10)
);
CREATE TABLE IF NOT EXISTS NotificacionCierreIngresoDeposito (
  Generadorid BIGINT AUTO_INCREMENT PRIMARY KEY,
  CuitDespachante VARCHAR(20), Puerto VARCHAR(50), DocumentoTransporte VARCHAR(100), Aduana VARCHAR(10),
  Manifiesto VARCHAR(50), Estado INT, email VARCHAR(255), FechaAlta DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  FechaCierreIngresoDeposito DATETIME NULL,
  KEY IX_NotificacionCID_Clave (DocumentoTransporte, Aduana, Manifiesto)
);
CREATE TABLE IF NOT EXISTS ConsultaBultos (
  Generadorid BIGINT AUTO_INCREMENT PRIMARY KEY,
  Manifiesto VARCHAR(50), Puerto VARCHAR(50), DocumentoTransporte VARCHAR(100), Aduana VARCHAR(10), FechaConsulta DATETIME,
  Exito BOOLEAN, CodError VARCHAR(50), Msg VARCHAR(1000), CodigoEmbalaje VARCHAR(50), CantidadTotal VARCHAR(50),
  CantidadParcial VARCHAR(50), PesoVolumen VARCHAR(50), UnidadDeMedida VARCHAR(50), NroDeBulto VARCHAR(50),
  CantidadAAfectar VARCHAR(50), TipoEmbalaje VARCHAR(50), CantSobFaltantes VARCHAR(50), PesoVolumenManif VARCHAR(50)
);
-- Comprobantes obtenidos de AFIP por el scrap (conexion CadenaConeccionSVMC).
CREATE TABLE IF NOT EXISTS AfipScrap_Comprobantes (
  GeneradorId INT AUTO_INCREMENT PRIMARY KEY,
  IdConsulta DECIMAL(18,0), CuitConsulta DECIMAL(11,0), Fecha VARCHAR(20), Tipo INT, N1 VARCHAR(100), PuntoVenta INT,
  NumeroDesde INT, NumeroHasta INT, N2 VARCHAR(100), N3 VARCHAR(100), CodigoAutorizacion VARCHAR(20), N4 VARCHAR(100),
  TipoDocumentoEmisor INT, NumeroDocumentoEmisor BIGINT, DenominacionReceptor VARCHAR(255), TipoCambio INT,
  Moneda VARCHAR(10), ImporteNetoGravado DECIMAL(18,2), N5 VARCHAR(100), ImporteNetoNoGravado DECIMAL(18,2),
  N6 VARCHAR(100), ImporteExento DECIMAL(18,2), N7 VARCHAR(100), OtrosTributos DECIMAL(18,2), N8 VARCHAR(100),
  ImporteIVA DECIMAL(18,2), N9 VARCHAR(100), ImporteOp DECIMAL(18,2), N10 VARCHAR(100),
  KEY IX_AfipScrap_Comprobantes_Cuit (CuitConsulta)
);

DELIMITER //

CREATE OR REPLACE PROCEDURE VersionBD()
BEGIN
  SELECT v.Version FROM VersionesBD v ORDER BY v.FechaAplicacion DESC, v.Version DESC LIMIT 1;
END //

-- ---------------------------------------------------------------- avisos de carga
CREATE OR REPLACE PROCEDURE sp_AvisosdeCarga_Ins(OUT Control VARCHAR(255), OUT Generadorid DECIMAL(18,0),
  IN Creadopor INT, IN Creadoel DATETIME, IN Modificadopor INT, IN Modificadoel DATETIME,
  IN CuitDespachante VARCHAR(255), IN Despacho VARCHAR(255), IN FechaAviso VARCHAR(255), IN HoraAviso VARCHAR(255),
  IN Calle VARCHAR(255), IN NroPuerta VARCHAR(255), IN Localidad VARCHAR(255), IN Observacion VARCHAR(1000),
  IN Telefono VARCHAR(255), IN Estado VARCHAR(50), IN CodigoRta VARCHAR(100))
BEGIN
  -- FechaAviso llega como texto dd/MM/yyyy (o yyyy-MM-dd); una fecha ilegible queda NULL.
  DECLARE vFecha DATE;
  DECLARE CONTINUE HANDLER FOR 1292, 1411 SET vFecha = NULL;
  SET vFecha = STR_TO_DATE(FechaAviso, '%d/%m/%Y');
  IF vFecha IS NULL THEN SET vFecha = STR_TO_DATE(FechaAviso, '%Y-%m-%d'); END IF;
  INSERT INTO AvisosdeCarga (Creadopor, Creadoel, Modificadopor, Modificadoel, CuitDespachante, Despacho, FechaAviso,
    HoraAviso, Calle, NroPuerta, Localidad, Observacion, Telefono, Estado, CodigoRta)
  VALUES (Creadopor, Creadoel, Modificadopor, Modificadoel, CuitDespachante, Despacho, vFecha,
    HoraAviso, Calle, NroPuerta, Localidad, Observacion, Telefono, Estado, CodigoRta);
  SET Generadorid = LAST_INSERT_ID(), Control = 'OK';
END //

CREATE OR REPLACE PROCEDURE sp_AvisosdeCargaNoExitosos_Ins(OUT Control VARCHAR(255), OUT Generadorid DECIMAL(18,0),
  IN Creadopor INT, IN Creadoel DATETIME, IN Modificadopor INT, IN Modificadoel DATETIME,
  IN CuitDespachante VARCHAR(255), IN Despacho VARCHAR(255), IN FechaAviso VARCHAR(255), IN HoraAviso VARCHAR(255),
  IN Calle VARCHAR(255), IN NroPuerta VARCHAR(255), IN Localidad VARCHAR(255), IN Observacion VARCHAR(1000),
  IN Telefono VARCHAR(255), IN MotivoRechazoAviso VARCHAR(1000), IN EstadoConsultado VARCHAR(100),
  IN FechaAVCConsultada VARCHAR(50), IN IdentificadorAVCConsultado VARCHAR(100), IN Origen VARCHAR(20))
BEGIN
  INSERT INTO AvisosdeCargaNoExitosos (Creadopor, Creadoel, Modificadopor, Modificadoel, CuitDespachante, Despacho,
    FechaAviso, HoraAviso, Calle, NroPuerta, Localidad, Observacion, Telefono, MotivoRechazoAviso, EstadoConsultado,
    FechaAVCConsultada, IdentificadorAVCConsultado, Origen)
  VALUES (Creadopor, Creadoel, Modificadopor, Modificadoel, CuitDespachante, Despacho,
    FechaAviso, HoraAviso, Calle, NroPuerta, Localidad, Observacion, Telefono,
    MotivoRechazoAviso, EstadoConsultado, FechaAVCConsultada, IdentificadorAVCConsultado, Origen);
  SET Generadorid = LAST_INSERT_ID(), Control = 'OK';
END //

-- Marca como cancelados (despacho CANC en MARIA) los avisos del despacho; FechaCancelacion llega yyyyMMdd.
CREATE OR REPLACE PROCEDURE sp_ActualizarFechaCancelacionAvisodeCarga_Upd(OUT Control VARCHAR(255),
  IN Despacho VARCHAR(255), IN FechaCancelacion VARCHAR(20))
BEGIN
  UPDATE AvisosdeCarga a SET a.FechaConsultaCancelacion = STR_TO_DATE(FechaCancelacion, '%Y%m%d'), a.Modificadoel = NOW()
   WHERE a.Despacho = Despacho AND a.FechaConsultaCancelacion IS NULL;
  SET Control = IF(ROW_COUNT() > 0, 'OK', 'Sin avisos a actualizar');
END //

-- Ultimo aviso de cada despacho, sin cancelar, cuyo vencimiento aproximado (24 h desde la fecha y hora del aviso)
-- cae dentro de las proximas 3 horas o ya paso. La corrida programada lo reenvia (minimo 130 minutos adelante).
CREATE OR REPLACE PROCEDURE sp_AvisosdeCargaAVencer()
BEGIN
  SELECT v.* FROM (
    SELECT a.CuitDespachante AS cuitdespachante, a.Despacho AS despacho, a.FechaAviso, a.HoraAviso, a.Calle, a.NroPuerta,
           a.Localidad, a.Observacion, a.Telefono, a.CodigoRta,
           CAST(TIMESTAMP(a.FechaAviso, a.HoraAviso) + INTERVAL 24 HOUR AS DATETIME) AS FechaVtoAprox,
           TIMESTAMPDIFF(MINUTE, NOW(), TIMESTAMP(a.FechaAviso, a.HoraAviso) + INTERVAL 24 HOUR) AS MinutosAlVencimientoAprox,
           SUBSTRING(a.Despacho, 3, 3) AS Aduana
      FROM AvisosdeCarga a
     WHERE a.FechaConsultaCancelacion IS NULL
       AND a.Generadorid = (SELECT MAX(b.Generadorid) FROM AvisosdeCarga b
                             WHERE b.CuitDespachante = a.CuitDespachante AND b.Despacho = a.Despacho)) v
   WHERE v.MinutosAlVencimientoAprox <= 180
   ORDER BY v.FechaVtoAprox;
END //

CREATE OR REPLACE PROCEDURE sp_AvisosdeCargaHistorico(IN CuitDespachante VARCHAR(255), IN Despacho VARCHAR(255))
BEGIN
  SELECT a.CuitDespachante, a.Despacho AS despacho, a.FechaAviso, a.HoraAviso, a.Calle, a.NroPuerta, a.Localidad,
         a.Observacion, a.Telefono, a.CodigoRta, a.Estado, a.FechaConsultaCancelacion
    FROM AvisosdeCarga a
   WHERE a.CuitDespachante = CuitDespachante AND a.Despacho = Despacho
   ORDER BY a.Generadorid DESC;
END //

-- Ultimo aviso de cada despacho del despachante que no fue cancelado (la corrida programada lo mantiene vigente).
CREATE OR REPLACE PROCEDURE sp_AvisosdeCargaActivos(IN CuitDespachante VARCHAR(255))
BEGIN
  SELECT a.CuitDespachante, a.Despacho AS despacho, a.FechaAviso, a.HoraAviso, a.Calle, a.NroPuerta, a.Localidad,
         a.Observacion, a.Telefono, a.CodigoRta, a.Estado, a.FechaConsultaCancelacion
    FROM AvisosdeCarga a
   WHERE a.CuitDespachante = CuitDespachante AND a.FechaConsultaCancelacion IS NULL
     AND a.Generadorid = (SELECT MAX(b.Generadorid) FROM AvisosdeCarga b
                           WHERE b.CuitDespachante = a.CuitDespachante AND b.Despacho = a.Despacho)
   ORDER BY a.FechaAviso DESC, a.HoraAviso DESC;
END //

-- Avisos enviados en las ultimas 24 horas.
CREATE OR REPLACE PROCEDURE sp_AvisosdeRecientementeRealizados()
BEGIN
  SELECT a.CuitDespachante, a.Despacho AS despacho, a.FechaAviso, a.HoraAviso, a.Calle, a.NroPuerta, a.Localidad,
         a.Observacion, a.Telefono, a.CodigoRta, a.Estado, a.FechaConsultaCancelacion
    FROM AvisosdeCarga a
   WHERE a.Creadoel >= NOW() - INTERVAL 24 HOUR
   ORDER BY a.Creadoel DESC, a.Generadorid DESC;
END //

-- Para el correo: el codigo arma la tabla con los nombres de columna como encabezados y los valores codificados.
CREATE OR REPLACE PROCEDURE sp_AvisosdeRecientementeRealizados_HTML()
BEGIN
  SELECT a.CuitDespachante AS `Cuit Despachante`, a.Despacho AS `Despacho`,
         DATE_FORMAT(a.FechaAviso, '%d/%m/%Y') AS `Fecha Aviso`, a.HoraAviso AS `Hora Aviso`, a.Calle AS `Calle`,
         a.NroPuerta AS `Nro Puerta`, a.Localidad AS `Localidad`, a.Telefono AS `Telefono`,
         a.CodigoRta AS `Codigo Rta`, a.Estado AS `Estado`
    FROM AvisosdeCarga a
   WHERE a.Creadoel >= NOW() - INTERVAL 24 HOUR
   ORDER BY a.Creadoel DESC, a.Generadorid DESC;
END //

-- ---------------------------------------------------------------- depositos de subcuenta (SIM)
CREATE OR REPLACE PROCEDURE sp_DatosConsultaDepositosSCM_Activos()
BEGIN
  SELECT c.Generadorid, c.AduanaConexion, c.AduanaRegistro, c.CuitDespachante, c.CuitImportador, c.DepConSaldoPendiente,
         c.TipoSubcuenta, c.Habilitado, c.FechaUltimaConsulta, c.DireccionEmail
    FROM DatosConsultaDepositosSCM c
   WHERE c.Habilitado = 1
   ORDER BY c.Generadorid;
END //

CREATE OR REPLACE PROCEDURE sp_ActualizarFechaUltimaConsulta_DatosConsultaDepositosSCM_Upd(OUT Control VARCHAR(255),
  IN Generadorid BIGINT, IN FechaUltimaConsulta DATETIME)
BEGIN
  UPDATE DatosConsultaDepositosSCM c SET c.FechaUltimaConsulta = FechaUltimaConsulta WHERE c.Generadorid = Generadorid;
  SET Control = IF(ROW_COUNT() > 0, 'OK', 'No existe');
END //

-- Un deposito ya registrado y notificado devuelve Generadorid 0 (no se vuelve a enviar el correo); uno registrado
-- sin notificar devuelve su id para reintentar el envio; uno nuevo se inserta.
CREATE OR REPLACE PROCEDURE SP_Depositos_SubCuenta_Ins(OUT Control VARCHAR(255), OUT Generadorid DECIMAL(18,0),
  IN Creadopor INT, IN Creadoel DATETIME, IN Modificadopor INT, IN Modificadoel DATETIME,
  IN AduanaRegistro VARCHAR(10), IN CuitDespachante VARCHAR(20), IN CuitImportador VARCHAR(20),
  IN DepConSaldoPendiente VARCHAR(10), IN TipoSubcuenta VARCHAR(50), IN FechaAcreditacion VARCHAR(30),
  IN MedioDepositado VARCHAR(100), IN NumeroDeposito VARCHAR(100), IN Importe VARCHAR(50), IN Saldo VARCHAR(50))
BEGIN
  DECLARE vId BIGINT;
  SET vId = (SELECT d.Generadorid FROM Depositos_SubCuenta d
              WHERE d.NumeroDeposito = NumeroDeposito AND d.CuitImportador <=> CuitImportador
                AND d.CuitDespachante <=> CuitDespachante AND d.AduanaRegistro <=> AduanaRegistro LIMIT 1);
  IF vId IS NULL THEN
    INSERT INTO Depositos_SubCuenta (Creadopor, Creadoel, Modificadopor, Modificadoel, AduanaRegistro, CuitDespachante,
      CuitImportador, DepConSaldoPendiente, TipoSubcuenta, FechaAcreditacion, MedioDepositado, NumeroDeposito, Importe, Saldo)
    VALUES (Creadopor, Creadoel, Modificadopor, Modificadoel, AduanaRegistro, CuitDespachante,
      CuitImportador, DepConSaldoPendiente, TipoSubcuenta, FechaAcreditacion, MedioDepositado, NumeroDeposito, Importe, Saldo);
    SET Generadorid = LAST_INSERT_ID(), Control = 'OK';
  ELSEIF (SELECT d.FechaEnvioNotificacion FROM Depositos_SubCuenta d WHERE d.Generadorid = vId) IS NULL THEN
    UPDATE Depositos_SubCuenta d SET d.Saldo = Saldo, d.Modificadopor = Modificadopor, d.Modificadoel = Modificadoel
     WHERE d.Generadorid = vId;
    SET Generadorid = vId, Control = 'Deposito pendiente de notificacion';
  ELSE
    SET Generadorid = 0, Control = 'Deposito ya notificado';
  END IF;
END //

CREATE OR REPLACE PROCEDURE sp_ActualizarFechaEnvioEmail_Depositos_SubCuenta_Upd(OUT Control VARCHAR(255),
  IN Generadorid BIGINT, IN FechaEnvioNotificacion DATETIME)
BEGIN
  UPDATE Depositos_SubCuenta d SET d.FechaEnvioNotificacion = FechaEnvioNotificacion WHERE d.Generadorid = Generadorid;
  SET Control = IF(ROW_COUNT() > 0, 'OK', 'No existe');
END //

-- El codigo envia Generadorid como texto.
CREATE OR REPLACE PROCEDURE sp_NotificacionDepositoSCM_HTML(IN NumeroDeposito VARCHAR(100), IN Generadorid VARCHAR(20))
BEGIN
  SELECT d.AduanaRegistro AS `Aduana Registro`, d.CuitDespachante AS `Cuit Despachante`,
         d.CuitImportador AS `Cuit Importador`, d.TipoSubcuenta AS `Tipo Subcuenta`,
         d.NumeroDeposito AS `Numero Deposito`, d.FechaAcreditacion AS `Fecha Acreditacion`,
         d.MedioDepositado AS `Medio Depositado`, d.Importe AS `Importe`, d.Saldo AS `Saldo`
    FROM Depositos_SubCuenta d
   WHERE d.Generadorid = Generadorid AND d.NumeroDeposito = NumeroDeposito;
END //

-- ---------------------------------------------------------------- manifiestos y bultos
CREATE OR REPLACE PROCEDURE sp_ConsultaManifiesto_Ins(OUT Control VARCHAR(255), OUT Generadorid DECIMAL(18,0),
  IN FechaConsulta DATETIME, IN Puerto VARCHAR(50), IN Traslados VARCHAR(50), IN Fraccionado VARCHAR(50),
  IN Consolidado VARCHAR(50), IN Cancelado VARCHAR(50), IN xxxxx VARCHAR(255), IN NombreAgenteTranspore VARCHAR(255),
  IN EstadoManifiesto VARCHAR(50), IN DocumentoTransporte VARCHAR(100), IN CierreIngresoDeposito VARCHAR(10),
  IN TipoEmbalaje VARCHAR(50), IN Bandera VARCHAR(50), IN Via VARCHAR(50), IN FechaArribo VARCHAR(30),
  IN NombreTranspore VARCHAR(255), IN CuitAgenteTransporte VARCHAR(20), IN Marca VARCHAR(255), IN Manifiesto VARCHAR(50),
  IN Deposito VARCHAR(50), IN Aduana VARCHAR(10))
BEGIN
  INSERT INTO ConsultaManifiesto (FechaConsulta, Puerto, Traslados, Fraccionado, Consolidado, Cancelado, xxxxx,
    NombreAgenteTranspore, EstadoManifiesto, DocumentoTransporte, CierreIngresoDeposito, TipoEmbalaje, Bandera, Via,
    FechaArribo, NombreTranspore, CuitAgenteTransporte, Marca, Manifiesto, Deposito, Aduana)
  VALUES (FechaConsulta, Puerto, Traslados, Fraccionado, Consolidado, Cancelado, xxxxx,
    NombreAgenteTranspore, EstadoManifiesto, DocumentoTransporte, CierreIngresoDeposito, TipoEmbalaje, Bandera, Via,
    FechaArribo, NombreTranspore, CuitAgenteTransporte, Marca, Manifiesto, Deposito, Aduana);
  SET Generadorid = LAST_INSERT_ID(), Control = 'OK';
END //

CREATE OR REPLACE PROCEDURE sp_ConsultaBultos_Ins(OUT Control VARCHAR(255), OUT Generadorid DECIMAL(18,0),
  IN Manifiesto VARCHAR(50), IN Puerto VARCHAR(50), IN DocumentoTransporte VARCHAR(100), IN Aduana VARCHAR(10),
  IN FechaConsulta DATETIME, IN Exito BOOLEAN, IN CodError VARCHAR(50), IN Msg VARCHAR(1000),
  IN CodigoEmbalaje VARCHAR(50), IN CantidadTotal VARCHAR(50), IN CantidadParcial VARCHAR(50), IN PesoVolumen VARCHAR(50),
  IN UnidadDeMedida VARCHAR(50), IN NroDeBulto VARCHAR(50), IN CantidadAAfectar VARCHAR(50), IN TipoEmbalaje VARCHAR(50),
  IN CantSobFaltantes VARCHAR(50), IN PesoVolumenManif VARCHAR(50))
BEGIN
  INSERT INTO ConsultaBultos (Manifiesto, Puerto, DocumentoTransporte, Aduana, FechaConsulta, Exito, CodError, Msg,
    CodigoEmbalaje, CantidadTotal, CantidadParcial, PesoVolumen, UnidadDeMedida, NroDeBulto, CantidadAAfectar,
    TipoEmbalaje, CantSobFaltantes, PesoVolumenManif)
  VALUES (Manifiesto, Puerto, DocumentoTransporte, Aduana, FechaConsulta, Exito, CodError, Msg,
    CodigoEmbalaje, CantidadTotal, CantidadParcial, PesoVolumen, UnidadDeMedida, NroDeBulto, CantidadAAfectar,
    TipoEmbalaje, CantSobFaltantes, PesoVolumenManif);
  SET Generadorid = LAST_INSERT_ID(), Control = 'OK';
END //

-- ---------------------------------------------------------------- notificaciones de cierre de ingreso a deposito
CREATE OR REPLACE PROCEDURE sp_NotificacionCierreIngresoDeposito_Ins(OUT Control VARCHAR(255), OUT Generadorid DECIMAL(18,0),
  IN CuitDespachante VARCHAR(20), IN Puerto VARCHAR(50), IN DocumentoTransporte VARCHAR(100), IN Aduana VARCHAR(10),
  IN Manifiesto VARCHAR(50), IN Estado INT, IN email VARCHAR(255))
BEGIN
  INSERT INTO NotificacionCierreIngresoDeposito (CuitDespachante, Puerto, DocumentoTransporte, Aduana, Manifiesto, Estado, email)
  VALUES (CuitDespachante, Puerto, DocumentoTransporte, Aduana, Manifiesto, Estado, email);
  SET Generadorid = LAST_INSERT_ID(), Control = 'OK';
END //

CREATE OR REPLACE PROCEDURE sp_NotificacionCierreIngresoDeposito_Del(OUT Control VARCHAR(255), IN Generadorid INT)
BEGIN
  DELETE n FROM NotificacionCierreIngresoDeposito n WHERE n.Generadorid = Generadorid;
  SET Control = IF(ROW_COUNT() > 0, 'OK', 'No existe');
END //

-- Pendientes: activas (Estado 1) cuyo cierre de ingreso a deposito aun no se registro.
CREATE OR REPLACE PROCEDURE sp_CargarNotificacionesCierreIngresoDepositoPendientes()
BEGIN
  SELECT n.CuitDespachante AS cuitdespachante, n.Aduana, n.Puerto, n.DocumentoTransporte, n.Manifiesto, n.email
    FROM NotificacionCierreIngresoDeposito n
   WHERE n.Estado = 1 AND n.FechaCierreIngresoDeposito IS NULL
   ORDER BY n.Generadorid;
END //

CREATE OR REPLACE PROCEDURE sp_CargarNotificacionesCierreIngresoDepositoTodas()
BEGIN
  SELECT n.Generadorid AS generadorid, n.CuitDespachante AS cuitdespachante, n.Aduana, n.Puerto, n.DocumentoTransporte,
         n.Manifiesto, n.email, n.Estado, n.FechaCierreIngresoDeposito
    FROM NotificacionCierreIngresoDeposito n
   ORDER BY n.Generadorid;
END //

CREATE OR REPLACE PROCEDURE sp_ActualizarFechaCierreIngresoDeposito_Upd(OUT Control VARCHAR(255),
  IN DocumentoTransporte VARCHAR(100), IN Aduana VARCHAR(10), IN Manifiesto VARCHAR(50), IN FechaCierreIngresoDeposito DATETIME)
BEGIN
  UPDATE NotificacionCierreIngresoDeposito n SET n.FechaCierreIngresoDeposito = FechaCierreIngresoDeposito
   WHERE n.DocumentoTransporte = DocumentoTransporte AND n.Aduana = Aduana AND n.Manifiesto = Manifiesto
     AND n.FechaCierreIngresoDeposito IS NULL;
  SET Control = IF(ROW_COUNT() > 0, 'OK', 'Sin notificaciones pendientes');
END //

CREATE OR REPLACE PROCEDURE sp_NotificacionCierreIngresoDeposito_HTML(IN DocumentoTransporte VARCHAR(100),
  IN Aduana VARCHAR(10), IN Manifiesto VARCHAR(50))
BEGIN
  SELECT DISTINCT n.Aduana AS `Aduana`, n.Puerto AS `Puerto`, n.DocumentoTransporte AS `Documento Transporte`,
         n.Manifiesto AS `Manifiesto`, 'S' AS `Cierre Ingreso Deposito`,
         DATE_FORMAT(n.FechaCierreIngresoDeposito, '%d/%m/%Y %H:%i') AS `Fecha Cierre Ingreso Deposito`
    FROM NotificacionCierreIngresoDeposito n
   WHERE n.DocumentoTransporte = DocumentoTransporte AND n.Aduana = Aduana AND n.Manifiesto = Manifiesto
     AND n.FechaCierreIngresoDeposito IS NOT NULL;
END //

-- ---------------------------------------------------------------- comprobantes (SVMC)
CREATE OR REPLACE PROCEDURE sp_Load_AfipScrap_Comprobantes_By_Cuit(IN CuitConsulta BIGINT)
BEGIN
  SELECT c.GeneradorId, c.IdConsulta, c.CuitConsulta, c.Fecha, c.Tipo, c.N1, c.PuntoVenta, c.NumeroDesde, c.NumeroHasta,
         c.N2, c.N3, c.CodigoAutorizacion, c.N4, c.TipoDocumentoEmisor, c.NumeroDocumentoEmisor, c.DenominacionReceptor,
         c.TipoCambio, c.Moneda, c.ImporteNetoGravado, c.N5, c.ImporteNetoNoGravado, c.N6, c.ImporteExento, c.N7,
         c.OtrosTributos, c.N8, c.ImporteIVA, c.N9, c.ImporteOp, c.N10
    FROM AfipScrap_Comprobantes c
   WHERE c.CuitConsulta = CuitConsulta
   ORDER BY c.GeneradorId;
END //

DELIMITER ;
