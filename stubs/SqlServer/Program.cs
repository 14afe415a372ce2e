// Stands in for Microsoft SQL Server, which can't be had here. It loads src/App_Data/SydaNor.sql
// into an in-memory SQLite database and answers, over TDS 7.4 on the port that src/web.config
// names, what SqlClient sends for the Tools pages: PRELOGIN, LOGIN7 (any login), SQL batches
// and sp_executesql. Usage: dotnet run --project stubs/SqlServer -- src
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

string site = args.Length > 0 ? args[0] : "src";
byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
var db = new SqliteConnection("Data Source=:memory:");
db.Open();
using (var load = db.CreateCommand()) {
	load.CommandText = File.ReadAllText(Path.Combine(site, "App_Data", "SydaNor.sql"));
	load.ExecuteNonQuery();
}
string config = File.ReadAllText(Path.Combine(site, "web.config"));
int port = int.Parse(Regex.Match(config, @"Data Source=localhost,(\d+)").Groups[1].Value);

foreach (var address in new[] { IPAddress.Loopback, IPAddress.IPv6Loopback }) {
	var listener = new TcpListener(address, port);
	listener.Start();
	new Thread(() => {
		while (true) {
			var client = listener.AcceptTcpClient();
			new Thread(() => Serve(client)).Start();
		}
	}).Start();
}
Console.WriteLine($"SQL Server stand-in listening on localhost:{port}");

void Serve(TcpClient client) {
	using var stream = client.GetStream();
	while (ReadMessage(stream, out byte type, out byte[] body)) {
		if (type == 0x12) Send(stream, new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
		else if (type == 0x10) Send(stream, LoginAck());
		else if (type == 0x01) Send(stream, Execute(Encoding.Unicode.GetString(body.AsSpan(BitConverter.ToInt32(body, 0))), new()));
		else if (type == 0x03) Send(stream, Rpc(body));
	}
	client.Close();
}

// A message is one or more packets; the last has bit 0x01 set in its status byte.
bool ReadMessage(NetworkStream stream, out byte type, out byte[] body) {
	var message = new MemoryStream();
	var header = new byte[8];
	type = 0;
	do {
		if (!ReadFully(stream, header)) { body = null; return false; }
		type = header[0];
		var data = new byte[(header[2] << 8 | header[3]) - 8];
		if (!ReadFully(stream, data)) { body = null; return false; }
		message.Write(data);
	} while ((header[1] & 0x01) == 0);
	body = message.ToArray();
	return true;
}

bool ReadFully(NetworkStream stream, byte[] buffer) {
	try { stream.ReadExactly(buffer); return true; } catch (EndOfStreamException) { return false; } catch (IOException) { return false; }
}

void Send(NetworkStream stream, byte[] message) {
	byte packetId = 1;
	int offset = 0;
	do {
		int length = Math.Min(4088, message.Length - offset);
		bool last = offset + length == message.Length;
		stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
		stream.Write(message, offset, length);
		offset += length;
	} while (offset < message.Length);
}

byte[] LoginAck() {
	var w = new BinaryWriter(new MemoryStream());
	string program = "SydaNor stand-in";
	w.Write((byte)0xAD); w.Write((ushort)(10 + 2 * program.Length));
	w.Write((byte)1); w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
	BVarChar(w, program); w.Write(new byte[] { 16, 0, 0, 0 });
	w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7);
	w.Write((byte)5); w.Write(collation); w.Write((byte)0);
	w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * "SydaNor".Length)); w.Write((byte)1);
	BVarChar(w, "SydaNor"); BVarChar(w, "");
	Done(w, 0, 0);
	return ((MemoryStream)w.BaseStream).ToArray();
}

// RPC: ALL_HEADERS, then sp_executesql (proc id 10) with @stmt, @params and the parameters.
byte[] Rpc(byte[] body) {
	var r = new BinaryReader(new MemoryStream(body));
	r.BaseStream.Position = r.ReadInt32();
	if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10)
		return Error("Only sp_executesql is served here");
	r.ReadUInt16();
	var values = new List<(string Name, object Value)>();
	try {
		while (r.BaseStream.Position < body.Length) {
			string name = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte()));
			r.ReadByte();
			values.Add((name, ReadValue(r)));
		}
	} catch (NotSupportedException e) {
		return Error(e.Message);
	}
	return Execute((string)values[0].Value, values.Skip(2).ToList());
}

