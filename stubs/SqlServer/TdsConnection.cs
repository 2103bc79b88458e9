// Stand-in for SQL Server's network side: one client connection of System.Data.SqlClient, in the published TDS
// protocol (version 7.4) as far as the logging service (SolreLor) uses it: pre-login (no encryption), a SQL logon,
// SQL batches, RPC requests (sp_executesql, stored procedures by name), transaction manager requests (begin,
// commit, rollback) and attention. The statements are run by the connection's Session (SQLite); results go
// back as int, bigint, datetime and nvarchar(max) columns, failures as ERROR tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    internal class TdsConnection
    {
        // Packet types
        private const byte SqlBatch = 1, RpcRequest = 3, TabularResult = 4, Attention = 6, TransactionManagerRequest = 14,
            Login7 = 16, PreLogin = 18;
        // Tokens
        private const byte ColumnMetadata = 0x81, RowToken = 0xD1, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF,
            ErrorToken = 0xAA, EnvironmentChange = 0xE3, LoginAck = 0xAD, ReturnStatus = 0x79;
        // DONE status bits
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        // Data types
        private const byte IntN = 0x26, DateTimeN = 0x6F, NVarChar = 0xE7, NText = 0x63;
        // Transaction manager requests
        private const ushort BeginTransaction = 5, CommitTransaction = 7, RollbackTransaction = 8;

        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
        private static readonly byte[] Version = { 9, 0, 0x13, 0x88 };   // 9.0.5000

        private readonly TcpClient myClient;
        private readonly Stream myStream;
        private readonly BinaryWriter myTokens = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
        private int myPacketSize = 4096;
        private Session mySession;
        private long myTransactionId;

        internal TdsConnection(TcpClient client)
        {
            myClient = client;
            myStream = client.GetStream();
        }

        internal void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    switch (type)
                    {
                        case PreLogin: WritePreLogin(); break;
                        case Login7: LogOn(message); break;
                        case SqlBatch: RunBatch(message); break;
                        case RpcRequest: RunRpc(message); break;
                        case TransactionManagerRequest: RunTransactionRequest(message); break;
                        // SQL Server stops the running request before it acknowledges an
                        // attention. Here messages are handled one at a time, so nothing is
                        // running when one arrives and the DONE with the attention bit is all that
                        // is sent.
                        case Attention: WriteDone(Done, DoneAttention, 0); break;
                        default: WriteError(new NotSupportedException("TDS packet type " + type + " is not supported."), Done); break;
                    }
                    Send(TabularResult, TakeTokens());
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (mySession != null)
                    mySession.Dispose();
                myClient.Close();
            }
        }

        private byte[] ReadMessage(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(header))
                    return null;
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(body))
                    return null;
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 1) == 0);   // until the end-of-message packet
            return message.ToArray();
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int offset = 0, read; offset < buffer.Length; offset += read)
            {
                read = myStream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                    return false;
            }
            return true;
        }

        private void Send(byte type, byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(myPacketSize - 8, data.Length - offset);
                byte[] packet = new byte[length + 8];
                packet[0] = type;
                packet[1] = (byte)(offset + length == data.Length ? 1 : 0);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                // SQL Server puts its session id in bytes 4 and 5 of each packet header; in this
                // stub they stay 0.
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                myStream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        private byte[] TakeTokens()
        {
            MemoryStream stream = (MemoryStream)myTokens.BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }

        // The options VERSION, ENCRYPTION (not supported), INSTOPT and MARS (both off), then their values.
        private void WritePreLogin()
        {
            byte[][] values = { new byte[] { Version[0], Version[1], Version[2], Version[3], 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] options = { 0, 1, 2, 4 };
            int offset = options.Length * 5 + 1;
            for (int ix = 0; ix < options.Length; ix++)
            {
                myTokens.Write(options[ix]);
                WriteBigEndian((ushort)offset);
                WriteBigEndian((ushort)values[ix].Length);
                offset += values[ix].Length;
            }
            myTokens.Write((byte)0xFF);
            foreach (byte[] value in values)
                myTokens.Write(value);
        }

        // LOGIN7: the packet size asked for and the database (Initial Catalog) are taken; any logon is accepted.
        private void LogOn(byte[] message)
        {
            int packetSize = BitConverter.ToInt32(message, 8);
            if (packetSize >= 512 && packetSize <= 32767)
                myPacketSize = packetSize;
            string database = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
            if (database.Length == 0)
                database = "master";
            mySession = new Session(database);

            WriteEnvironmentChange(1, database, "master");
            WriteEnvironmentChange(4, myPacketSize.ToString(CultureInfo.InvariantCulture), "4096");
            WriteEnvironmentChange(7, Collation, new byte[0]);

            string program = "SQL Server stand-in";
            myTokens.Write(LoginAck);
            myTokens.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            myTokens.Write((byte)1);                                // T-SQL
            myTokens.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });  // TDS 7.4
            WriteBVarChar(program);
            myTokens.Write(Version);
            WriteDone(Done, 0, 0);
        }

        private void RunBatch(byte[] message)
        {
            int headers = BitConverter.ToInt32(message, 0);
            string text = Encoding.Unicode.GetString(message, headers, message.Length - headers);
            RunStatements(delegate(out int affected) { return mySession.Execute(text, new List<KeyValuePair<string, object>>(), out affected); }, Done);
        }

        private void RunRpc(byte[] message)
        {
            RunStatements(delegate(out int affected) { return Call(message, out affected); }, DoneProc);
        }

        // One RPC: sp_executesql (by name or by its id, 10) with the statement, the parameter declarations and the
        // values, or a stored procedure by name with its parameters.
        private List<ResultSet> Call(byte[] message, out int recordsAffected)
        {
            int position = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, position);
            position += 2;
            string procedure;
            if (nameLength == 0xFFFF)
            {
                // Only id 10 is recognised. SQL Server also runs its other special procedure ids,
                // such as sp_prepare and sp_execute; here these give an empty name, which goes to
                // Session.Call as it is.
                procedure = BitConverter.ToUInt16(message, position) == 10 ? "sp_executesql" : "";
                position += 2;
            }
            else
            {
                procedure = Encoding.Unicode.GetString(message, position, nameLength * 2);
                position += nameLength * 2;
            }
            position += 2;  // option flags

            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (position < message.Length)
            {
                string name = Encoding.Unicode.GetString(message, position + 1, message[position] * 2);
                position += 1 + message[position] * 2 + 1;     // name and status flags
                parameters.Add(new KeyValuePair<string, object>(name, ReadValue(message, ref position)));
            }

            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                return mySession.Call(procedure, parameters, out recordsAffected);
            string statement = (string)parameters[0].Value;
            parameters.RemoveRange(0, Math.Min(2, parameters.Count));
            return mySession.Execute(statement, parameters, out recordsAffected);
        }

        private void RunTransactionRequest(byte[] message)
        {
            int position = BitConverter.ToInt32(message, 0);
            byte[] none = new byte[0];
            try
            {
                switch (BitConverter.ToUInt16(message, position))
                {
                    case BeginTransaction:
                        mySession.Begin();
                        WriteEnvironmentChange(8, BitConverter.GetBytes(++myTransactionId), none);
                        break;
                    case CommitTransaction:
                        mySession.Commit();
                        WriteEnvironmentChange(9, none, BitConverter.GetBytes(myTransactionId));
                        break;
                    case RollbackTransaction:
                        mySession.Rollback();
                        WriteEnvironmentChange(10, none, BitConverter.GetBytes(myTransactionId));
                        break;
                    default:
                        throw new NotSupportedException("Transaction manager request " + BitConverter.ToUInt16(message, position) + " is not supported.");
                }
                WriteDone(Done, 0, 0);
            }
            catch (Exception e)
            {
                WriteError(e, Done);
            }
        }

        private delegate List<ResultSet> Statements(out int recordsAffected);

        // A batch answers each result with DONE, an RPC with DONEINPROC and ends with RETURNSTATUS and DONEPROC.
        private void RunStatements(Statements statements, byte endToken)
        {
            List<ResultSet> results;
            int recordsAffected;
            try
            {
                results = statements(out recordsAffected);
            }
            catch (Exception e)
            {
                WriteError(e, endToken);
                return;
            }

            byte resultToken = endToken == Done ? Done : DoneInProc;
            foreach (ResultSet result in results)
            {
                WriteResult(result);
                WriteDone(resultToken, DoneMore | DoneCount, result.Rows.Count);
            }
            if (endToken == Done)
            {
                WriteDone(Done, recordsAffected >= 0 ? DoneCount : (ushort)0, Math.Max(recordsAffected, 0));
                return;
            }
            if (recordsAffected >= 0)
                WriteDone(DoneInProc, DoneMore | DoneCount, recordsAffected);
            // The return status is always 0 in this stub, where SQL Server sends the value the
            // procedure returned.
            myTokens.Write(ReturnStatus);
            myTokens.Write(0);
            WriteDone(DoneProc, 0, 0);
        }

        // The column types come from the declared types and the values: integers as int (bigint where declared so
        // or too large), dates as datetime, everything else as nvarchar(max).
        private void WriteResult(ResultSet result)
        {
            int count = result.Names.Length;
            byte[] types = new byte[count];
            byte[] lengths = new byte[count];
            myTokens.Write(ColumnMetadata);
            myTokens.Write((ushort)count);
            for (int ix = 0; ix < count; ix++)
            {
                string declared = result.DeclaredTypes[ix].ToUpperInvariant();
                bool integers = declared.Contains("INT"), large = declared.Contains("BIGINT"), text = false;
                foreach (object[] row in result.Rows)
                {
                    if (row[ix] is long)
                    {
                        integers = true;
                        large |= (long)row[ix] < int.MinValue || (long)row[ix] > int.MaxValue;
                    }
                    else if (row[ix] != DBNull.Value)
                        text = true;
                }
                types[ix] = declared.Contains("DATE") ? DateTimeN : integers && !text ? IntN : NVarChar;
                lengths[ix] = (byte)(types[ix] == IntN ? (large ? 8 : 4) : 8);

                myTokens.Write(0);              // user type
                myTokens.Write((ushort)1);      // nullable
                myTokens.Write(types[ix]);
                if (types[ix] == NVarChar)
                {
                    myTokens.Write((ushort)0xFFFF);
                    myTokens.Write(Collation);
                }
                else
                    myTokens.Write(lengths[ix]);
                WriteBVarChar(result.Names[ix]);
            }

            foreach (object[] row in result.Rows)
            {
                myTokens.Write(RowToken);
                for (int ix = 0; ix < count; ix++)
                    WriteValue(types[ix], lengths[ix], row[ix]);
            }
        }

        private void WriteValue(byte type, byte length, object value)
        {
            if (type == NVarChar)
            {
                if (value == DBNull.Value)
                {
                    myTokens.Write(ulong.MaxValue);
                    return;
                }
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                myTokens.Write((ulong)text.Length);
                if (text.Length > 0)
                {
                    myTokens.Write(text.Length);
                    myTokens.Write(text);
                }
                myTokens.Write(0);
                return;
            }
            if (value == DBNull.Value)
            {
                myTokens.Write((byte)0);
                return;
            }
            myTokens.Write(length);
            if (type == DateTimeN)
            {
                DateTime date = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                myTokens.Write((date.Date - BaseDate).Days);
                myTokens.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
            }
            else if (length == 8)
                myTokens.Write((long)value);
            else
                myTokens.Write((int)(long)value);
        }

        // A parameter's TYPE_INFO and value, for the types SqlClient sends for int, bigint, datetime, nvarchar
        // and ntext parameters.
        private static object ReadValue(byte[] message, ref int position)
        {
            byte type = message[position++];
            switch (type)
            {
                case IntN:
                case DateTimeN:
                {
                    int length = message[position + 1];
                    position += 2 + length;
                    if (length == 0)
                        return DBNull.Value;
                    int start = position - length;
                    if (type == DateTimeN)
                        return BaseDate.AddDays(BitConverter.ToInt32(message, start)).AddMilliseconds(BitConverter.ToUInt32(message, start + 4) / 0.3);
                    return length == 8 ? BitConverter.ToInt64(message, start) : (long)BitConverter.ToInt32(message, start);
                }
                case NVarChar:
                {
                    int maximum = BitConverter.ToUInt16(message, position);
                    position += 2 + Collation.Length;
                    if (maximum == 0xFFFF)
                        return ReadPartiallyLengthPrefixed(message, ref position);
                    int length = BitConverter.ToUInt16(message, position);
                    position += 2;
                    if (length == 0xFFFF)
                        return DBNull.Value;
                    position += length;
                    return Encoding.Unicode.GetString(message, position - length, length);
                }
                case NText:
                {
                    position += 4 + Collation.Length;
                    int length = BitConverter.ToInt32(message, position);
                    position += 4;
                    if (length == -1)
                        return DBNull.Value;
                    position += length;
                    return Encoding.Unicode.GetString(message, position - length, length);
                }
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        private static object ReadPartiallyLengthPrefixed(byte[] message, ref int position)
        {
            ulong total = BitConverter.ToUInt64(message, position);
            position += 8;
            if (total == ulong.MaxValue)
                return DBNull.Value;
            StringBuilder text = new StringBuilder();
            for (int length; (length = BitConverter.ToInt32(message, position)) != 0; position += length)
            {
                position += 4;
                text.Append(Encoding.Unicode.GetString(message, position, length));
            }
            position += 4;
            return text.ToString();
        }

        private void WriteDone(byte token, ushort status, long count)
        {
            myTokens.Write(token);
            myTokens.Write(status);
            myTokens.Write((ushort)0);
            myTokens.Write(count);
        }

        private void WriteError(Exception e, byte endToken)
        {
            SqlError error = e as SqlError;
            string server = "localhost";
            myTokens.Write(ErrorToken);
            myTokens.Write((ushort)(4 + 1 + 1 + 2 + e.Message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            myTokens.Write(error != null ? error.Number : 50000);
            myTokens.Write((byte)1);    // state
            myTokens.Write((byte)16);   // class: an error the user can correct
            myTokens.Write((ushort)e.Message.Length);
            myTokens.Write(Encoding.Unicode.GetBytes(e.Message));
            WriteBVarChar(server);
            WriteBVarChar("");
            myTokens.Write(1);          // line
            WriteDone(endToken, DoneError, 0);
        }

        private void WriteEnvironmentChange(byte type, string newValue, string oldValue)
        {
            myTokens.Write(EnvironmentChange);
            myTokens.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
            myTokens.Write(type);
            WriteBVarChar(newValue);
            WriteBVarChar(oldValue);
        }

        private void WriteEnvironmentChange(byte type, byte[] newValue, byte[] oldValue)
        {
            myTokens.Write(EnvironmentChange);
            myTokens.Write((ushort)(1 + 1 + newValue.Length + 1 + oldValue.Length));
            myTokens.Write(type);
            myTokens.Write((byte)newValue.Length);
            myTokens.Write(newValue);
            myTokens.Write((byte)oldValue.Length);
            myTokens.Write(oldValue);
        }

        private void WriteBVarChar(string text)
        {
            myTokens.Write((byte)text.Length);
            myTokens.Write(Encoding.Unicode.GetBytes(text));
        }

        private void WriteBigEndian(ushort value)
        {
            myTokens.Write((byte)(value >> 8));
            myTokens.Write((byte)value);
        }
    }
}
