-- Historico de ratificaciones de despachos en el portal de AFIP (RatificacionDA).
CREATE TABLE IF NOT EXISTS RatificacionDespachoHistorico (
  Generadorid BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FechaRatificacion DATETIME NOT NULL,
  CuitLogin VARCHAR(11) NULL,
  CuitDespa VARCHAR(11) NULL,
  EmpresaCombo VARCHAR(100) NULL,
  TipoAgente VARCHAR(50) NULL,
  Despacho VARCHAR(32) NOT NULL,
  CanalAsignado VARCHAR(20) NULL,
  ResultMessage TEXT NULL,
  ScrapResult VARCHAR(50) NOT NULL,
  KEY IX_RatificacionDespachoHistorico_Despa (CuitDespa, Despacho),
  KEY IX_RatificacionDespachoHistorico_Fecha (CuitDespa, FechaRatificacion)
);

CREATE OR REPLACE PROCEDURE sp_RatificacionDespachoHistorico_Ins(
  IN FechaRatificacion DATETIME, IN CuitLogin VARCHAR(11), IN CuitDespa VARCHAR(11), IN EmpresaCombo VARCHAR(100),
  IN TipoAgente VARCHAR(50), IN Despacho VARCHAR(32), IN CanalAsignado VARCHAR(20), IN ResultMessage TEXT, IN ScrapResult VARCHAR(50))
  INSERT INTO RatificacionDespachoHistorico (FechaRatificacion, CuitLogin, CuitDespa, EmpresaCombo, TipoAgente, Despacho, CanalAsignado, ResultMessage, ScrapResult)
  VALUES (FechaRatificacion, CuitLogin, CuitDespa, EmpresaCombo, TipoAgente, Despacho, CanalAsignado, ResultMessage, ScrapResult);

CREATE OR REPLACE PROCEDURE sp_RatificacionDespachoHistorico(IN CuitDespachante VARCHAR(11), IN Despacho VARCHAR(32))
  SELECT h.Generadorid, h.FechaRatificacion, h.CuitLogin, h.CuitDespa, h.EmpresaCombo, h.TipoAgente, h.Despacho, h.CanalAsignado, h.ResultMessage, h.ScrapResult
  FROM RatificacionDespachoHistorico h
  WHERE h.CuitDespa = CuitDespachante AND h.Despacho = Despacho
  ORDER BY h.FechaRatificacion, h.Generadorid;

CREATE OR REPLACE PROCEDURE sp_RatificacionDespachoHistoricoPorFecha(IN CuitDespachante VARCHAR(11), IN FechaDesde DATETIME, IN FechaHasta DATETIME)
  SELECT h.Generadorid, h.FechaRatificacion, h.CuitLogin, h.CuitDespa, h.EmpresaCombo, h.TipoAgente, h.Despacho, h.CanalAsignado, h.ResultMessage, h.ScrapResult
  FROM RatificacionDespachoHistorico h
  WHERE h.CuitDespa = CuitDespachante AND h.FechaRatificacion >= FechaDesde AND h.FechaRatificacion < FechaHasta
  ORDER BY h.FechaRatificacion, h.Generadorid;
