// Replacement for the SQLite plugin the scripts use (SQLiteDB, SQLiteQuery), over the
// Microsoft.Data.Sqlite package: Open, Close, Step, Bind (positional ?), GetString, GetInteger, Release.
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

public class SQLiteDB
{
    internal SqliteConnection connection;

    public void Open(string path)
    {
        connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        connection.Open();
    }

    public void Close()
    {
        connection?.Close();
        connection = null;
    }
}

public class SQLiteQuery
{
    readonly SqliteCommand command;
    readonly List<object> binds = new List<object>();
    SqliteDataReader reader;

    public SQLiteQuery(SQLiteDB db, string sql)
    {
        command = db.connection.CreateCommand();
        command.CommandText = sql;
    }

    /// <summary>Gives the next positional ? its value, in order.</summary>
    public void Bind(object value) => binds.Add(value);

    /// <summary>Runs the statement on the first call; true while a row is there to read.</summary>
    public bool Step()
    {
        if (reader == null)
        {
            for (int i = 0; i < binds.Count; i++) command.Parameters.AddWithValue("?" + (i + 1), binds[i]);
            command.CommandText = Positional(command.CommandText);
            reader = command.ExecuteReader();
        }
        return reader.Read();
    }

    /// <summary>Numbers the ? marks outside quotes (?1, ?2, ...) so each takes its bind.</summary>
    static string Positional(string sql)
    {
        var sb = new System.Text.StringBuilder();
        int n = 0;
        char quote = '\0';
        foreach (char c in sql)
        {
            if (quote != '\0') { if (c == quote) quote = '\0'; sb.Append(c); }
            else if (c == '\'' || c == '"') { quote = c; sb.Append(c); }
            else if (c == '?') sb.Append('?').Append(++n);
            else sb.Append(c);
        }
        return sb.ToString();
    }

    public string GetString(string column)
    {
        object v = reader[column];
        return v is System.DBNull ? null : v.ToString();
    }

    public int GetInteger(string column)
    {
        object v = reader[column];
        return v is System.DBNull ? 0 : System.Convert.ToInt32(v);
    }

    public void Release()
    {
        reader?.Dispose();
        command.Dispose();
    }
}
