/*
 * Singleton that prepares the SQLite files and applies query patches. Init runs InitCo, which
 * always copies doonadb.db from StreamingAssets to persistentDataPath and copies playerdb.db only
 * when absent. InitCo then records each new dbpatch row of doonadb.db in playerdb.db with patched
 * = 0, and finally runs every unpatched query on playerdb.db and marks it done. These steps must
 * happen in that order. Separately, OpenDB, the query helpers and CloseDB share one open
 * connection through fields, while the static ExecuteDataSet methods open their own connection for
 * each call.
 */
using UnityEngine;
using System;
using Mono.Data.SqliteClient;
using System.Data;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Zentabex {
    public class PatchManager : MonoBehaviour {
        static private PatchManager _instance;

        /// <summary>
        /// Shared by OpenDB, the query helpers and CloseDB. Each helper replaces dbcmd and reader,
        /// so only the latest command and reader are tracked and later closed.
        /// </summary>
        private string connection;
        private IDbConnection dbcon;
        private IDbCommand dbcmd;
        private IDataReader reader;
        private StringBuilder builder;
        private SQLiteDB db;

        /// <summary>
        /// Needs a PatchManager in a loaded scene. The first access finds it and keeps it across
        /// scene loads.
        /// </summary>
        static public PatchManager Instance {
            get {
                if (_instance == null) {
                    _instance = (PatchManager)FindObjectOfType(typeof(PatchManager));
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Keeps the first instance and destroys the GameObject of any later duplicate.
        /// </summary>
        void Awake() {
            if (_instance == null) {
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (this != _instance) {
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Returns at once, and the work continues over later frames. Code that needs the databases
        /// must wait for InitCo to finish, for example with yield return StartCoroutine(InitCo()).
        /// </summary>
        public void Init() {
            StartCoroutine(InitCo());
        }

        /// <summary>
        /// Each step is yielded so it completes before the next starts. Passing true for doonadb.db
        /// replaces the shipped game data every launch. Passing false for playerdb.db keeps the
        /// player's existing file and its patch records.
        /// </summary>
        public IEnumerator InitCo() {
            yield return StartCoroutine(CopyDB2("doonadb.db", true));
            yield return StartCoroutine(CopyDB2("playerdb.db", false));
            yield return StartCoroutine(CopyQueryPatchToPlayerDBCo());
            yield return StartCoroutine(ExcuteQueryPatchFromPlayerDBCo());
        }

        /// <summary>
        /// Runs the same steps as CopyQueryPatchToPlayerDBCo in one call, without yielding.
        /// </summary>
        private void CopyQueryPatchToPlayerDB() {
            Debug.Log("SQLiteManager.CopyQueryPatchToPlayerDB()");
            List<DBPatch> patchList = new List<DBPatch>();

            SQLiteDB sqliteGameDB = new SQLiteDB();
            SQLiteDB sqlitePlayerDB = new SQLiteDB();
            string sqliteGameDBName = Application.persistentDataPath + "/doonadb.db";
            string sqlitePlayerDBName = Application.persistentDataPath + "/playerdb.db";
            sqliteGameDB.Open(sqliteGameDBName);
            sqlitePlayerDB.Open(sqlitePlayerDBName);

            // All patches are read into memory and the reader is released before anything is
            // written to playerdb.db.
            SQLiteQuery qr = new SQLiteQuery(sqliteGameDB, "select * from dbpatch");
            while (qr.Step()) {
                DBPatch patch = new DBPatch(
                    qr.GetInteger("patchId"),
                    qr.GetString("query")
                    );
                patchList.Add(patch);
            }
            qr.Release();

            for (int i = 0; i < patchList.Count; i++) {
                int patchId = patchList[i].patchId;
                string query = patchList[i].query;

                // Only patchId is compared. If a patch already in playerdb.db has its query text
                // changed in doonadb.db, the new text is not copied.
                SQLiteQuery existQR = new SQLiteQuery(sqlitePlayerDB, "select count(*) as count from dbpatch where patchId=?");
                existQR.Bind(patchId);
                existQR.Step();
                bool notExist = existQR.GetInteger("count") == 0;
                existQR.Release();

                if (notExist) {
                    // The patched = 0 flag is what the execute step selects on, so each newly
                    // copied patch runs once on the next pass.
                    SQLiteQuery addQR = new SQLiteQuery(sqlitePlayerDB, "insert into dbpatch (patchId, query, patched) values (?, ?, 0)");
                    addQR.Bind(patchId);
                    addQR.Bind(query);
                    addQR.Step();
                    addQR.Release();
                }
            }

            sqliteGameDB.Close();
            sqlitePlayerDB.Close();
        }

        /// <summary>
        /// Coroutine form used by InitCo. All database work happens synchronously inside its first
        /// step, and it yields only once at the end, so that frame is held until the copy finishes.
        /// </summary>
        private IEnumerator CopyQueryPatchToPlayerDBCo() {
            Debug.Log("SQLiteManager.CopyQueryPatchToPlayerDB()");
            List<DBPatch> patchList = new List<DBPatch>();

            SQLiteDB sqliteGameDB = new SQLiteDB();
            SQLiteDB sqlitePlayerDB = new SQLiteDB();
            string sqliteGameDBName = Application.persistentDataPath + "/doonadb.db";
            string sqlitePlayerDBName = Application.persistentDataPath + "/playerdb.db";
            sqliteGameDB.Open(sqliteGameDBName);
            sqlitePlayerDB.Open(sqlitePlayerDBName);

            SQLiteQuery qr = new SQLiteQuery(sqliteGameDB, "select * from dbpatch");
            while (qr.Step()) {
                DBPatch patch = new DBPatch(
                    qr.GetInteger("patchId"),
                    qr.GetString("query")
                    );
                patchList.Add(patch);
            }
            qr.Release();

            // Logs how many patches doonadb.db lists, including ones already present in
            // playerdb.db.
            Debug.Log(patchList.Count);
            for (int i = 0; i < patchList.Count; i++) {
                int patchId = patchList[i].patchId;
                string query = patchList[i].query;

                SQLiteQuery existQR = new SQLiteQuery(sqlitePlayerDB, "select count(*) as count from dbpatch where patchId=?");
                existQR.Bind(patchId);
                existQR.Step();
                bool notExist = existQR.GetInteger("count") == 0;
                existQR.Release();

                if (notExist) {
                    SQLiteQuery addQR = new SQLiteQuery(sqlitePlayerDB, "insert into dbpatch (patchId, query, patched) values (?, ?, 0)");
                    addQR.Bind(patchId);
                    addQR.Bind(query);
                    addQR.Step();
                    addQR.Release();
                }
            }

            sqliteGameDB.Close();
            sqlitePlayerDB.Close();
            yield return null;
        }

        /// <summary>
        /// Runs the same steps as ExcuteQueryPatchFromPlayerDBCo in one call, without yielding.
        /// </summary>
        private void ExcuteQueryPatchFromPlayerDB() {
            Debug.Log("SQLiteManager.ExcuteQueryPatchFromPlayerDB()");
            SQLiteDB sqlitePlayerDB = new SQLiteDB();
            string sqlitePlayerDBName = Application.persistentDataPath + "/playerdb.db";
            sqlitePlayerDB.Open(sqlitePlayerDBName);

            // Pending patches are collected first and the reader released before any of them run.
            // Patches then run in the order the select returns them.
            SQLiteQuery qr = new SQLiteQuery(sqlitePlayerDB, "select * from dbpatch where patched = 0");
            List<DBPatch> patchList = new List<DBPatch>();
            while (qr.Step()) {
                DBPatch patch = new DBPatch(
                    qr.GetInteger("patchId"),
                    qr.GetString("query")
                    );
                patchList.Add(patch);
            }
            qr.Release();

            for (int i = 0; i < patchList.Count; i++) {
                int patchId = patchList[i].patchId;
                string query = patchList[i].query;

                // The patch runs before its flag is set. If running it throws, the flag stays 0
                // and it is tried again on the next launch.
                SQLiteQuery patchQR = new SQLiteQuery(sqlitePlayerDB, query);
                patchQR.Step();
                patchQR.Release();

                SQLiteQuery updateQR = new SQLiteQuery(sqlitePlayerDB, "update dbpatch set patched = 1 where patchId=?");
                updateQR.Bind(patchId);
                updateQR.Step();
                updateQR.Release();
            }
            sqlitePlayerDB.Close();
        }

        /// <summary>
        /// Coroutine form used by InitCo. It logs each query before running it and does all work
        /// before its single yield.
        /// </summary>
        private IEnumerator ExcuteQueryPatchFromPlayerDBCo() {
            Debug.Log("SQLiteManager.ExcuteQueryPatchFromPlayerDB()");
            SQLiteDB sqlitePlayerDB = new SQLiteDB();
            string sqlitePlayerDBName = Application.persistentDataPath + "/playerdb.db";
            sqlitePlayerDB.Open(sqlitePlayerDBName);

            SQLiteQuery qr = new SQLiteQuery(sqlitePlayerDB, "select * from dbpatch where patched = 0");
            List<DBPatch> patchList = new List<DBPatch>();
            while (qr.Step()) {
                DBPatch patch = new DBPatch(
                    qr.GetInteger("patchId"),
                    qr.GetString("query")
                    );
                patchList.Add(patch);
            }
            qr.Release();

            for (int i = 0; i < patchList.Count; i++) {
                int patchId = patchList[i].patchId;
                string query = patchList[i].query;
                Debug.Log(query);
                SQLiteQuery patchQR = new SQLiteQuery(sqlitePlayerDB, query);
                patchQR.Step();
                patchQR.Release();

                SQLiteQuery updateQR = new SQLiteQuery(sqlitePlayerDB, "update dbpatch set patched = 1 where patchId=?");
                updateQR.Bind(patchId);
                updateQR.Step();
                updateQR.Release();
            }

            sqlitePlayerDB.Close();
            yield return null;
        }

        public void CopyDB(string databaseFile, bool forceOverwrite) {
            string toFileName = string.Empty;

            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {

                toFileName = Application.persistentDataPath + "/" + databaseFile; //perisistent folder is writable
                if (!File.Exists(toFileName) || forceOverwrite) {
                    WWW www = new WWW("jar:file://" + Application.dataPath + "!/assets/" + databaseFile);

                    www.bytesDownloaded.ToString();
                    // Spins on the calling thread until the download finishes, so the caller is
                    // blocked the whole time.
                    while (!www.isDone) { }
                    if (File.Exists(toFileName))
                        File.Delete(toFileName);

                    File.WriteAllBytes(toFileName, www.bytes);
                    Debug.Log("copying : " + databaseFile);
                } else {
                    Debug.Log("file alreacy exist so copy is ignored : " + databaseFile);
                }
            } else {
                toFileName = Application.dataPath + "/" + databaseFile;
                if (!File.Exists(toFileName) || forceOverwrite) {
                    if (File.Exists(toFileName))
                        File.Delete(toFileName);
                    File.Copy(Application.streamingAssetsPath + "/" + databaseFile, toFileName);
                    Debug.Log("copying : " + databaseFile);
                } else {
                    Debug.Log("file alreacy exist so copy is ignored : " + databaseFile);
                }
            }
        }

        /// <summary>
        /// Targets persistentDataPath on every platform and reads the source through WWW, which can
        /// also load StreamingAssets packed inside an Android build. With forceOverwrite false, an
        /// existing file ends the coroutine without yielding to the load.
        /// </summary>
        private IEnumerator CopyDB2(string databaseFile, bool forceOverwrite) {
            string dbfilename = databaseFile;
            byte[] bytes = null;
            string fromFileName = string.Empty;
            string toFileName = Application.persistentDataPath + "/" + databaseFile;
            if (File.Exists(toFileName) && !forceOverwrite) {
                Debug.Log("Copy is skipped : " + databaseFile);
                yield break;
            }

            fromFileName = Application.streamingAssetsPath + "/" + dbfilename;
            WWW www = new WWW(fromFileName);
            // Waits across frames until the load finishes.
            yield return www;
            bytes = www.bytes;
            // A null or empty result, such as from a missing source file, leaves the destination
            // untouched and logs nothing. FileMode.Create truncates an existing file before the
            // bytes are written.
            if (bytes != null && bytes.Length > 0) {
                using (FileStream fs = new FileStream(toFileName, FileMode.Create, FileAccess.Write)) {
                    fs.Write(bytes, 0, bytes.Length);
                    Debug.Log("Copy is complete : " + databaseFile);
                }
            }
        }

        //열다
        private void OpenDB(string databaseFile) {
            // On Android and iOS the file is opened in persistentDataPath, where CopyDB puts it, on
            // every other platform in Application.dataPath.
            string toFileName = string.Empty;
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
                toFileName = Application.persistentDataPath + "/" + databaseFile; //폴더는 persistent폴더
            } else {
                toFileName = Application.dataPath + "/" + databaseFile;
            }

            // Builds the "URI=file:" connection string form this Mono SQLite provider takes. The
            // connection stays open in dbcon until CloseDB.
            connection = "URI=file:" + toFileName;
            Debug.Log("Stablishing connection to: " + connection);
            dbcon = new SqliteConnection(connection);
            dbcon.Open();
        }

        //닫다
        public void CloseDB() {
            //닫는 구문
            reader.Close();
            // Closes the reader, then the command, then the connection. All three must be set,
            // meaning OpenDB and at least one helper query ran first. Otherwise this throws
            // NullReferenceException.
            reader = null;
            dbcmd.Dispose();
            dbcmd = null;
            dbcon.Close();
            dbcon = null;
        }

        //쿼리
        public IDataReader BasicQuery(string query) {
            // Returns the shared reader for the caller to read. The next helper call replaces the
            // field, and CloseDB closes only the latest reader.
            dbcmd = dbcon.CreateCommand();
            dbcmd.CommandText = query;
            reader = dbcmd.ExecuteReader();
            return reader;
        }

        // 테이블 만들기, 컬럼 정의로 name은 테이블이름, col은 컬럼, colType은 컬럼에 들어갈 타입을 뜻함
        public bool CreateTable(string name, string[] col, string[] colType) {
            // col and colType are parallel arrays. col must be non-empty and colType at least as
            // long. For example, ("item", {"id","name"}, {"INTEGER","TEXT"}) gives "CREATE TABLE
            // item(id INTEGER, name TEXT)". Errors while building the text are outside the try and
            // propagate. Only execution errors are logged and turned into false.
            string query = "CREATE TABLE " + name + "(" + col[0] + " " + colType[0];
            for (int i = 1; i < col.Length; i++) {
                query += ", " + col[i] + " " + colType[i];
            }
            query += ")";
            try {
                dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                reader = dbcmd.ExecuteReader();
            } catch (Exception e) {
                Debug.Log(e);
                return false;
            }
            return true;
        }

        public int InsertIntoSingle(string tableName, string colName, string value) {
            // value is inserted verbatim, so string values must already carry their quotes, as in
            // "'sword'". Returns 1 on success, or 0 after logging an execution error.
            string query = "INSERT INTO " + tableName + "(" + colName + ") VALUES (" + value + ")";
            try {
                dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                reader = dbcmd.ExecuteReader();
            } catch (Exception e) {
                Debug.Log(e);
                return 0;
            }
            return 1;
        }

        // INSERT INTO table_name (column1,column2,column3,...)
        // VALUES (value1,value2,value3,...);    //특정 컬럼에 삽입
        public int InsertIntoSpecific(string tableName, string[] col, string[] values) {
            // values is indexed by col's length, so it needs at least that many entries and any
            // extras are ignored. For example, ("t", {"a","b"}, {"1","'x'"}) gives "INSERT INTO
            // t(a, b) VALUES (1, 'x')".
            string query = "INSERT INTO " + tableName + "(" + col[0];
            for (int i = 1; i < col.Length; i++) {
                query += ", " + col[i];
            }
            query += ") VALUES (" + values[0];
            for (int i = 1; i < col.Length; i++) {
                query += ", " + values[i];
            }
            query += ")";
            Debug.Log(query);
            try {
                dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                reader = dbcmd.ExecuteReader();
            } catch (Exception e) {
                Debug.Log(e);
                return 0;
            }
            return 1;
        }

        // INSERT INTO table_name
        // VALUES (value1,value2,value3,...);    //컬럼없이 삽입
        public int InsertInto(string tableName, string[] values) {
            // Supplies values for every column in the table's declared order. values must hold at
            // least one entry.
            string query = "INSERT INTO " + tableName + " VALUES (" + values[0];
            for (int i = 1; i < values.Length; ++i) {
                query += ", " + values[i];
            }
            query += ")";
            try {
                dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                reader = dbcmd.ExecuteReader();
            } catch (Exception e) {
                Debug.Log(e);
                return 0;
            }
            return 1;
        }

        // 테이블, 선택할 컬럼(SELECT), 체크할 컬럼(Check), 체크(크,작,같), 해당 벨류
        // SELECT column1,column2,... FROM table_name
        // WHERE column3 operator value;    //특정 컬럼에서 조건에 맞는 값을 선택
        public ArrayList SingleSelectWhere(string tableName, string itemToSelect, string wCol, string wPar, string wValue) {
            // The condition parts are joined with no spaces. For example, ("item", "name",
            // "level", ">", "3") gives "SELECT name FROM item WHERE level>3". There is no try
            // here, so errors propagate, and the reader is left open.
            string query = "SELECT " + itemToSelect + " FROM " + tableName + " WHERE " + wCol + wPar + wValue;
            Debug.Log("SingleSelectWhere() : " + query);
            dbcmd = dbcon.CreateCommand();
            dbcmd.CommandText = query;
            reader = dbcmd.ExecuteReader();

            string[] outputList = new string[reader.FieldCount];
            Debug.Log(outputList.Length);
            ArrayList output = new ArrayList();
            while (reader.Read()) {
                // Each row gets a fresh array, so rows already added to output are not
                // overwritten. Every field is read as a string.
                outputList = new string[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; ++i) {
                    Debug.Log(reader.GetString(i));
                    outputList[i] = reader.GetString(i);
                }
                output.Add(outputList);
            }
            return output;
        }

        /// <summary>
        /// Android and iOS read from persistentDataPath, every other platform from
        /// Application.dataPath, as CopyDB places the file.
        /// </summary>
        public static string GetConStr(string databaseFile) {
            // Returns a full connection string, not a bare path. Mobile builds use
            // persistentDataPath and other builds use Application.dataPath.
            string toFileName = string.Empty;
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
                toFileName = "URI=file:" + Application.persistentDataPath + "/" + databaseFile; //폴더는 persistent폴더
            } else {
                toFileName = "URI=file:" + Application.dataPath + "/" + databaseFile;
            }
            return toFileName;
        }

        /// <summary>
        /// Takes a command from the caller and points it at a new connection to the given file.
        /// Each result set becomes a DataTable whose column names and types come from the reader. A
        /// statement that returns no rows, such as an insert, leaves HasRows false and yields an
        /// empty DataSet. The loop also stops at the first result set without rows.
        /// </summary>
        public static DataSet ExecuteDataSet(string databaseFile, SqliteCommand command) {
            SqliteConnection conn = new SqliteConnection(GetConStr(databaseFile));
            SqliteCommand cmd = command;
            cmd.Connection = conn;
            conn.Open();
            SqliteDataReader reader = cmd.ExecuteReader();

            DataSet ds = new DataSet();

            while (reader.HasRows) {
                DataTable table = new DataTable();
                int columnCount = reader.FieldCount;
                for (int i = 0; i < columnCount; i++) {
                    table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                }
                // BeginLoadData suspends notifications, index upkeep and constraints while the
                // rows are added. EndLoadData turns them back on.
                table.BeginLoadData();

                object[] values = new object[columnCount];

                while (reader.Read()) {
                    for (int i = 0; i < columnCount; i++) {
                        values[i] = reader[i];
                    }
                    table.Rows.Add(values);
                }

                table.EndLoadData();

                ds.Tables.Add(table);

                if (!reader.NextResult()) break;
            }
            // The connection is closed before returning, so the DataSet holds only copied data.
            reader.Close();
            reader.Dispose();
            conn.Close();
            return ds;
        }

        /// <summary>
        /// Same reading loop as the command overload, but it builds its own command from plain SQL
        /// text. Developer's Put...ToDB methods use this form for their inserts.
        /// </summary>
        public static DataSet ExecuteDataSet(string databaseFile, string query) {
            string conStr = GetConStr(databaseFile);
            SqliteConnection conn = new SqliteConnection(conStr);
            SqliteCommand command = new SqliteCommand();
            command.Connection = conn; ;
            command.CommandText = query;
            conn.Open();

            SqliteDataReader reader = command.ExecuteReader();

            DataSet ds = new DataSet();

            while (reader.HasRows) {
                DataTable table = new DataTable();
                int columnCount = reader.FieldCount;
                for (int i = 0; i < columnCount; i++) {
                    table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                }
                table.BeginLoadData();

                object[] values = new object[columnCount];

                while (reader.Read()) {
                    for (int i = 0; i < columnCount; i++) {
                        values[i] = reader[i];
                    }
                    table.Rows.Add(values);
                }

                table.EndLoadData();

                ds.Tables.Add(table);

                if (!reader.NextResult()) break;
            }
            reader.Close();
            reader.Dispose();
            conn.Close();

            return ds;
        }
    }
}
