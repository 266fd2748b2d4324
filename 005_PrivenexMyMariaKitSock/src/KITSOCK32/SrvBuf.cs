using System.Runtime.InteropServices;

namespace KITSOCK32
{
    /// <summary>
    /// Interfaz coclass del componente KitSock (CLSID C96F7B7B-51DE-4D7F-828C-6FB930B2360C): new SrvBuf() crea SrvBufClass.
    /// </summary>
    [ComImport]
    [Guid("28F5811A-3C3E-44E4-937B-47E1116BD881")]
    [CoClass(typeof(SrvBufClass))]
    public interface SrvBuf : ISrvBuf
    {
    }
}
