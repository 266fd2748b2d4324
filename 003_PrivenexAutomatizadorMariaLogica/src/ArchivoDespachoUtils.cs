/*
 * Validates an uploaded dispatch text file given as Base64, stores a record for it and writes its
 * bytes to a configured folder, returning the new ID or coded errors. ProcesarArchivoDespacho
 * first calls LlenarConTxt to pull five key=value fields from the text. It then checks the IEXT
 * field and whether the user may act for the CUIT read from the file. Only after the database
 * insert succeeds is the file written, and a failed write removes the inserted record again.
 */
using Privenex.AutomatizadorMaria.Datos.DA;
using Privenex.AutomatizadorMaria.Logica;
using Privenex.AutomatizadorMaria.Modelo.Auxiliar;
using Privenex.AutomatizadorMaria.Modelo.Model;
using Privenex.Utilidades.General;
using Privenex.Utilidades.General.Entidades.Login;
using Privenex.Utilidades.General.Entidades.WebService;
using Privenex.Utilidades.General.Entidades.WebService.Enums;
using System;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Privenex.AutomatizadorMaria.Logica
{
    public static class ArchivoDespachoUtils
    {
        /// <summary>
        /// Reports problems in the result's Errores list, not by throwing. Code 6 means a wrong
        /// extension, 1 a blank IEXT, 2 a CUIT outside the user's Despachantes and 5 any exception.
        /// </summary>
        public static ResultadoProcesamientoArchivoDespacho ProcesarArchivoDespacho(string ArchivoBase64, UtilidadesUsuario Usuario, string NombreArchivo)
        {
            ResultadoProcesamientoArchivoDespacho RetVal = new ResultadoProcesamientoArchivoDespacho();
            RetVal.NombreArchivo = NombreArchivo;
            try
            {

                ArchivoDespacho ArchivoDespacho = new ArchivoDespacho();
                // An empty name skips the extension test. The comparison ignores case and
                // surrounding spaces, so "a.Txt" passes. A null name makes Path.GetExtension
                // return null, so Trim throws and the outer catch reports code 5.
                if (Path.GetExtension(NombreArchivo).Trim().ToUpper() == ".TXT" || NombreArchivo == "")
                {
                    ArchivoDespacho = LlenarConTxt(ArchivoBase64, ArchivoDespacho);

                    bool Continuar = true;
                    // The IEXT and CUIT checks both run even when the first fails, so one file can
                    // get errors 1 and 2 together.
                    if (ArchivoDespacho.IEXT == null || ArchivoDespacho.IEXT.Trim() == "")
                    {
                        ErrorResultadoProcesamientoArchivoDespacho Error = new ErrorResultadoProcesamientoArchivoDespacho();
                        Error.Codigo = 1;
                        Error.Descripcion = "Debe completar el campo IEXT";
                        RetVal.Errores.Add(Error);
                        Continuar = false;
                    }                    

                    // The user's CUIT values are trimmed here, and LlenarConTxt has already
                    // trimmed the file's value. If the file had no CDDTAGR line, CuitDespachante
                    // stays null, nothing matches and error 2 is added.
                    if (!Usuario.Despachantes.Any(D => D.CUIT.Trim() == ArchivoDespacho.CuitDespachante))
                    {
                        ErrorResultadoProcesamientoArchivoDespacho Error = new ErrorResultadoProcesamientoArchivoDespacho();
                        Error.Codigo = 2;
                        Error.Descripcion = "Su usuario no tiene permisos para cargar despachos de este despachante. CUIT: " + ArchivoDespacho.CuitDespachante;
                        RetVal.Errores.Add(Error);
                        Continuar = false;
                    }

                    if (Continuar)
                    {
                        if (NombreArchivo != null)
                        {
                            ArchivoDespacho.Nombre = NombreArchivo;
                        }
                        else
                        {
                            // Reached only when the name is null. A null name has already thrown
                            // at the extension check, so with this flow the name is always the one
                            // supplied.
                            ArchivoDespacho.Nombre = ArchivoDespacho.IEXT;
                        }                        
                        ArchivoDespacho.FechaCreado = DateTime.Now;
                        ArchivoDespacho.UserId = Usuario.UserId;
                        Byte[] ArchivoBytes = ConversionUtils.ConvertirDeBase64ABytes(ArchivoBase64);
                        // The SHA1 hash is taken over the decoded raw bytes, the same bytes that
                        // are later written to disk.
                        ArchivoDespacho.Hash = SeguridadUtils.ObtenerHashString(ArchivoBytes, MetodoHashEnum.SHA1);
                        
                        int resultadoInsert = ArchivoDespachoDA.Insertar(ArchivoDespacho);

                        // A zero return skips writing the file, yet ArchivoID is still set to 0
                        // and no error is added.
                        if (resultadoInsert != 0)
                        {
                            try
                            {
                                string RutaArchivos = ConfiguracionUtils.ObtenerValor("RutaArchivos", null, true);
                                string Test = ConfigurationManager.AppSettings["Test"];
                                // When the configured folder is not reachable locally, the drive
                                // prefix is rewritten to an administrative share chosen by the Test
                                // setting. A missing Test setting throws here, after the insert.
                                if (!Directory.Exists(RutaArchivos))
                                {
                                    if (Test.Trim() == "1")
                                    {
                                        RutaArchivos = RutaArchivos.Replace("C:\\", @"\\192.168.2.91\c$\");
                                    }
                                    else
                                    {
                                        RutaArchivos = RutaArchivos.Replace("C:\\", @"\\192.168.2.87\c$\");
                                    }
                                }
                                // The file is named after the new record ID, so ID 42 becomes
                                // "42.txt". The ID is appended to the folder path directly, so
                                // that path must already end with a separator.
                                File.WriteAllBytes(RutaArchivos + resultadoInsert.ToString() + ".txt", ArchivoBytes);
                            }
                            catch (Exception)
                            {
                                // Without its copy on disk the record is of no use: it is deleted
                                // and the failure is reported as error code 5.
                                ArchivoDespachoDA.Eliminar(resultadoInsert);
                                // Rethrowing hands the exception to the outer catch, which logs it
                                // and adds error code 5.
                                throw;
                            }
                        }

                        RetVal.ArchivoID = resultadoInsert;
                    }
                }
                else
                {
                    ErrorResultadoProcesamientoArchivoDespacho Error = new ErrorResultadoProcesamientoArchivoDespacho();
                    Error.Codigo = 6;
                    Error.Descripcion = "La extensión del archivo no es válida. Debe ser .txt pero este archivo tiene extensión " + Path.GetExtension(NombreArchivo);
                    RetVal.Errores.Add(Error);
                }
            }
            catch(Exception ex)
            {
                LogsUtils.Loguear(ex.Message, TipoLogEnum.Error, ex.ToString(), null, null, null, null, null);

                ErrorResultadoProcesamientoArchivoDespacho Error = new ErrorResultadoProcesamientoArchivoDespacho();
                Error.Codigo = 5;
                Error.Descripcion = "Se ha producido un error al cargar el archivo";
                RetVal.Errores.Add(Error);
            }

            return RetVal;
        }

        /// <summary>
        /// Fills the given object in place and returns that same instance. Keys are matched at the
        /// start of each line, ignoring case. Lines that match no key are skipped.
        /// </summary>
        public static ArchivoDespacho LlenarConTxt(string ArchivoBase64, ArchivoDespacho ArchivoDespacho)
        {
            Stream ArchivoStream = ConversionUtils.ConvertirDeBytesAStream(ConversionUtils.ConvertirDeBase64ABytes(ArchivoBase64));
            using (var filereader = new StreamReader(ArchivoStream))
            {
                // Resetting the position and dropping the reader's buffer makes reading start at
                // the first byte of the decoded content.
                ArchivoStream.Position = 0;
                filereader.DiscardBufferedData();
                int ContarCamposLeidos = 0;
                while (!filereader.EndOfStream)
                {
                    var linea = filereader.ReadLine();
                    // The value is the text between the first and second '=', so any later '='
                    // cuts the value short. A line with no '=' after the key throws
                    // IndexOutOfRangeException.
                    if (linea.ToUpper().StartsWith("IEXT="))
                    {
                        // Unlike the other fields, IEXT is stored without Trim. Its value keeps
                        // any surrounding spaces, although the blank check in
                        // ProcesarArchivoDespacho trims its own copy.
                        ArchivoDespacho.IEXT = linea.Split('=')[1];
                        ContarCamposLeidos = ContarCamposLeidos + 1;
                    }
                    else if (linea.ToUpper().StartsWith("ISTA="))
                    {
                        ArchivoDespacho.Subregimen = linea.Split('=')[1].Trim();
                        ContarCamposLeidos = ContarCamposLeidos + 1;
                    }
                    else if (linea.ToUpper().StartsWith("CDDTBUR="))
                    {
                        // Example: the line "CDDTBUR= 001 " stores "001" in Aduana.
                        ArchivoDespacho.Aduana = linea.Split('=')[1].Trim();
                        ContarCamposLeidos = ContarCamposLeidos + 1;
                    }
                    else if (linea.ToUpper().StartsWith("CDDTAGR="))
                    {
                        ArchivoDespacho.CuitDespachante = linea.Split('=')[1].Trim();
                        ContarCamposLeidos = ContarCamposLeidos + 1;
                    }
                    else if (linea.ToUpper().StartsWith("NDDTIMMIOE"))
                    {
                        ArchivoDespacho.CuitImpoExpo = linea.Split('=')[1].Trim();
                        ContarCamposLeidos = ContarCamposLeidos + 1;
                    }
                    // The counter counts matching lines, not distinct keys. A repeated key also
                    // counts toward five, and that can end the loop before every field has been
                    // read. When a repeated key is read, the later value overwrites the earlier
                    // one.
                    if (ContarCamposLeidos == 5)
                    {
                        break;
                    }
                }
            }
            return ArchivoDespacho;
        }
    }
}
