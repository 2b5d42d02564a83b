// Stands in for SQL Server, which can't be had here: a listener on 127.0.0.1 that speaks the part
// of TDS 7.4 that System.Data.SqlClient uses and hands each statement on to PostgreSQL through
// Npgsql, one PostgreSQL connection per client connection. The statements it runs are PostgreSQL
// SQL: a text command runs as written, sp_executesql runs its statement with the named
// parameters as @name placeholders, and a procedure called by name runs as the PostgreSQL
// function of that name with the parameters in order.
//
// Usage: SqlServer <port> [<Npgsql connection string>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Npgsql;

namespace SqlServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = int.Parse(args[0]);
			string postgres = args.Length > 1 ? args[1] : "Host=127.0.0.1;Port=5432;Database=dbidiom;Username=dbidiom;Password=dbidiom";

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine($"Listening on 127.0.0.1:{port}");

			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => new TdsSession(client, postgres).Run()) { IsBackground = true }.Start();
			}
		}
	}

	/// <summary>
	/// One client connection: reads request messages and answers each with one reply message.
	/// </summary>
	sealed class TdsSession
	{
		const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

		const ushort DoneMore = 0x0001, DoneError = 0x0002, DoneCount = 0x0010;

		/// <summary>
		/// LCID 1033, SQL_Latin1_General_CP1_CI_AS.
		/// </summary>
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		static readonly Dictionary<Type, byte[]> FixedTypes = new Dictionary<Type, byte[]>
		{
			[typeof(short)] = new byte[] { 0x26, 2 },
			[typeof(int)] = new byte[] { 0x26, 4 },
			[typeof(long)] = new byte[] { 0x26, 8 },
			[typeof(bool)] = new byte[] { 0x68, 1 },
			[typeof(float)] = new byte[] { 0x6D, 4 },
			[typeof(double)] = new byte[] { 0x6D, 8 },
		};

		/// <summary>
		/// By the TDS isolation level byte; snapshot runs as repeatable read.
		/// </summary>
		static readonly string[] IsolationLevels = { "READ COMMITTED", "READ UNCOMMITTED", "READ COMMITTED", "REPEATABLE READ", "SERIALIZABLE", "REPEATABLE READ" };

		public TdsSession(TcpClient client, string postgres)
		{
			Client_ = client;
			Stream_ = client.GetStream();
			Postgres_ = new NpgsqlConnection(postgres);
		}

		public void Run()
		{
			using (Client_)
			using (Postgres_)
			{
				try
				{
					for (byte[] request; null != (request = ReadMessage(out byte type));)
					{
						MemoryStream reply = new MemoryStream();
						BinaryWriter writer = new BinaryWriter(reply);

						try
						{
							switch (type)
							{
								case 0x12: PreLogin(writer); break;
								case 0x10: Login(request, writer); break;
								case 0x01: Batch(request, writer); break;
								case 0x03: Rpc(request, writer); break;
								case 0x0E: TransactionManager(request, writer); break;
								default: throw new NotSupportedException($"TDS message type 0x{type:X2}");
							}
						}
						catch (Exception e)
						{
							// The error goes back to the client; the connection stays usable.
							Error(writer, e is PostgresException pg ? pg.MessageText : e.Message);
							WriteDone(writer, Done, DoneError, 0, 0);
						}

						WriteMessage(reply.ToArray());
					}
				}
				catch (IOException)
				{
					// The client went away.
				}
			}
		}

		#region Packets

		/// <summary>
		/// Joins the packets of one message; the last has status bit 0x01. Null at the end of the
		/// stream, or at a short header.
		/// </summary>
		byte[] ReadMessage(out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;

			do
			{
				if (Stream_.ReadAtLeast(header, header.Length, false) < header.Length)
				{
					return null;
				}

				type = header[0];
				byte[] body = new byte[(header[2] << 8 | header[3]) - header.Length];
				Stream_.ReadExactly(body);
				message.Write(body);
			}
			while (0 == (header[1] & 0x01));

			return message.ToArray();
		}

		/// <summary>
		/// Sends a reply as tabular result packets no larger than the settled packet size.
		/// </summary>
		void WriteMessage(byte[] data)
		{
			int offset = 0;
			byte id = 1;

			do
			{
				int length = Math.Min(PacketSize_ - 8, data.Length - offset);
				byte[] packet = new byte[8 + length];
				packet[0] = 0x04;
				packet[1] = (byte)(offset + length == data.Length ? 0x01 : 0x00);
				packet[2] = (byte)(packet.Length >> 8);
				packet[3] = (byte)packet.Length;
				packet[6] = id++;
				Array.Copy(data, offset, packet, 8, length);
				Stream_.Write(packet);
				offset += length;
			}
			while (offset < data.Length);
		}

		#endregion

		#region Requests

		/// <summary>
		/// VERSION 16.0, ENCRYPTION not supported (the client goes on in clear), INSTOPT, THREADID,
		/// MARS off: option headers (token, big-endian offset and length), then their data.
		/// </summary>
		static void PreLogin(BinaryWriter writer)
		{
			byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
			int offset = options.Length * 5 + 1;

			for (int i = 0; i < options.Length; ++i)
			{
				writer.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
				offset += options[i].Length;
			}

			writer.Write((byte)0xFF);

			foreach (byte[] option in options)
			{
				writer.Write(option);
			}
		}

		/// <summary>
		/// Opens the PostgreSQL connection and settles the packet size that the client asks for.
		/// </summary>
		void Login(byte[] login, BinaryWriter writer)
		{
			Postgres_.Open();
			PacketSize_ = BitConverter.ToInt32(login, 8);

			EnvChange(writer, 1, BVarChar(Postgres_.Database), BVarChar(""));
			EnvChange(writer, 7, BVarByte(Collation), BVarByte());
			EnvChange(writer, 4, BVarChar(PacketSize_.ToString(CultureInfo.InvariantCulture)), BVarChar("4096"));
			Token(writer, 0xAD, t =>
			{
				t.Write((byte)1);
				t.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
				t.Write(BVarChar("PostgreSQL"));
				t.Write(new byte[] { 16, 0, 0, 0 });
			});
			WriteDone(writer, Done, 0, 0, 0);
		}

		/// <summary>
		/// ALL_HEADERS (its first DWORD is its length), then the UTF-16 text.
		/// </summary>
		void Batch(byte[] request, BinaryWriter writer)
		{
			int start = BitConverter.ToInt32(request, 0);

			Execute(writer, new NpgsqlCommand(Encoding.Unicode.GetString(request, start, request.Length - start), Postgres_), Done);
		}

		/// <summary>
		/// sp_executesql (ProcID 10) or a procedure called by name, with its parameters.
		/// </summary>
		void Rpc(byte[] request, BinaryWriter writer)
		{
			int at = BitConverter.ToInt32(request, 0);
			int nameLength = BitConverter.ToUInt16(request, at);
			string procedure = null;
			at += 2;

			if (0xFFFF == nameLength)
			{
				int id = BitConverter.ToUInt16(request, at);
				at += 2;

				if (10 != id)
				{
					throw new NotSupportedException($"RPC procedure id {id}");
				}
			}
			else
			{
				procedure = Encoding.Unicode.GetString(request, at, nameLength * 2);
				at += nameLength * 2;
			}

			at += 2; // option flags

			List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();

			while (at < request.Length)
			{
				string name = Encoding.Unicode.GetString(request, at + 1, request[at] * 2);
				at += 1 + request[at] * 2 + 1; // name, status flags
				parameters.Add(new KeyValuePair<string, object>(name, ReadValue(request, ref at) ?? DBNull.Value));
			}

			NpgsqlCommand command = new NpgsqlCommand { Connection = Postgres_ };

			if (null == procedure)
			{
				// @stmt, @params, then the named parameters.
				command.CommandText = (string)parameters[0].Value;

				foreach (KeyValuePair<string, object> parameter in parameters.Skip(2))
				{
					command.Parameters.AddWithValue(parameter.Key, parameter.Value);
				}
			}
			else
			{
				command.CommandText = $"SELECT * FROM {procedure}({string.Join(", ", parameters.Select((_, i) => "$" + (i + 1)))})";

				foreach (KeyValuePair<string, object> parameter in parameters)
				{
					command.Parameters.Add(new NpgsqlParameter { Value = parameter.Value });
				}
			}

			Execute(writer, command, DoneProc);
		}

		/// <summary>
		/// Begin (5), commit (7) and rollback (8) on the PostgreSQL connection, each answered by
		/// its ENVCHANGE with the transaction descriptor.
		/// </summary>
		void TransactionManager(byte[] request, BinaryWriter writer)
		{
			int at = BitConverter.ToInt32(request, 0);
			int type = BitConverter.ToUInt16(request, at);
			byte[] descriptor = BitConverter.GetBytes(TransactionId_);

			switch (type)
			{
				case 5:
					Postgres("BEGIN ISOLATION LEVEL " + IsolationLevels[request[at + 2]]);
					EnvChange(writer, 8, BVarByte(BitConverter.GetBytes(++TransactionId_)), BVarByte());
					break;
				case 7:
					Postgres("COMMIT");
					EnvChange(writer, 9, BVarByte(), BVarByte(descriptor));
					break;
				case 8:
					Postgres("ROLLBACK");
					EnvChange(writer, 10, BVarByte(), BVarByte(descriptor));
					break;
				default:
					throw new NotSupportedException($"Transaction manager request {type}");
			}

			WriteDone(writer, Done, 0, 0, 0);
		}

		void Postgres(string sql)
		{
			using (NpgsqlCommand command = new NpgsqlCommand(sql, Postgres_))
			{
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// INTN, BITN, FLTN and NVARCHAR (with collation; max length 0xFFFF means PLP); null for
		/// NULL.
		/// </summary>
		static object ReadValue(byte[] request, ref int at)
		{
			byte type = request[at++];

			if (0xE7 == type)
			{
				bool plp = 0xFFFF == BitConverter.ToUInt16(request, at);
				at += 2 + Collation.Length;

				if (false == plp)
				{
					int length = BitConverter.ToUInt16(request, at);
					at += 2;

					if (0xFFFF == length)
					{
						return null;
					}

					at += length;
					return Encoding.Unicode.GetString(request, at - length, length);
				}

				ulong total = BitConverter.ToUInt64(request, at);
				at += 8;

				if (ulong.MaxValue == total)
				{
					return null;
				}

				MemoryStream text = new MemoryStream();

				for (int chunk; 0 != (chunk = BitConverter.ToInt32(request, at)); at += chunk)
				{
					at += 4;
					text.Write(request, at, chunk);
				}

				at += 4;
				return Encoding.Unicode.GetString(text.ToArray());
			}

			if (type is not (0x26 or 0x68 or 0x6D))
			{
				throw new NotSupportedException($"TDS parameter type 0x{type:X2}");
			}

			int size = request[at + 1];
			int value = at + 2;
			at = value + size;

			switch (0 == size ? 0 : type)
			{
				case 0:
					return null;
				case 0x68:
					return 0 != request[value];
				case 0x6D:
					return 4 == size ? (object)BitConverter.ToSingle(request, value) : BitConverter.ToDouble(request, value);
				default:
					return size switch
					{
						1 => (short)request[value],
						2 => BitConverter.ToInt16(request, value),
						4 => BitConverter.ToInt32(request, value),
						_ => (object)BitConverter.ToInt64(request, value),
					};
			}
		}

		#endregion

		#region Replies

		/// <summary>
		/// Per result COLMETADATA, ROW tokens and a DONE with its row count; then the final done
		/// token with the affected count.
		/// </summary>
		static void Execute(BinaryWriter writer, NpgsqlCommand command, byte doneToken)
		{
			using (command)
			using (NpgsqlDataReader reader = command.ExecuteReader())
			{
				do
				{
					if (reader.FieldCount > 0)
					{
						WriteRows(writer, reader, Done == doneToken ? Done : DoneInProc);
					}
				}
				while (reader.NextResult());

				int affected = reader.RecordsAffected;
				WriteDone(writer, doneToken, affected < 0 ? (ushort)0 : DoneCount, 0, Math.Max(affected, 0));
			}
		}

		/// <summary>
		/// int, smallint and bigint as INTN; boolean as BITN; real and double as FLTN; any other
		/// type as NVARCHAR(max) with its text.
		/// </summary>
		static void WriteRows(BinaryWriter writer, NpgsqlDataReader reader, byte doneToken)
		{
			Type[] types = Enumerable.Range(0, reader.FieldCount).Select(reader.GetFieldType).ToArray();

			writer.Write((byte)0x81);
			writer.Write((ushort)types.Length);

			for (int i = 0; i < types.Length; ++i)
			{
				writer.Write(0); // user type
				writer.Write((ushort)0x0001); // nullable
				writer.Write(FixedTypes.TryGetValue(types[i], out byte[] info) ? info : new byte[] { 0xE7, 0xFF, 0xFF }.Concat(Collation).ToArray());
				writer.Write(BVarChar(reader.GetName(i)));
			}

			long rows = 0;

			for (; reader.Read(); ++rows)
			{
				writer.Write((byte)0xD1);

				for (int i = 0; i < types.Length; ++i)
				{
					object value = reader.IsDBNull(i) ? null : reader.GetValue(i);

					if (FixedTypes.ContainsKey(types[i]))
					{
						byte[] data = value switch
						{
							null => new byte[0],
							short v => BitConverter.GetBytes(v),
							int v => BitConverter.GetBytes(v),
							long v => BitConverter.GetBytes(v),
							bool v => BitConverter.GetBytes(v),
							float v => BitConverter.GetBytes(v),
							_ => BitConverter.GetBytes((double)value),
						};
						writer.Write((byte)data.Length);
						writer.Write(data);
					}
					else if (null == value)
					{
						writer.Write(ulong.MaxValue); // PLP NULL
					}
					else
					{
						byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
						writer.Write((ulong)text.Length);

						if (text.Length > 0)
						{
							writer.Write(text.Length);
							writer.Write(text);
						}

						writer.Write(0); // PLP terminator
					}
				}
			}

			WriteDone(writer, doneToken, DoneMore | DoneCount, 0xC1, rows);
		}

		static void WriteDone(BinaryWriter writer, byte token, ushort status, ushort command, long count)
		{
			writer.Write(token);
			writer.Write(status);
			writer.Write(command);
			writer.Write(count);
		}

		/// <summary>
		/// ERROR token, class 16.
		/// </summary>
		static void Error(BinaryWriter writer, string message)
		{
			Token(writer, 0xAA, t =>
			{
				t.Write(50000);
				t.Write((byte)1); // state
				t.Write((byte)16); // class
				t.Write((ushort)message.Length);
				t.Write(Encoding.Unicode.GetBytes(message));
				t.Write(BVarChar("")); // server
				t.Write(BVarChar("")); // procedure
				t.Write(0); // line
			});
		}

		static void EnvChange(BinaryWriter writer, byte type, byte[] newValue, byte[] oldValue)
		{
			Token(writer, 0xE3, t =>
			{
				t.Write(type);
				t.Write(newValue);
				t.Write(oldValue);
			});
		}

		/// <summary>
		/// A token whose body follows its two-byte length.
		/// </summary>
		static void Token(BinaryWriter writer, byte token, Action<BinaryWriter> body)
		{
			MemoryStream content = new MemoryStream();
			body(new BinaryWriter(content));
			writer.Write(token);
			writer.Write((ushort)content.Length);
			writer.Write(content.ToArray());
		}

		static byte[] BVarChar(string value)
		{
			return new[] { (byte)value.Length }.Concat(Encoding.Unicode.GetBytes(value)).ToArray();
		}

		static byte[] BVarByte(params byte[] value)
		{
			return new[] { (byte)value.Length }.Concat(value).ToArray();
		}

		#endregion

		#region Fields

		TcpClient Client_;

		NetworkStream Stream_;

		NpgsqlConnection Postgres_;

		int PacketSize_ = 4096;

		long TransactionId_;

		#endregion
	}
}
