/*
 * Exchanges framed packets with the Tablo over a serial port. Each request is START_BYTE, a
 * command id, an optional payload and a one-byte CRC from GetCRC. Write clears pending input
 * before sending and records the command in lastCmd. ReadAll waits until the line goes quiet,
 * checks the start byte and CRC, and returns the bytes between them. CheckStatus matches that
 * reply against lastCmd, so it must directly follow the Write it answers.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace Табло
{
	class Tablo : IDisposable
	{
		enum CommandId : byte
		{
			Ping = 0xA,
			GetTarTable = 0xB,
			RemoveTarTable = 0xC,
			AddTarValue = 0xD,
			GetAddrSet = 0xE,
			ClearAll = 0xF,
			SetBoudRate = 0x10,
			Reprogram = 0x11,
			GetVersion = 0x12
		};
		private const byte START_BYTE = 36;
		/// <summary>
		/// Set by each successful Write. CheckStatus accepts a reply only if its first byte equals
		/// this id.
		/// </summary>
		private CommandId lastCmd = new CommandId();
		private SerialPort port;
		private bool disposed = false;
		/// <summary>
		/// Used both as the port's read timeout and as the quiet period ReadAll waits for after the
		/// last byte arrives.
		/// </summary>
		private int readTimeOut = 100;
		private int writeTimeOut = 156;

		private Exception erCRC = new Exception("Ошибка CRC");
		private Exception erHead = new Exception("Неверный заголовок пакета");
		private Exception erPort = new Exception("Ошибка записи в порт");
		private Exception erWrite = new Exception("Команда отклонена");
		private Exception erCmd = new Exception("Неверный ответ");
		private Exception erFmt = new Exception("Неверный формат ответа");
		private Exception erTime = new Exception("Нет связи с Табло");

		public Tablo(SerialPort basePort)
		{
			this.port = basePort;
			port.Handshake = Handshake.None;
			port.ReadTimeout = this.readTimeOut;
			port.WriteTimeout = this.writeTimeOut;
		}

		public byte[] GetAddrSets()
		{
			byte[] setList = new byte[0];
			byte[] buff = null;

			this.Write(CommandId.GetAddrSet);
			if (this.ReadAll(out buff) > 1)
			{
				if (buff[0] != (byte)CommandId.GetAddrSet)
					throw this.erCmd;

				// The reply is the command id followed by the addresses. A reply holding only the
				// id yields an empty array.
				setList = new byte[buff.Length - 1];
				if (buff.Length > 1)
					Array.Copy(buff, 1, setList, 0, setList.Length);
			}

			return setList;
		}

		public int BoudRate { get { return port.BaudRate; } }

		public string GetVersion()
		{
			byte[] buff = null;
			
			this.Write(CommandId.GetVersion);
			if (this.ReadAll(out buff) < 2 || buff[0] != (byte)CommandId.GetVersion)
				throw this.erCmd;

			// Everything after the command id is read as ASCII text.
			return Encoding.ASCII.GetString(buff, 1, buff.Length - 1);
		}

		public void EnterProgMode()
		{
			// No reply is read here. Anything the Tablo sends back is discarded by ClearStream on
			// the next Write.
			this.Write(CommandId.Reprogram);
		}

		public TarTable ReadTarTable(byte adr)
		{
			TarTable tarTable = new TarTable();
			byte[] buff = null;

			this.Write(CommandId.GetTarTable, new byte[] { adr });
			byte[] n = new byte[2];
			byte[] v = new byte[2];
			if (this.ReadAll(out buff) > 0)
			{
				if (buff[0] != (byte)CommandId.GetTarTable)
					throw this.erCmd;

				// Each point takes 4 payload bytes: N, then V, both big-endian. Reversing them
				// suits BitConverter on a little-endian host, so bytes 0x01 0x02 give 258.
				for (int i = 0; i < buff.Length - 1; i += 4)
				{
					Array.Copy(buff, i + 1, n, 0, 2);
					Array.Copy(buff, i + 3, v, 0, 2);
					tarTable.Add(new Tarpoint(BitConverter.ToUInt16(n.Reverse().ToArray(), 0), BitConverter.ToUInt16(v.Reverse().ToArray(), 0)));
				}
			}

			return tarTable;
		}
		
		public OperationResult WriteTarTable(byte adr, TarTable tarTable)
		{
			OperationResult rt;
			List<byte> cmdData = new List<byte>();

			// The old table is removed first so only the new points remain. A rejected removal or
			// the first rejected point stops the upload.
			this.Write(CommandId.RemoveTarTable, new byte[] { adr });
			rt = this.CheckStatus();
			if (rt != OperationResult.Ok)
				return rt;
			foreach (Tarpoint pt in tarTable)
			{
				cmdData.Clear();
				cmdData.Add(adr);
				// The point is sent as the address, then the bytes of N and V reversed from
				// BitConverter order, which is big-endian on a little-endian host.
				cmdData.AddRange(BitConverter.GetBytes(pt.N).Reverse());
				cmdData.AddRange(BitConverter.GetBytes(pt.V).Reverse());
				this.Write(CommandId.AddTarValue, cmdData.ToArray());
				rt = this.CheckStatus();
				if (rt != OperationResult.Ok)
					return rt;

			}

			// For an empty table this is the Ok from the removal step.
			return rt;
		}

		public OperationResult RemoveTarTable(byte adr)
		{
			this.Write(CommandId.RemoveTarTable, new byte[] { adr });
			return this.CheckStatus();
		}

		public OperationResult RemoveAllTables()
		{
			this.Write(CommandId.ClearAll);
			return this.CheckStatus();
		}

		public OperationResult SetBoudRate(BoudRate boudrate)
		{
			// The enum value goes out as one byte. The port's own BaudRate, reported by the
			// BoudRate property, is not changed here.
			this.Write(CommandId.SetBoudRate, new byte[] { (byte)boudrate });
			return this.CheckStatus();
		}
		private void Write(CommandId cmd)
		{
			this.Write(cmd, new byte[0]);
		}

		private void Write(CommandId cmd, byte[] data)
		{
			byte[] pack = new byte[data.Length + 3];
			pack[0] = START_BYTE;
			pack[1] = (byte)cmd;
			data.CopyTo(pack, 2);
			// The CRC covers the start byte, command and payload. Example: command only gives a
			// 3-byte packet, with the CRC in byte 2.
			pack[pack.Length - 1] = this.GetCRC(pack, pack.Length - 1);

			try
			{
				this.ClearStream();
				port.Write(pack, 0, pack.Length);
			}
			catch (Exception e)
			{
				throw new Exception(this.erPort.Message, e);
			}

			this.lastCmd = cmd;
		}

		private OperationResult CheckStatus()
		{
			OperationResult rt = OperationResult.Error;
			byte[] buff = null;

			if (this.ReadAll(out buff) > 1)
				if (buff[0] == (byte)this.lastCmd && buff[1] == (byte)OperationResult.Ok)
					rt = OperationResult.Ok;

			return rt;
		}

		private int ReadAll(out byte[] buff)
		{
			buff = new byte[0];
			byte[] pack = new byte[0];
			int bufsize = 0;
			DateTime time;
			TimeSpan timeout;

			time = DateTime.Now;
			// Busy-waits, restarting the clock whenever BytesToRead grows. It ends once no new
			// byte has arrived for readTimeOut ms.
			do
			{
				if (bufsize < this.port.BytesToRead)
				{
					time = DateTime.Now;
					bufsize = this.port.BytesToRead;
				}
				timeout = DateTime.Now - time;
			} while (timeout.TotalMilliseconds <= this.readTimeOut);

			pack = new byte[this.port.BytesToRead];
			if (pack.Length == 0)
				throw this.erTime;
			this.port.Read(pack, 0, pack.Length);

			if (pack[0] != START_BYTE)
			{
				this.ClearStream();
				throw this.erHead;
			}

			// Running this CRC over a packet that includes its own CRC byte gives 0 when the
			// packet is intact.
			if (this.GetCRC(pack, pack.Length) != 0)
				throw this.erCRC;

			if (pack.Length > 1)
			{
				// Start byte and CRC are dropped: 36, 0x0E, 1, 2, crc becomes {0x0E, 1, 2}, and 3
				// is returned.
				buff = new byte[pack.Length - 2];
				Array.Copy(pack, 1, buff, 0, pack.Length - 2);
			}

			return buff.Length;
		}

		

		private void ClearStream()
		{
			if (this.port.BytesToRead > 0)
				this.port.ReadExisting();
		}

		/// <summary>
		/// A reflected CRC-8 with polynomial 0x8C and initial value 0, shifting right over each
		/// byte.
		/// </summary>
		private byte GetCRC(byte[] pcBlock, int len)
		{
			byte crc = 0;
			byte i, data;
			int pos = 0;

			while (len-- > 0)
			{
				data = pcBlock[pos++];
				crc = (byte)(crc ^ data);
				for (i = 0; i < 8; i++)
				{
					if (((crc & 0x01)) != 0)
						crc = (byte)((crc >> 1) ^ 0x8C);
					else
						crc >>= 1;
				}
			}

			return (crc);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					// Only the reference is dropped. The port is not closed here.
					this.port = null;
				}
			}
			this.disposed = true;
		}

		~Tablo()
		{
			this.Dispose(false);
		}

		
	}

}
