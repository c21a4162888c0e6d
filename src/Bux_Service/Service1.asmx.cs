/*
 * Exposes web methods that exchange zip files with clients through a directory named in an INI
 * file, plus MySQL helpers. Each web method first calls ReadINI, which sets pathDir and creates
 * that directory. The send methods write the byte arrays from the b01 column of incoming rows into
 * it. BUX_Get reads matching zip files back into a table and deletes them. The database helpers
 * share one MySqlConnection field opened by SetConnection and build statements from dictionaries
 * through AddParams.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;
using System.IO;
using System.Globalization;
using MySqlConnector;

using CaldeDor;

namespace Bux_Service
{
    /// <summary>
    /// Сводное описание для Service1
    /// </summary>
    [WebService(Namespace = "CaldeDor")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Service1 : System.Web.Services.WebService
    {
        public DataSet dataSet = new DataSet();
        public DataTable DT = null;
        public DataSet DS1 = null;
        IniFile INI = null;
        /// <summary>
        /// Set by ReadINI; file names are appended to it directly, so the configured value needs a
        /// trailing separator for files to land inside the directory.
        /// </summary>
        string pathDir = string.Empty;

        public string pathWebMail = string.Empty;
        public string pathInBox = string.Empty;
        public string pathOutBox = string.Empty;

        /// <summary>
        /// Result code of EVRIVIK_BUX_Sent: "0" on success, "-1" when a written file is not found
        /// afterwards.
        /// </summary>
        public string kod = string.Empty;
        
        public FileInfo[] files = null;
        public DirectoryInfo dir = null;
        /// <summary>
        /// Used by SetConnection for every helper below; charset cp1251 sets the text encoding of
        /// the session.
        /// </summary>
        public string connectstr = "User id  =evisa;password=;server=dbserver.example;charset=cp1251;database=consul";
        public string connectstr1 = "User id  =evisa;password=;server=dbserver.example;charset=cp1251;database=webmailer";
        MySqlConnection conn = null;
        
        /// <summary>
        /// Отправка файла из текущей прогарммы в КУ
        /// </summary>
        /// <param name="dtb"> DataTable, который содержит имя файла csv+zip, длину файла и образ файла  </param>
        [WebMethod]
        public string EVRIVIK_BUX_Sent(DataTable dtb)
        {
            // Reset at each call so a "-1" left by an earlier call on this instance is not
            // returned.
            kod = "0";
            string FileName = string.Empty;
            // ReadINI must run before any path is built, since it fills pathDir.
            if (ReadINI() == -1) return "-1";   //Если нет настроек возвращаем OnlineParam.Error.Code       
            try
            {
                foreach (DataRow dataRow in dtb.Rows)
                {
                    //ВНИМАНИЕ! Исключительная ситуация: 
                    //          если файл назначения существавал и мы его не переписали, то Reply её не пишет
                    FileName = pathDir + Path.GetFileName(dataRow["FileName"].ToString());
                    
                    // Removing an existing file first means the new bytes fully replace it.
                    if (File.Exists(FileName)) File.Delete(FileName);

                    // A DBNull cell makes this cast throw, which ends the loop in the catch below.
                    Byte[] B01 = (Byte[])dataRow["b01"];
                    if (B01 != null)
                    {
                        FileStream fs = File.Open(FileName, FileMode.Create);
                        fs.Write(B01, 0, B01.Length);
                        fs.Close();
                        fs.Dispose();
                        if (!File.Exists(FileName)) kod = "-1"; //если файл все же записался сюда не попадаем
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message.
                throw new Exception(ex.Message);
            }

            return kod;
        }
        
        [WebMethod]
        public string BUX_Sent(DataTable dtb, string Aber)
        {
            // Local variable, separate from the kod field.
            string kod = "0";
            string FileName = string.Empty;
            if (ReadINI() == -1) return "-1";   //Если нет настроек возвращаем OnlineParam.Error.Code       
            try
            {
                foreach (DataRow dataRow in dtb.Rows)
                {
                    //ВНИМАНИЕ! Исключительная ситуация: 
                    //          если файл назначения существавал и мы его не переписали, то Reply её не пишет
                    FileName = pathDir + Path.GetFileName(Aber) + ".zip";
                    if (File.Exists(FileName)) File.Delete(FileName);

                    Byte[] B01 = (Byte[])dataRow["b01"];
                    if (B01 != null)
                    {
                        FileStream fs = File.Open(FileName, FileMode.Create);
                        fs.Write(B01, 0, B01.Length);
                        fs.Close();
                        fs.Dispose();
                        if (!File.Exists(FileName)) kod = "-1"; //если файл все же записался сюда не попадаем
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return kod;
        }

        [WebMethod]
        public DataTable BUX_Get(string Aber)
        {
            // Null is returned both here and when no file matches, so callers cannot tell the two
            // cases apart.
            if (ReadINI() == -1) return null;   //Если нет настроек возвращаем OnlineParam.Error.Code
            DataTable dat = new DataTable("Data_Get");
            dat.Columns.Add(new DataColumn("FileName", System.Type.GetType("System.String")));
            dat.Columns.Add(new DataColumn("Create_Date", System.Type.GetType("System.DateTime")));
            dat.Columns.Add(new DataColumn("File_Size", System.Type.GetType("System.Int32")));
            dat.Columns.Add(new DataColumn("B01", System.Type.GetType("System.Byte[]")));

            dir = new DirectoryInfo(pathDir);
            // Prefix match: Aber "q1" finds "q1.zip" and "q1_2.zip".
            files = dir.GetFiles(Path.GetFileName(Aber) + "*.zip");

            if (files.Length == 0) return null;

            dat.Clear();

            foreach (FileInfo f in files)
            {
                FileStream fs = File.OpenRead(f.FullName);
                Byte[] B01 = new Byte[fs.Length];
                // The whole file is read with one call into a buffer sized from the stream length.
                fs.Read(B01, 0, (int)fs.Length);
                fs.Close();
                fs.Dispose();

                DataRow row = dat.NewRow();
                row["FileName"] = Path.GetFileName(f.FullName);
                row["Create_Date"] = f.CreationTime;
                row["File_Size"] = f.Length;
                row["B01"] = B01;
                dat.Rows.Add(row);

                // Deleting after reading hands each file out once; a later call with the same Aber
                // no longer finds it.
                File.Delete(f.FullName);               

            } //foreach
            return dat;
        }
        
        #region METHODS
        
        /// <summary>
        /// Считывание пути к каталогу обмена из раздела path_bux файла c:\MyKU.ini
        /// 
        /// pathDir = каталог обмена (создается, если его нет)
        /// </summary>
        /// <returns>0 при успехе, -1 если файл настроек отсутствует</returns>
        public int ReadINI()
        {         
            // Fixed settings location; without this file every web method returns its error value.
            string iniPath = "c:\\MyKU.ini";

            if (!File.Exists(iniPath)) return -1;

            INI = new IniFile(iniPath);
            // Reads key dir from section path_bux.
            pathDir = INI.IniReadValue("path_bux", "dir");
            CheckAndCreate(pathDir);

            return 0;
        }

        /// <summary>
        /// Создаем каталоги если нету
        /// </summary>
        private void CheckAndCreate(string path)
        {
            // Creation runs only when the directory is missing; a failure surfaces as a plain
            // Exception with the original message.
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns a DataSet holding a copy of sr in which DateTime columns use UTC mode.
        /// </summary>
        private DataSet SetUtcDateTime(DataTable sr)
        {
            DataSet ds = new DataSet { Locale = CultureInfo.InvariantCulture };

            // Clone copies only the schema; DateTimeMode is changed while the clone is still
            // empty, since ADO.NET refuses most mode changes once a table has rows.
            DataTable dt = sr.Clone();
            bool hasDates = false;
            foreach (DataColumn dc in dt.Columns)
            {
                if (dc.DataType != typeof(DateTime)) continue;

                dc.DateTimeMode = DataSetDateTime.Utc;
                hasDates = true;
            }

            if (hasDates)
            {
                foreach (DataRow dr in sr.Rows)
                {
                    // ImportRow copies each row into the UTC-mode clone.
                    dt.ImportRow(dr);
                }
                ds.Tables.Add(dt);
            }
            else
            {
                // A table can belong to only one DataSet, so a copy is added rather than sr
                // itself.
                ds.Tables.Add(sr.Copy());
            }

            return ds;
        }

        #endregion

        public void SetConnection()           
        {
            // An open connection is reused; a closed or missing one is replaced by a new one.
            if (conn != null && conn.State == ConnectionState.Open) return;
            conn = new MySqlConnection(connectstr);
            conn.Open();
        }       

        /// <summary>
        /// Пары "поле=@параметр" словаря через sep; значения уходят в параметры команды
        /// </summary>
        private string AddParams(MySqlCommand cmd, Dictionary<string, object> dic, string prefix, string sep)
        {
            // Example: keys name="A" and id=5 with prefix "s_" and sep "," give
            // "name=@s_name,id=@s_id", and both values are added as parameters.
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, object> kv in dic)
            {
                // The prefix keeps names distinct when Update uses the same key in SET and WHERE,
                // e.g. @s_id and @w_id.
                pairs.Add(kv.Key + "=@" + prefix + kv.Key);
                cmd.Parameters.AddWithValue("@" + prefix + kv.Key, kv.Value);
            }
            return string.Join(sep, pairs);
        }

        public long Insert(string TableName, Dictionary<string, object> dic)
        {
            SetConnection();
            MySqlCommand cmd = new MySqlCommand("", conn);
            // MySQL's INSERT ... SET form takes the same pairs that UPDATE uses.
            cmd.CommandText = "INSERT INTO " + TableName + " SET " + AddParams(cmd, dic, "s_", ",");
            cmd.ExecuteNonQuery();
            // Auto-increment id generated by this insert.
            return cmd.LastInsertedId;
        }
        public void Update(string TableName, Dictionary<string, object> dic, Dictionary<string, object> dicCondition)
        {
            SetConnection();
            MySqlCommand cmd = new MySqlCommand("", conn);
            // With dic {name:"B"} and condition {id:5}: "UPDATE t SET name=@s_name WHERE
            // id=@w_id".
            cmd.CommandText = "UPDATE " + TableName + " SET " + AddParams(cmd, dic, "s_", ",") + " WHERE " + AddParams(cmd, dicCondition, "w_", " AND ");
            cmd.ExecuteNonQuery();
        }

        public int RefreshTable(string TableName, DataTable dtb)
        {
            SetConnection();
            // Clearing first keeps Fill from appending to old rows; the returned count is the
            // number of rows loaded.
            dtb.Clear();
            return new MySqlDataAdapter("SELECT * FROM " + TableName, conn).Fill(dtb);
        }
    }
}
