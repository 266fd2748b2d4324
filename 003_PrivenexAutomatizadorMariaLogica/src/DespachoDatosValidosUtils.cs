/*
 * Checks a despacho against the mandatory-field rules of its subregime and records the result on
 * the view and, when it changes, on the stored DDT record. ChequearDatosValidos first tests the
 * header fields of Despacho.DDT. It sets CaratulaValida and keeps DDT.DatosValidos in step through
 * DA.DespachoDA.Modificar, and when the header fails it rechecks the amount fields to set
 * MontosValidos. It then hands the ART items, their CPL rows, the subregime code and the stored
 * error text to ChequearDatosValidosItems, which groups CPL rows by item and calls
 * ChequearDatosValidosItem for each item. The per-item method appends messages to Item.Errores and
 * copies them onto the item's grid row, and the top method finally asks each item's
 * DatosSonValidos() to decide ItemsValidos.
 */
using Privenex.AutomatizadorMaria.Datos;
using DA = Privenex.AutomatizadorMaria.Datos.DA;
using Privenex.AutomatizadorMaria.Modelo.Model;
using Privenex.AutomatizadorMaria.Modelo.View;
using Privenex.Utilidades.General;
using Privenex.Utilidades.General.Entidades.Enums;
using Privenex.Utilidades.General.Entidades.Maria;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.AutomatizadorMaria.Logica
{
    /// <summary>
    /// Holds no state of its own; every result is written into the objects passed in, and the only
    /// persistence is through DA.DespachoDA.Modificar.
    /// </summary>
    public static class DespachoDatosValidosUtils
    {
        /// <summary>
        /// Sets the view's validity flags from the DDT header and the items. CaratulaValida is set
        /// both ways, but MontosValidos and ItemsValidos are only ever set to false here, so when
        /// their checks pass they keep whatever value they already had.
        /// </summary>
        public static void ChequearDatosValidos(DespachoMariaView Despacho)
        {
            // The rules depend on DDT.ISTA. Every field tested below must have an entry in this
            // list, because each lookup reads Obligatorio straight off the FirstOrDefault result
            // and a missing entry would throw NullReferenceException.
            List<CampoSubRegimen> CamposObligatorios = DespachoUtils.ObtenerCamposSubregimen(Despacho.DDT.ISTA);
            // Each level passes when the field is not mandatory or is filled. Because && binds
            // tighter than ||, the test reads !Obligatorio || (value != null && value.Trim() !=
            // ""), so Trim runs only on non-null values and a value of spaces counts as empty. The
            // first failing field jumps to its own else branch; a mandatory CDDTAGR of "  " goes
            // straight to the outermost else and no later field is examined.
            if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTAGR).Obligatorio || Despacho.DDT.CDDTAGR != null && Despacho.DDT.CDDTAGR.Trim() != "")
            {
                if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTBURDST).Obligatorio || Despacho.DDT.CDDTBURDST != null && Despacho.DDT.CDDTBURDST.Trim() != "")
                {
                    if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTDEVASS).Obligatorio || Despacho.DDT.CDDTDEVASS != null && Despacho.DDT.CDDTDEVASS.Trim() != "")
                    {
                        if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTDEVFLE).Obligatorio || Despacho.DDT.CDDTDEVFLE != null && Despacho.DDT.CDDTDEVFLE.Trim() != "")
                        {
                            if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTDEVFOB).Obligatorio || Despacho.DDT.CDDTDEVFOB != null && Despacho.DDT.CDDTDEVFOB.Trim() != "")
                            {
                                if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTFACPAG).Obligatorio || Despacho.DDT.CDDTFACPAG != null && Despacho.DDT.CDDTFACPAG.Trim() != "")
                                {
                                    if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTINCOTE).Obligatorio || Despacho.DDT.CDDTINCOTE != null && Despacho.DDT.CDDTINCOTE.Trim() != "")
                                    {
                                        if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTIVA).Obligatorio || Despacho.DDT.CDDTIVA != null && Despacho.DDT.CDDTIVA.Trim() != "")
                                        {
                                            if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTPAIDST).Obligatorio || Despacho.DDT.CDDTPAIDST != null && Despacho.DDT.CDDTPAIDST.Trim() != "")
                                            {
                                                if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTPRD).Obligatorio || Despacho.DDT.CDDTPRD != null && Despacho.DDT.CDDTPRD.Trim() != "")
                                                {
                                                    if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.LDDTNOMFOD).Obligatorio || Despacho.DDT.LDDTNOMFOD != null && Despacho.DDT.LDDTNOMFOD.Trim() != "")
                                                    {
                                                        // MDDTASS, MDDTFLE and MDDTFOB are tested only for
                                                        // null, not for blank content.
                                                        if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.MDDTASS).Obligatorio || Despacho.DDT.MDDTASS != null)
                                                        {
                                                            if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.MDDTFLE).Obligatorio || Despacho.DDT.MDDTFLE != null)
                                                            {
                                                                if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.MDDTFOB).Obligatorio || Despacho.DDT.MDDTFOB != null)
                                                                {
                                                                    // Written as a negation but equivalent to the other
                                                                    // levels: it passes unless NDDTIMMIOE is mandatory
                                                                    // and null or blank.
                                                                    if (!(CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.NDDTIMMIOE).Obligatorio && (Despacho.DDT.NDDTIMMIOE == null || Despacho.DDT.NDDTIMMIOE.Trim() == "")))
                                                                    {
                                                                        // Reached only when all fifteen header fields pass.
                                                                        Despacho.CaratulaValida = true;
                                                                        // The stored flag is written only when it changes,
                                                                        // so a despacho already stored as valid causes no
                                                                        // database call.
                                                                        if (Despacho.DDT.DatosValidos == false)
                                                                        {
                                                                            Despacho.DDT.DatosValidos = true;
                                                                            DA.DespachoDA.Modificar(Despacho.DDT);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // Every failing branch below repeats this pattern:
                                                                        // clear CaratulaValida and, if DatosValidos is not
                                                                        // already false, clear it and persist the DDT.
                                                                        Despacho.CaratulaValida = false;
                                                                        // Compared with != false rather than == true, so any
                                                                        // stored value other than false is replaced and
                                                                        // saved.
                                                                        if (Despacho.DDT.DatosValidos != false)
                                                                        {
                                                                            Despacho.DDT.DatosValidos = false;
                                                                            DA.DespachoDA.Modificar(Despacho.DDT);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    Despacho.CaratulaValida = false;
                                                                    if (Despacho.DDT.DatosValidos != false)
                                                                    {
                                                                        Despacho.DDT.DatosValidos = false;
                                                                        DA.DespachoDA.Modificar(Despacho.DDT);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Despacho.CaratulaValida = false;
                                                                if (Despacho.DDT.DatosValidos != false)
                                                                {
                                                                    Despacho.DDT.DatosValidos = false;
                                                                    DA.DespachoDA.Modificar(Despacho.DDT);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Despacho.CaratulaValida = false;
                                                            if (Despacho.DDT.DatosValidos != false)
                                                            {
                                                                Despacho.DDT.DatosValidos = false;
                                                                DA.DespachoDA.Modificar(Despacho.DDT);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Despacho.CaratulaValida = false;
                                                        if (Despacho.DDT.DatosValidos != false)
                                                        {
                                                            Despacho.DDT.DatosValidos = false;
                                                            DA.DespachoDA.Modificar(Despacho.DDT);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    Despacho.CaratulaValida = false;
                                                    if (Despacho.DDT.DatosValidos != false)
                                                    {
                                                        Despacho.DDT.DatosValidos = false;
                                                        DA.DespachoDA.Modificar(Despacho.DDT);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                Despacho.CaratulaValida = false;
                                                if (Despacho.DDT.DatosValidos != false)
                                                {
                                                    Despacho.DDT.DatosValidos = false;
                                                    DA.DespachoDA.Modificar(Despacho.DDT);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Despacho.CaratulaValida = false;
                                            if (Despacho.DDT.DatosValidos != false)
                                            {
                                                Despacho.DDT.DatosValidos = false;
                                                DA.DespachoDA.Modificar(Despacho.DDT);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Despacho.CaratulaValida = false;
                                        if (Despacho.DDT.DatosValidos != false)
                                        {
                                            Despacho.DDT.DatosValidos = false;
                                            DA.DespachoDA.Modificar(Despacho.DDT);
                                        }
                                    }
                                }
                                else
                                {
                                    Despacho.CaratulaValida = false;
                                    if (Despacho.DDT.DatosValidos != false)
                                    {
                                        Despacho.DDT.DatosValidos = false;
                                        DA.DespachoDA.Modificar(Despacho.DDT);
                                    }
                                }
                            }
                            else
                            {
                                Despacho.CaratulaValida = false;
                                if (Despacho.DDT.DatosValidos != false)
                                {
                                    Despacho.DDT.DatosValidos = false;
                                    DA.DespachoDA.Modificar(Despacho.DDT);
                                }
                            }
                        }
                        else
                        {
                            Despacho.CaratulaValida = false;
                            if (Despacho.DDT.DatosValidos != false)
                            {
                                Despacho.DDT.DatosValidos = false;
                                DA.DespachoDA.Modificar(Despacho.DDT);
                            }
                        }
                    }
                    else
                    {
                        Despacho.CaratulaValida = false;
                        if (Despacho.DDT.DatosValidos != false)
                        {
                            Despacho.DDT.DatosValidos = false;
                            DA.DespachoDA.Modificar(Despacho.DDT);
                        }
                    }
                }
                else
                {
                    Despacho.CaratulaValida = false;
                    if (Despacho.DDT.DatosValidos != false)
                    {
                        Despacho.DDT.DatosValidos = false;
                        DA.DespachoDA.Modificar(Despacho.DDT);
                    }
                }
            }
            else
            {
                // Reached when CDDTAGR is mandatory and empty.
                Despacho.CaratulaValida = false;
                if (Despacho.DDT.DatosValidos != false)
                {
                    Despacho.DDT.DatosValidos = false;
                    DA.DespachoDA.Modificar(Despacho.DDT);
                }
            }

            // Runs only after a header failure and can only lower MontosValidos. If CDDTAGR alone
            // is missing, every field here passes and MontosValidos keeps its previous value; if
            // MDDTFOB is mandatory and null, both CaratulaValida and MontosValidos end up false.
            if (Despacho.CaratulaValida == false)
            {
                // The three M fields are checked for null first, then the three CDDTDEV fields for
                // null or blank, with the same not-mandatory-or-filled rule as the header chain.
                if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.MDDTASS).Obligatorio || Despacho.DDT.MDDTASS != null)
                {
                    if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.MDDTFLE).Obligatorio || Despacho.DDT.MDDTFLE != null)
                    {
                        if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.MDDTFOB).Obligatorio || Despacho.DDT.MDDTFOB != null)
                        {
                            if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTDEVASS).Obligatorio || Despacho.DDT.CDDTDEVASS != null && Despacho.DDT.CDDTDEVASS.Trim() != "")
                            {
                                if (!CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTDEVFLE).Obligatorio || Despacho.DDT.CDDTDEVFLE != null && Despacho.DDT.CDDTDEVFLE.Trim() != "")
                                {
                                    // The last test is inverted: it sets the failure directly
                                    // instead of nesting a passing branch.
                                    if (CamposObligatorios.FirstOrDefault(C => C.Campo == CampoCaratulaMariaEnum.CDDTDEVFOB).Obligatorio && (Despacho.DDT.CDDTDEVFOB == null || Despacho.DDT.CDDTDEVFOB.Trim() == ""))
                                    {
                                        Despacho.MontosValidos = false;
                                    }
                                }
                                else
                                {
                                    Despacho.MontosValidos = false;
                                }
                            }
                            else
                            {
                                Despacho.MontosValidos = false;
                            }
                        }
                        else
                        {
                            Despacho.MontosValidos = false;
                        }
                    }
                    else
                    {
                        Despacho.MontosValidos = false;
                    }
                }
                else
                {
                    Despacho.MontosValidos = false;
                }
            }

            // Items are checked after the header so their outcome can override it: if the header
            // just passed and was saved as valid, a failing item below sets DatosValidos back to
            // false and saves a second time.
            ChequearDatosValidosItems(Despacho.ART, Despacho.CPL, Despacho.DDT.ISTA, Despacho.DDT.ErrorValidacion, Despacho.DDT.ErrorOficializacion);
            // One item reporting DatosSonValidos() false is enough; an empty ART list leaves
            // ItemsValidos untouched.
            if (Despacho.ART.Any(A => A.DatosSonValidos() == false))
            {
                Despacho.ItemsValidos = false;
                // Same write-on-change rule as in the header check, so an already invalid record
                // is not saved again.
                if (Despacho.DDT.DatosValidos != false)
                {
                    Despacho.DDT.DatosValidos = false;
                    DA.DespachoDA.Modificar(Despacho.DDT);
                }
            }
        }

        /// <summary>
        /// Distributes the additional-information rows to their items and runs the per-item check
        /// on each. Matching here is exact string equality on NART, so "3" and "03" belong to
        /// different items, and CPL rows whose NART matches no item are never looked at.
        /// </summary>
        public static void ChequearDatosValidosItems(List<AutomatizadorMaria_ART> Items, List<AutomatizadorMaria_CPL> InformacionesAdicionales, string Subregimen, string ErroresValidacion, string ErroresOficializacion)
        {
            foreach (var Item in Items)
            {
                // An item with no CPL rows gets an empty list rather than null, so the Any checks
                // in the per-item method simply fail.
                var CPLItem = InformacionesAdicionales.Where(C => C.NART == Item.NART).ToList();
                ChequearDatosValidosItem(Item, CPLItem, Subregimen, ErroresValidacion, ErroresOficializacion);
            }
        }

        /// <summary>
        /// Appends messages to one item and lowers its flags; it never clears Item.Errores or sets
        /// CPLValidos or the row's Error back to true, so calling it twice on the same item adds
        /// the same messages twice.
        /// </summary>
        public static void ChequearDatosValidosItem(AutomatizadorMaria_ART Item, List<AutomatizadorMaria_CPL> InformacionesAdicionales, string Subregimen, string ErroresValidacion, string ErroresOficializacion)
        {
            // Subregimen must not be null, since Trim is called on it. Case and surrounding spaces
            // are ignored, so " sira " selects this block too.
            if (Subregimen.Trim().ToUpper() == "SIMI" || Subregimen.Trim().ToUpper() == "SIRA")
            {
                // Each of the three codes is checked on its own, so an item missing all three gets
                // three messages. CCPL is trimmed and upper-cased before comparing and must not be
                // null.
                if (!InformacionesAdicionales.Any(C => C.CCPL.Trim().ToUpper() == "SIMI-DESC-MERC01"))
                {
                    Item.Errores.Add("Falta la informacion adicional SIMI-DESC-MERC01");
                    Item.CPLValidos = false;
                }
                if (!InformacionesAdicionales.Any(C => C.CCPL.Trim().ToUpper() == "SIMI-FECHA-ARRIB"))
                {
                    Item.Errores.Add("Falta la informacion adicional SIMI-FECHA-ARRIB");
                    Item.CPLValidos = false;
                }
                if (!InformacionesAdicionales.Any(C => C.CCPL.Trim().ToUpper() == "SIMI-FECHA-EMBAR"))
                {
                    Item.Errores.Add("Falta la informacion adicional SIMI-FECHA-EMBAR");
                    Item.CPLValidos = false;
                }
            }

            // The stored validation errors form one string of entries separated by '|', each led
            // by an item number and '-'. Each entry is attached to the item whose NART parses to
            // that number; a null or blank string adds nothing.
            if (ErroresValidacion != null && ErroresValidacion.Trim() != "")
            {
                // Split keeps empty entries, so a trailing '|' yields an empty entry that fails
                // int.Parse and is skipped by the catch below.
                List<string> ErrorList = ErroresValidacion.Split(new char[] { '|' }).ToList();
                foreach (string Error in ErrorList)
                {
                    // Only the text before the first '-' is the key; the rest of the entry,
                    // including any further '-', stays in the message. For "12-Peso-bruto" the key
                    // is "12" and the stored message "-Peso-bruto".
                    List<string> ErrorSplit = Error.Split(new char[] { '-' }).ToList();
                    if (ErrorSplit.Count > 0)
                    {
                        // A key or NART that is not a valid integer, or is too large for int,
                        // throws and the entry is skipped without a message; if NART itself is not
                        // numeric, no stored error ever reaches this item.
                        try
                        {
                            // Both sides are compared as integers, not strings, so the key "03"
                            // matches an item whose NART is "3", unlike the string match used for
                            // CPL rows.
                            int Posicion = int.Parse(ErrorSplit.First());
                            if (int.Parse(Item.NART) == Posicion)
                            {
                                // The prefix text is removed from the start of the entry.
                                // For example, "3-Falta peso" is stored as "-Falta peso".
                                Item.Errores.Add(Error.Substring(ErrorSplit.First().Length));
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            // Copies the outcome to the item's grid row whenever any message exists, from the
            // SIMI/SIRA checks, the stored errors or earlier calls; a row with no messages is left
            // as it was.
            if (Item.Errores.Count > 0)
            {
                // Error is only ever set to true here; it is not reset when the list is empty.
                Item.WebUtilsListaDatosFila.Error = true;
                Item.WebUtilsListaDatosFila.Errores = Item.Errores;
            }
        }
    }
}
