// Stand-in for the KITSOCK32 COM component (CLSID C96F7B7B-51DE-4D7F-828C-6FB930B2360C), which can't be had here
// (Mono has no COM). The buffer is real: lines of fields set, read, counted and cleared. Call() sends line 0 of the
// buffer to the MARIA host stand-in (HostMaria) for Service on Host/WorkSpace and replaces the buffer with its answer.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace KITSOCK32
{
    [Guid("C96F7B7B-51DE-4D7F-828C-6FB930B2360C")]
    public class SrvBufClass : SrvBuf
    {
        private List<List<string>> lineas = new List<List<string>>();

        public string Host { get; set; }
        public string Service { get; set; }
        public string WorkSpace { get; set; }
        public int FinBuffer { get; set; }

        public short MaxLine { get { return (short)lineas.Count; } }

        [IndexerName("MaxField")]
        public short this[short pLine] { get { return (short)(pLine >= 0 && pLine < lineas.Count ? lineas[pLine].Count : 0); } }

        public void SetField(short pLine, short pField, string pStr)
        {
            while (lineas.Count <= pLine) lineas.Add(new List<string>());
            var campos = lineas[pLine];
            while (campos.Count <= pField) campos.Add("");
            campos[pField] = pStr ?? "";
        }

        public string GetField(short pLine, short pField)
        {
            return pLine >= 0 && pLine < lineas.Count && pField >= 0 && pField < lineas[pLine].Count ? lineas[pLine][pField] : "";
        }

        public void Clear()
        {
            lineas.Clear();
        }

        public void Call(ADODB._Recordset ppRS)
        {
            var pedido = lineas.Count > 0 ? lineas[0].ToArray() : new string[0];
            lineas = HostMaria.Atender(Host, Service, pedido).ConvertAll(l => new List<string>(l));
        }
    }
}
