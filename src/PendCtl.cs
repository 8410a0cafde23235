using System;
using System.Threading;
using PLLib.Devices;
using PLLib.Tools;

namespace ObneVik
{
	/// <summary>
		/// Управление пультом напрямую через SendPacket, PeekPacket
		/// Используется и программой настройки и программами управления
	/// </summary>
	public class PendCtl
	{
		/// <summary>
		/// The lock object is static, so all instances share it.
		/// </summary>
		private static Object Mutex=new Object();
		/// <summary>
		/// Соединение с пультом установлено?
		/// </summary>
		public bool Connected
		{
			get {return ((mPendMedia != null) 
				&&(mPendMedia.Connected!=null));}
		}
		private PendState mState;
		private Thread mThread;
		// Средство связи
		private IDevMedia mPendMedia= new DevMediaUDP();
		// выбранное устройство
		private DevDescr mSelDev;
		// Расчет контрольной суммы пакета байт
		protected CRCTool mCRCTool= new CRCTool();
		// Протокол обмена
		private Logger mLogger;
		/// <summary>
		/// Протокол обмена с пультом
		/// </summary>
		public Logger Logger
		{
			get {return mLogger;}
			set {mLogger=value;}
		}
		public PendCtl()
		{
			mCRCTool.Init(CRCTool.CRCCode.CRC16_MODBUS);
		}
		public void Dispose()
		{
			Disconnect();
		}
		/// <summary>
		/// Получение списка доступных устройств
		/// </summary>
		/// <returns></returns>
		public DevDescr[] GetDevices()
		{
			// Null is returned when the search fails or finds nothing.
			DevDescr[] aDevices=null;
			try
			{
				var devList=DiscoveryUDP.Search(DevFamily.Pendants);
				if (devList!=null) aDevices=devList.ToArray();
			}
			catch
			{}
			return aDevices;
		}
		/// <summary>
		/// Выбор устройства, с которым будем работать
		/// </summary>
		/// <param name="aDevice"></param>
		public void SelectDevice(DevDescr aDevice)
		{
			mSelDev=aDevice;
		}
		/// <summary>
		/// Делаем соединение с устройством
		/// </summary>
		/// <param name="aDevice">
		/// Выбранное устройство из списка устройств, полученного методом GetDevices.
		/// Метод класса меняет описатель устройства в выбранном объекте
		/// </param>
		/// <returns></returns>
		public bool Connect(DevDescr aDevice)
		{
			SelectDevice(aDevice);
			return Connect();
		}
		/// <summary>
		/// Делаем соединение с устройством
		/// </summary>
		/// <returns></returns>
		public bool Connect()
		{
			// Only UDP pendants are accepted; any other selection or a failed media connection
			// returns false without starting the reader thread.
			if ((mSelDev==null) || (mSelDev.Type!=DevTypes.UDPPendant)) return false;
			if (mPendMedia==null) return false;
			if (mPendMedia.Connect(mSelDev)==null) return false;
			mThread=new Thread(ProcessPackets);
			// Вставляем функцию его потока
			mThread.Start();
			if (Logger!=null)
				Logger.AddString("Connected with "+mSelDev.VerStr);
			return true;
		}
		/// <summary>
		/// Прерывание соединения с устройством
		/// </summary>
		public void Disconnect()
		{
			// The media is disconnected first so Connected becomes false and the reader loop can
			// stop before the thread is aborted.
			if (mPendMedia!=null) mPendMedia.Disconnect();
			if (mThread!=null)
				if (mThread.IsAlive)
					mThread.Abort();
			if (Logger != null)
				Logger.AddString("Disconnected");
		}
		/// <summary>
		/// Отправка пакета управления пультом
		/// </summary>
		/// <param name="Leds">
		/// state of leds as described in the documentation
		/// </param>
		/// <param name="ButClear">
		/// buttons that will be disconnected as described in the documentation
		/// </param>
		public void SendPacket(uint Leds, uint ButClear)
		{
			if (mPendMedia==null) return;
			uint Size = 12;		// размер буфера  в байтах, пусто будет пакет
			byte[] Buf;
			ushort sum;
			// внемся заголовок пакета
			Buf= new byte[Size+2];
			Convertor.UInt32ToArray(Size, Buf, 0);
			Convertor.UInt32ToArray(Leds, Buf, 4);
			Convertor.UInt32ToArray(ButClear, Buf, 8);
			// режим обычного пакета
			Buf[2]=0;
			Buf[3]=0;
			// и вычислим и вставим контрольную сумму
			sum=(ushort)mCRCTool.crctablefast(Buf, (int)Size);
			// The CRC16 MODBUS sum is stored low byte first right after the Size data bytes, e.g.
			// sum 0x1234 gives Buf[12]=0x34, Buf[13]=0x12.
			Buf[Size]=(byte)sum;
			Buf[Size+1]=(byte)(sum>>8);
			// отправим пакет через средство связи
			mPendMedia.SendPacket(Buf);
			// и при необходимости в протокол
			if (Logger != null)
	            Logger.LogControl(Leds, ButClear);
		}
		public void SetIP(IPData aData)
		{
			uint Size = 16; // размер буфера  в байтах, пусто будет пакет
			byte[] Buf;
			ushort sum = 0;

			// внелся заголовок пакета
			Buf = new byte[ Size + 2 ];
			Convertor.UInt32ToArray(
				Size,
				Buf,
				0
				);
			// A zero address is sent when the address is not static.
			Convertor.UInt32ToArray(
				aData.Static ?
					(uint)aData.Address.Address : 0,
				Buf,
				4
				);
			Convertor.UInt32ToArray(
				(uint) aData.Mask.Address,
				Buf,
				8
				);
			Convertor.UInt32ToArray(
				(uint) aData.Gate.Address,
				Buf,
				12
				);
			// режим пакета настройки адреса
			Buf[ 2 ] = 1;
			Buf[ 3 ] = 0;

			// и вычислим и вставим контрольную сумму
			sum=(ushort)mCRCTool.crctablefast( Buf, (int) Size );
			Buf[Size]=(byte)sum;
			Buf[Size+1]=(byte)(sum>>8);

			// отправим пакет через broadcast-средство связи
			DevMediaUDP.SendBroadcast( Buf );
		}

