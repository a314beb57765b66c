/*
 * Wraps a connected TCP socket for a binary protocol and adds device-key lookup and Wake-on-LAN
 * broadcasting. The KMSComm constructor configures the socket once; the Send and Recv methods then
 * move big-endian integers and raw bytes, looping until the full count has moved and throwing
 * KMSException on failure. Static helpers read or create a device key cached in a static field,
 * and send magic packets through WOLClass.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.NetworkInformation;
using Microsoft.Win32;



namespace KMSCC.Network
{
    /// <summary>
    /// This UdpClient subclass exposes the protected Active flag and the Client socket so that
    /// broadcast can be switched on after Connect.
    /// </summary>
    public class WOLClass : UdpClient
    {
        public WOLClass() : base() { }
        public void SetClientToBroadcastMode()
        {
            // Active becomes true only after Connect, so calling this method before Connect does
            // nothing.
            if (this.Active)
            {
                if (KMSClient.LOG != null) KMSClient.LOG.FORMAT(KMSLogLevel.LEVEL2, "\t DP1");
                Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
                if (KMSClient.LOG != null) KMSClient.LOG.FORMAT(KMSLogLevel.LEVEL2, "\t DP2");
            }
        }
    }


	public class KMSComm
	{
		public Socket mSocket;
		public int m_nRecvTimeMilliSec = 0;
		public int m_nBackupRecvTimeMilliSec = 0;
        /// <summary>
        /// This field is shared by all instances; an empty value means no key has been assigned
        /// yet.
        /// </summary>
        public static string ms_strAssignedDeviceKey = "";

		public KMSComm(Socket socket, bool bServer)
		{
			mSocket = socket;

			mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
			// Keep-alive failures are swallowed, so a platform that rejects these options still
			// gets a connection.
			try 
            { 
                mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true); 
                m_setKeepAlive(mSocket, true, 1000, 500);
            }
			catch
			{
			}
			// Ten times KMSParamSize.TCP_BUFFER_SIZE: 327680 bytes.
			mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, KMSParamSize.TCP_BUFFER_SIZE * 10);
			mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			// With linger off, server sockets close at once; client sockets linger up to 10
			// seconds on Close.
			if (bServer == true)
				mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(false,0));
			else
				mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true,10));
			SetRecvTimeout(1000*30);
		}

        /// <summary>
        /// Builds the 12-byte KeepAliveValues input as three uints: the on flag, the idle time in
        /// ms and the probe interval in ms. Here they are 1, 1000 and 500.
        /// </summary>
        private static void m_setKeepAlive(Socket s, bool on, uint time, uint interval)
        {
            uint dummy = 0; //length = 4
            byte[] inOptionValues = new byte[System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 3]; //length = 12

            BitConverter.GetBytes((uint)(on ? 1 : 0)).CopyTo(inOptionValues, 0);
            BitConverter.GetBytes((time)).CopyTo(inOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy)); //多少时间没数据开始检测
            BitConverter.GetBytes((interval)).CopyTo(inOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 2);

            s.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
        }

        ~KMSComm()
        {
        }

        public void Stop()
        {
            mSocket.Close();
        }


        public void SendInt(int nValue)
        {
			byte[] pSendBuffer = BitConverter.GetBytes( nValue );
			// Converts to network byte order, e.g. 1 goes out as 00 00 00 01.
			if( BitConverter.IsLittleEndian )
				Array.Reverse( pSendBuffer );
			SendData( pSendBuffer, 0, 4 );
		}

		public void SendLong(long lValue)
		{
			// Sends the high half first, e.g. 0x100000002 goes out as 1 then 2.
			SendInt( (int)(lValue >> 32) );
			SendInt( (int)(lValue & 0xFFFFFFFF) );
		}

		public void SendData(string strValue)
		{
			byte [] byteSendBuffer = System.Text.Encoding.UTF8.GetBytes(strValue);
			SendData( byteSendBuffer, 0, byteSendBuffer.Length );
		}

		public void SendData(byte[] pValue, int nOff, int nLength)
		{
			int nWrite=0;
			do
			{
				int nSend = 0;

				// Send may accept fewer bytes than asked, so the loop resumes at nOff+nWrite until
				// nLength bytes are out.
				nSend = mSocket.Send( pValue, nOff+nWrite, nLength-nWrite, SocketFlags.None );
				nWrite += nSend;
				if(nSend <= 0)
					throw new KMSException(KMSException.ERR_SENDTIMEOUT);
			}while(nWrite < nLength);
		}

		public int RecvInt()
		{
			byte[] pRecvBuffer = RecvData( 4 );
			if( BitConverter.IsLittleEndian )
				Array.Reverse( pRecvBuffer );
			return BitConverter.ToInt32(pRecvBuffer, 0);
		}

		public long RecvLong()
		{
			int nUpper = RecvInt();
			int nLower = RecvInt();
			// The mask stops a negative low half from sign-extending over the high half. For
			// example, upper 0 and lower -1 give 4294967295, not -1.
			long lValue = (((long)nUpper) << 32) | (((long)nLower) & 0xFFFFFFFF);
			return lValue; 
		}

		/// <summary>
		/// Blocks until exactly nLength bytes arrive. A socket error, which is logged, or a
		/// zero-byte read from a closed peer both become ERR_RECVTIMEOUT.
		/// </summary>
		public byte[] RecvData(int nLength)
		{
			byte[] pRecvBuffer = new byte[nLength];
			int nRead = 0;
			do
			{
				int nRecv = 0;
				try
				{
					nRecv = mSocket.Receive( pRecvBuffer, nRead, nLength-nRead, SocketFlags.None );
				}
				catch( Exception e )
				{
					if( KMSClient.LOG != null )
					{
                        KMSClient.LOG.FORMAT(KMSLogLevel.ERROR, "{0}", e.ToString());
					}
					throw new KMSException(KMSException.ERR_RECVTIMEOUT);
				}
				nRead += nRecv;
				if(nRecv <= 0)
					throw new KMSException(KMSException.ERR_RECVTIMEOUT);
			}while(nRead < nLength);

			
			
			return pRecvBuffer;
		}

		public void SetRecvTimeout(int nMilliSec)
		{
			m_nRecvTimeMilliSec = nMilliSec;
			mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, m_nRecvTimeMilliSec);
		}

		/// <summary>
		/// Call this before setting a temporary timeout, then call RecoveryRecvTimeout to restore
		/// the saved value.
		/// </summary>
		public void BackupRecvTimeout()
		{
			m_nBackupRecvTimeMilliSec = m_nRecvTimeMilliSec;
		}

		public void RecoveryRecvTimeout()
		{
			if( m_nBackupRecvTimeMilliSec > 0 )
				SetRecvTimeout(m_nBackupRecvTimeMilliSec);
		}

		// mobile device key management

		public static void SetDeviceKey(string strAssignedDeviceKey)
		{
			ms_strAssignedDeviceKey = strAssignedDeviceKey;
		}
		
		/// <summary>
		/// Looks up the assigned key first, then the registry value if it is longer than 12
		/// characters, then a new GUID. Any registry failure falls through to the GUID. Only the
		/// GUID is cached, so a registry hit is read again on each call.
		/// </summary>
		public static string GetDeviceKey()
		{
			if(!ms_strAssignedDeviceKey.Equals(""))
				return ms_strAssignedDeviceKey;
			try
			{
				using RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software", true);
				using RegistryKey garvilia = rk.OpenSubKey("BelsaLor", true);
				if(garvilia!=null)
				{
					string strValue = (string) garvilia.GetValue("LocalKey");
					if(strValue != null && strValue.Length > 12)
					{
						
						return strValue;
					}
				}
			}
			catch
			{
			}
            ms_strAssignedDeviceKey = Guid.NewGuid().ToString();
            return ms_strAssignedDeviceKey;
		}

		public static void PrintDeviceKeyAll()
		{
			NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

			foreach (NetworkInterface adapter in adapters)
			{ 
				Console.WriteLine("  Interface type .......................... : {0}", adapter.NetworkInterfaceType); 
				PhysicalAddress pa = adapter.GetPhysicalAddress();
				if (pa != null && !pa.ToString().Equals(""))
				{
					Console.WriteLine(pa.ToString()+"\n");
				
				}
			}
		}

		public static void WakeFunction()
		{
			NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

			foreach (NetworkInterface adapter in adapters)
			{
				PhysicalAddress pa = adapter.GetPhysicalAddress();
				if (pa != null && !pa.ToString().Equals(""))
				{
					m_wakeFunction(pa.ToString());
				}
			}
		}

		/// <summary>
		/// PhysicalAddress.ToString gives unseparated hex digits, read here two at a time. The
		/// packet is six 0xFF bytes followed by the address repeated 16 times, 102 bytes in all,
		/// sent in a 1024-byte zero-filled buffer.
		/// </summary>
		public static void m_wakeFunction(string MAC_ADDRESS)
		{
            using WOLClass myWOLClass = new WOLClass();//Make UdpClient
			myWOLClass.Connect(new IPAddress(0xffffffff),0x2fff);//Sets the IP address and Port number for the remote host.
			myWOLClass.SetClientToBroadcastMode();//Set Socket Broadcast

			int counter =0; 
			//buffer to be send
			byte[] bytes = new byte[1024];   // more than enough :-)
			//first 6 bytes should be 0xFF
			for (int y =0; y<6;y++)
			{
				bytes[counter++] = 0xFF;
			}
			//now repeat MAC 16 times
			for (int y =0; y<16;y++)
			{
				int i=0;
				for (int z=0; z < 6; z++) 
				{
					bytes[counter++] = 
						byte.Parse(MAC_ADDRESS.Substring(i,2), System.Globalization.NumberStyles.HexNumber);
					i+=2;
				}
			}
			//now send wake up packet
			myWOLClass.Send(bytes, 1024);            
		}

	}
}
