/*
 * SrvBuf has the same methods as MySrvBuf but reads nothing and returns null or 0. StrBufException
 * is what MySrvBuf throws for a missing file or field.
 */
using System;

namespace Privenex.MyMaria.KitSock
{
    public class SrvBuf
    {
        public void ReadSrvBuf(string fullPath)
        {

        }

        public string GetField(short i, short j)
        {
            return null;
        }

        public short MaxLine()
        {
            return 0;
        }

        public short MaxField(short pLine)
        {
            return 0;
        }
    }

	public class StrBufException : Exception{
		public StrBufException() : base(){}
		public StrBufException(string message): base(message){

		}
	}

}
