/*
 * Event argument types that carry a private copy of a data buffer; the changed variant also
 * carries a fingerprint string supplied by the caller.
 */
using System;

namespace MD5Utility
{
	public class MD5ChangingEventArgs : EventArgs
	{
		public readonly byte[] NewData;
		
		public MD5ChangingEventArgs(byte[] data)
		{
			// The buffer is copied element by element, so later writes to the caller's array do
			// not reach NewData. A null array throws here.
			byte[] TheData = new byte[data.Length];
			for(int i=0;i<data.Length;i++)
			{
				TheData[i] = data[i];	
			}
			NewData = TheData;
		}
		public MD5ChangingEventArgs(string data)
		{
			byte[] TheData = new byte[data.Length];
			for(int i=0;i<data.Length;i++)
			{
				// Each char keeps only its low 8 bits, so U+00E9 becomes 0xE9 but U+20AC becomes
				// 0xAC.
				TheData[i] = (byte)data[i];	
			}
			NewData = TheData;
		}
	}
	public class MD5ChangedEventArgs : EventArgs
	{
		public readonly byte[] NewData;
		public readonly string FingerPrint;
		
		public MD5ChangedEventArgs(byte[] data,string HashedValue)
		{
			byte[] TheData = new byte[data.Length];
			for(int i=0;i<data.Length;i++)
			{
				TheData[i] = data[i];	
			}
			NewData = TheData;
			FingerPrint = HashedValue;
		}
		public MD5ChangedEventArgs(string data,string HashedValue)
		{
			byte[] TheData = new byte[data.Length];
			for(int i=0;i<data.Length;i++)
			{
				TheData[i] = (byte)data[i];	
			}
			NewData = TheData;
			FingerPrint = HashedValue;
		}
	}
}
