// Stand-in for ADODB._Recordset of the ADO type library interop (adodb.dll), which is not available here.
// ISrvBuf.Call takes it as an optional argument; every caller omits it, so it declares no members.
namespace ADODB
{
    public interface _Recordset
    {
    }
}
