/*
 * Loads a tab-separated text file into memory and answers field lookups by line and column.
 * ReadSrvBuf must run first: it reads the whole file, splits it on '\n' into lines and each line
 * on '\t' into fields, and stores the field arrays keyed by line number. GetField, MaxLine and
 * MaxField then read only that dictionary, so until a read has filled it, lookups find no lines.
 */
using System;

using System.Collections.Generic;

using System.Text;

using System.IO;

namespace Privenex.MyMaria.KitSock
{
    public class MySrvBuf
    {
        public void ReadSrvBuf(string fullPath)
        {
            if (File.Exists(fullPath))
            {
                // Both collections are emptied so a second read replaces the first; without this,
                // contenido.Add would throw on the reused keys 0, 1, 2 and so on.
                archivo.Clear();
                contenido.Clear();
                using (StreamReader sr = new StreamReader(fullPath))
                {
                    archivo.Add(sr.ReadToEnd());
                }
                // archivo holds exactly one string here, the whole file, so this loop runs once.
                foreach (string texto in archivo)
                {
                    columnas = texto.Split('\n');
                }
                for (int i = 0; i < columnas.Length; i++)
                {
                    string[] contenidoTmp = columnas[i].Split('\t');
                    contenido.Add(i, contenidoTmp);
                }
            } else {
                // A missing file throws before anything is cleared, so the data from the previous
                // read stays available.
                throw new StrBufException("Archivo no encontrado");
            }

        }

        public string GetField(short i, short j)
        {
            StringBuilder str = new StringBuilder();
            try
            {
                // An unknown line key and a field index out of range both reach the catch and
                // surface as StrBufException.
                string s = contenido[i][j];
                str.Append(s);
            } catch (Exception)
            {
                throw new StrBufException("No se encuentra el contenido");
            }
            return str.ToString();
        }

        public short MaxLine()
        {
            short i = 0;
            // Converting through a string means a count above 32767 fails TryParse and the method
            // returns 0.
            short.TryParse(contenido.Count.ToString(), out i);
            return i;
        }

        public short MaxField(short pLine)
        {
            short r = 0;
            // An unknown pLine throws KeyNotFoundException directly here, unlike GetField, which
            // wraps failures in StrBufException.
            short.TryParse(contenido[pLine].Length.ToString(), out r);
            return r;
        }

        private List<String> archivo = new List<string>();

        private Dictionary<int, string[]> contenido = new Dictionary<int, string[]>();

        string[] columnas;
    }
}