// Only nvarchar, varchar and float parameters are read here; any other type becomes an error
// reply, whereas SQL Server accepts every parameter type it defines.
object ReadValue(BinaryReader r) {
	byte type = r.ReadByte();
	if (type == 0xE7 || type == 0xA7) {
		r.ReadUInt16(); r.ReadBytes(5);
		ushort length = r.ReadUInt16();
		if (length == 0xFFFF) return null;
		var bytes = r.ReadBytes(length);
		return type == 0xE7 ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
	}
	if (type == 0x6D) {
		r.ReadByte();
		byte length = r.ReadByte();
		return length == 0 ? null : length == 4 ? r.ReadSingle() : r.ReadDouble();
	}
	throw new NotSupportedException($"Parameter type 0x{type:X2} is not served here");
}

// Runs the statements in SQLite, each parameter matched without regard to case, and writes each
// result set as COLMETADATA, ROWs and DONE; a failure becomes an ERROR token.
byte[] Execute(string sql, List<(string Name, object Value)> parameters) {
	var w = new BinaryWriter(new MemoryStream());
	lock (db) {
		try {
			using var command = db.CreateCommand();
			// The statements run in SQLite's own SQL dialect, not Transact-SQL, so syntax that
			// only SQL Server understands fails here and comes back as an error.
			command.CommandText = Regex.Replace(sql, @"@\w+", m => m.Value.ToLowerInvariant());
			foreach (var (name, value) in parameters)
				command.Parameters.AddWithValue(name.ToLowerInvariant(), value ?? DBNull.Value);
			using var reader = command.ExecuteReader();
			bool more;
			do {
				var rows = new List<object[]>();
				while (reader.Read()) {
					var row = new object[reader.FieldCount];
					reader.GetValues(row);
					rows.Add(row);
				}
				if (reader.FieldCount > 0) WriteResult(w, reader, rows);
				long count = reader.FieldCount > 0 ? rows.Count : Math.Max(reader.RecordsAffected, 0);
				more = reader.NextResult();
				Done(w, (ushort)(more ? 0x11 : 0x10), count);
			} while (more);
		} catch (Exception e) {
			return Error(e.Message);
		}
	}
	return ((MemoryStream)w.BaseStream).ToArray();
}

void WriteResult(BinaryWriter w, SqliteDataReader reader, List<object[]> rows) {
	var types = new Type[reader.FieldCount];
	w.Write((byte)0x81); w.Write((ushort)reader.FieldCount);
	for (int i = 0; i < reader.FieldCount; i++) {
		// Each column's type is taken from its first non-null value: double is sent as float, long
		// as bigint, and anything else as nvarchar, including a column whose values are all null.
		// SQL Server instead reports the column types that were declared.
		types[i] = rows.Select(row => row[i]).FirstOrDefault(value => value is not DBNull)?.GetType() ?? typeof(string);
		w.Write(0u); w.Write((ushort)0x0001);
		if (types[i] == typeof(double)) w.Write(new byte[] { 0x6D, 8 });
		else if (types[i] == typeof(long)) w.Write(new byte[] { 0x26, 8 });
		else { w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(collation); }
		BVarChar(w, reader.GetName(i));
	}
	foreach (var row in rows) {
		w.Write((byte)0xD1);
		for (int i = 0; i < row.Length; i++) {
			if (row[i] is DBNull) { if (types[i] == typeof(string)) w.Write((ushort)0xFFFF); else w.Write((byte)0); }
			else if (types[i] == typeof(double)) { w.Write((byte)8); w.Write(Convert.ToDouble(row[i])); }
			else if (types[i] == typeof(long)) { w.Write((byte)8); w.Write(Convert.ToInt64(row[i])); }
			else { var text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture)); w.Write((ushort)text.Length); w.Write(text); }
		}
	}
}

byte[] Error(string message) {
	var w = new BinaryWriter(new MemoryStream());
	w.Write((byte)0xAA); w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 1 + 4));
	// Every failure is reported as error 50000 with state 1 and class 16, whatever its cause,
	// unlike SQL Server, which sends the number, state and class of the actual error.
	w.Write(50000); w.Write((byte)1); w.Write((byte)16);
	w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message));
	BVarChar(w, ""); BVarChar(w, ""); w.Write(1);
	Done(w, 0x02, 0);
	return ((MemoryStream)w.BaseStream).ToArray();
}

void Done(BinaryWriter w, ushort status, long count) {
	w.Write((byte)0xFD); w.Write(status); w.Write((ushort)0); w.Write(count);
}

void BVarChar(BinaryWriter w, string text) {
	w.Write((byte)text.Length); w.Write(Encoding.Unicode.GetBytes(text));
}
