using System;
using System.Linq;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;

namespace CubesRolesConfigurator.Data
{
    /// <summary>
    /// Главный класс для работы со списком ролей для добавления
    /// </summary>
    public class CubeRoleList : INotifyPropertyChanged
    {
        #region NotifyClass
        /// <summary>
        /// Обработка оповещения об изменении списка ролей
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string sProp)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sProp));
            }
        }
        #endregion

        /// <summary>
        /// Основные данные
        /// </summary>
        private DataTable mainTable;

        /// <summary>
        /// filename is public and never set inside this class.
        /// </summary>
        public String filename;
        /// <summary>
        /// Вернуть основную таблицу
        /// </summary>
        public DataView MainTable
        {
            get
            {
                // Every get returns a fresh view over the same table; edits through it change the
                // shared table.
                return new DataView(mainTable);
            }
            set
            {
                this.mainTable = value.Table;
            }
        }

        /// <summary>
        /// Конструктор со стандартными данными о колонках таблицы
        /// </summary>
        public CubeRoleList()
        {
            mainTable = CreateTableStruct();
        }

        /// <summary>
        /// Создание таблицы и добавление в неё стандартных полей
        /// </summary>
        /// <returns>Таблица со всеми необходимыми полями</returns>
        private static DataTable CreateTableStruct()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Id", typeof(UInt32));
            // Id is an auto-increment primary key; ChangeStatus and the grid buttons find rows by
            // it.
            table.Columns[0].AutoIncrement = true;
            table.Columns.Add("CubeName", typeof(String));
            table.Columns.Add("FileName", typeof(String));
            table.Columns.Add("ShortFileName", typeof(String));
            table.Columns.Add("Status", typeof(String));
            // The table name is written into the saved XML; ReadXml in Load needs it to match.
            table.TableName = "MainTable";
            table.PrimaryKey = new DataColumn[]{table.Columns["Id"]};
            return table;
        }

        /// <summary>
        /// Добавить строку в таблицу из полного имени файла
        /// </summary>
        /// <param name="fileName">Полное имя XML файла роли</param>
        public void AddRow(String fileName)
        {
            DataRow newRow = mainTable.NewRow();
            newRow["FileName"] = fileName;
            // The cube name is the file's parent folder, e.g. C:\Proj\Sales\Role1.role gives
            // "Sales".
            String[] folders = Path.GetDirectoryName(fileName).Split(new char[]{Path.DirectorySeparatorChar});
            newRow["CubeName"] = folders[folders.Length-1];
            newRow["ShortFileName"] = Path.GetFileName(fileName);
            // Duplicates are checked by full path only, after the row is built; a repeat is
            // dropped without notice.
            foreach (DataRow el in mainTable.Rows)
            {
                if (el["FileName"].ToString() == fileName)
                {
                    return;
                }
            }
            mainTable.Rows.Add(newRow);
        }

        /// <summary>
        /// Сохранить основную таблицу в XML файл
        /// </summary>
        /// <param name="inFileName">Имя создаваемого файла</param>
        public void Save(String inFileName)
        {
            mainTable.WriteXml(inFileName);
        }

        /// <summary>
        /// Загрузить таблицу из XML файла
        /// </summary>
        /// <param name="inFileName">Имя загружаемого файла</param>
        public void Load(String inFileName)
        {
            // Clear keeps the schema, so the saved XML is read into the existing typed columns.
            mainTable.Clear();
            mainTable.ReadXml(inFileName);
            foreach (DataRow el in mainTable.Rows)
            {
                // Fills ShortFileName for lists saved before that column held data.
                if (el["ShortFileName"] == null || el["ShortFileName"] is System.DBNull)
                {
                    el["ShortFileName"] = Path.GetFileName(el["FileName"].ToString());
                }
            }
        }

        /// <summary>
        /// Запуск процессов на компиляцию и деплоймент
        /// </summary>
        /// <returns>Запущенный процесс деплоймента</returns>
        public static Process Deploy(DataRow el)
        {
            String filename = el["FileName"].ToString();
            String[] folders = Path.GetDirectoryName(filename).Split(new char[]{Path.DirectorySeparatorChar});
            // The .sln is first sought one level above the role's folder, e.g.
            // C:\Proj\Sales\Role1.role searches C:\Proj, then C:\Proj\Sales.
            String parentFolder = String.Join(Path.DirectorySeparatorChar.ToString(), folders, 0, folders.Length - 1);
            String[] files = Directory.GetFiles(parentFolder);
            String sln = String.Empty;
            foreach (String file in files)
            {
                if (file.EndsWith(".sln"))
                {
                    sln = file;
                    break;
                }
            }
            if (sln == String.Empty)
            {
                files = Directory.GetFiles(Path.GetDirectoryName(filename));
                foreach (String file in files)
                {
                    if (file.EndsWith(".sln"))
                    {
                        sln = file;
                        break;
                    }
                }
            }
            if (sln == String.Empty)
                throw new FileNotFoundException("No .sln found for " + filename);

            // The cube's data sources get their empty credentials filled before the build.
            foreach (String ds in Directory.GetFiles(Path.GetDirectoryName(filename), "*.ds"))
            {
                DataSource.SavePassword(ds);
            }

            String devEnv = System.Configuration.ConfigurationManager.AppSettings["DevEnv"];
            ProcessStartInfo procSI = new ProcessStartInfo();
            procSI.FileName = devEnv;
            procSI.Arguments = "\"" + sln + "\" /rebuild";
            // The redirected output is drained as it comes, so a long build log cannot fill the
            // pipe and stall devenv.
            procSI.RedirectStandardError = true; procSI.RedirectStandardOutput = true; procSI.UseShellExecute = false;
            Process proc = Process.Start(procSI);
            proc.BeginOutputReadLine(); proc.BeginErrorReadLine();
            // Blocks the calling task until the rebuild ends; a failed rebuild is not deployed.
            proc.WaitForExit();
            int rebuildCode = proc.ExitCode;
            proc.Close();
            if (rebuildCode != 0)
                throw new Exception("Rebuild of " + sln + " failed with code " + rebuildCode);
            proc = Process.Start(new ProcessStartInfo() { FileName = devEnv, 
                Arguments = "\"" + sln + "\" /deploy",
                RedirectStandardError = true, RedirectStandardOutput = true, UseShellExecute = false});
            proc.BeginOutputReadLine(); proc.BeginErrorReadLine();
            return proc;
        }
        /// <summary>
        /// Matches by Id, so detached copies from ThreadWindow update the bound row; one
        /// notification is raised even when no row matches.
        /// </summary>
        public void ChangeStatus(DataRow el, string statName)
        {
            foreach (DataRow row in this.MainTable.Table.Rows)
            {
                if (row["Id"].ToString() == el["Id"].ToString())
                {
                    row["Status"] = statName;
                }
            }
            NotifyPropertyChanged("MainTable");
        }
    }
}