		public void StartBootloader()
		{
			uint Size = 4;		// размер буфера  в байтах, пусто будет пакет
			byte[] Buf;
			ushort sum;
			// внемся заголовок пакета
			Buf= new byte[Size+2];
			Convertor.UInt32ToArray(Size, Buf, 0);
			// режим запуска загрузчика
			Buf[2]=2;
			Buf[3]=0;
			// и вычислим и вставим контрольную сумму
			sum=(ushort)mCRCTool.crctablefast(Buf, (int)Size);
			Buf[Size]=(byte)sum;
			Buf[Size+1]=(byte)(sum>>8);
			// отправим пакет через средство связи

			mPendMedia.SendPacket(Buf);
		}

		/// <summary>
		/// Сброс контроля потери пакетов. Следующий считанный пакет будет без сообщения о потере
		/// </summary>
		public void Flush()
		{
			// очищаем буфер состояний
			lock (Mutex)
			{
				mState = null;
			}
			// и буфер средства связи
			if (mPendMedia != null)
				mPendMedia.Flush();
		}
		
		/// <summary>
		/// Unsynchronized get state function
		/// </summary>
		/// <returns></returns>
		public PendState PeekPacket()
		{
            PendState state = null;
			// и очищаем буфер состояний
			lock (Mutex)
			{
                // Taking and clearing the snapshot under the lock means each packet is returned
                // once; later calls give null until a new one arrives.
                state = mState;
				mState = null;
			}
			if (state == null)
                return null;
			// и в протокол
			if (Logger != null)
				Logger.LogPendState(state);
			// вернём результат
            return state;
		}
		/// <summary>
		/// Запись данных из пакета в структуру данных о состоянии пульта
		/// </summary>
		/// <param name="Buf"></param>
		/// <returns></returns>
		private PendState CopyToSnapshot(byte[] Buf)
		{
			var asnapshot = new PendState();
			asnapshot.ButActive = Convertor.ToUInt32(Buf, 0);
			asnapshot.ButPressed = Convertor.ToUInt32(Buf, 4);
			asnapshot.ActiveAxis = Convertor.ToUInt32(Buf, 8);
			// The encoder position is signed, so the raw word is reinterpreted as Int32.
			asnapshot.EncPos = (Int32)Convertor.ToUInt32(Buf, 12);
			asnapshot.EndVel = Convertor.ToUInt32(Buf, 16);
			asnapshot.FeedRateOverride = Convertor.ToUInt32(Buf, 20);
			asnapshot.RecvTime = DateTime.Now;
			return asnapshot;
		}
		/// <summary>
		/// Освоение принятых пакетов
		/// </summary>
		private void ProcessPackets()
		{
			// пока выполняются условия соединения
			while (Connected)
			{
				try
				{
					// если средство связи открыто
					if (mPendMedia!=null)
					{
						// пробуем считать данные
						byte[] aData=mPendMedia.ReadData(2);
						// Waiting exits as soon as the connection is lost, so Disconnect ends the
						// thread without blocking here.
						while (aData==null)
						{
							if (Connected==false) return;
							// для устройств без готовности
							Thread.Sleep(10);
							// попробовать ещё раз
							aData=mPendMedia.ReadData(2);
						}
						// A valid packet carries its CRC in the last two bytes, so the CRC over
						// the whole buffer is zero; shorter packets or bad sums are dropped
						// silently and the previous snapshot stays.
						if ((aData.Length>=24)&&(mCRCTool.crctablefast(aData, aData.Length)==0))
						{
							lock (Mutex)
							{
								// Only the newest valid packet is kept; an unread snapshot is
								// overwritten, so readers see no queue of states.
								mState=CopyToSnapshot(aData);
							}
						}
					}
					else
					{
						// для устройств без готовности
						Thread.Sleep(10);
					}
				}
				// Exception при недоступности сети? - попытаться соединиться еще раз
				catch(EMediaException)
				{
					Thread.Sleep(10);
				}
				catch
				{}
			}
		}
	}
}
