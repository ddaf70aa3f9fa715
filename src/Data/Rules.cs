/*
 * Holds one cube role file as an XmlDocument and mirrors its member names in a DataTable, exposed
 * to WPF through Data. Init loads a file and fills the table. Save, Delete and DeleteFromList
 * change the XML, write it back to the same file and keep the table in step; Save does this by
 * rebuilding the table and raising PropertyChanged. FindEmptyUsers collects members unknown to
 * Active Directory as detached rows, which another instance takes in through InitEmptyUsers for
 * display. Callers read errBuilder or GetError for problems, and Save throws when one is present.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Configuration;
using System.DirectoryServices.AccountManagement;
using System.ComponentModel;

namespace CubesRolesConfigurator.Data
{
    public class Rules: INotifyPropertyChanged
    {

        
        /// <summary>
        /// Public so that callers such as AddingUsers can read it. When it holds text, Save stops
        /// adding names and throws.
        /// </summary>
        public StringBuilder errBuilder;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string sProp)
        { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(sProp)); }

        /// <summary>
        /// The loaded role XML. data mirrors its Member/Name texts, and filename is where every
        /// edit is saved back.
        /// </summary>
        private XmlDocument doc;
        private DataTable data;
        private string filename;

        public string rolename;
        public string cubename;

        #region | Свойства |

        /// <summary>
        /// Свойство для XAML
        /// </summary>
        public DataView Data
        {
            // Each get returns a new DataView over the same table. Setting one keeps only its
            // underlying table.
            get { return new DataView(data); }
            set { data = value.Table; }
        }

        public XmlDocument Doc
        {
            get { return doc; }
            set { doc = value; }
        }

        #region | Constructor |

        /// <summary>
        /// Constructor
        /// </summary>
        public Rules()
        {
            data = CreateTableStruct();
            errBuilder = new StringBuilder();
        }

        #endregion

        /// <summary>
        /// Id auto-increments from 0. UserName holds the member text, and ShortFileName is only
        /// filled through InitEmptyUsers.
        /// </summary>
        private static DataTable CreateTableStruct()
        {
            DataTable result = new DataTable();
            result.Columns.Add("Id", typeof(uint));
            result.Columns[0].AutoIncrement = true;
            result.Columns.Add("UserName", typeof(string));
            result.Columns.Add("ShortFileName", typeof(string));
            return result;
        }

        #endregion

        #region | Init |
        /// <summary>
        /// Метод, инициализирует данные для открытого Role.role
        /// </summary>
        /// <param name="FileName"></param>
        public void Init(string FileName)
        {
            // Init must run before Save, Delete or DeleteFromList, because they use doc and
            // filename. Rows are appended to the existing table, so calling Init twice on one
            // instance lists each member twice.
            doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(FileName);
            FillTable();
            filename = FileName;
        }

        public void InitEmptyUsers(List<DataRow> emptyList)
        {
            foreach (var item in emptyList)
            {
                // Values are copied into new rows because a DataRow created by another table, such
                // as those from FindEmptyUsers, cannot be added to this one.
                DataRow r = data.NewRow();
                r["UserName"] = item["UserName"];
                r["ShortFileName"] = item["ShortFileName"];                
                data.Rows.Add(r);
            }
        }

        #endregion

        #region | FillTable |
        private void FillTable()
        {
            DataRow row;
            foreach (XmlElement element in doc.GetElementsByTagName("Member"))
            {
                row = data.NewRow();
                data.Rows.Add(row); // обязательно вначале, иначе при работе с данными будет ошибка:"Ввод строк не возможен. Строка принадлежит другой таблице"

                // The first child of each Member is taken as the name:
                // <Member><Name>DOMAIN\ivanov</Name></Member> gives 'DOMAIN\ivanov'.
                row["UserName"] = element.FirstChild.InnerText;
            }
        }
        #endregion

        /// <summary>
        /// Метод, который удаляет строки из таблицы
        /// </summary>
        public void ClearTable()
        {
            data.Rows.Clear();
        }

        /// <summary>
        /// Метод - удаляет выбранную запись их Role.role и из данных на форме
        /// </summary>
        /// <param name="user"></param>
        public void Delete(string user, DataRowView item)
        {
            Data.Table.Rows.Remove(item.Row); // Должно сработать оповещение о том, что источник данных изменился: видимо подписка на события DataTable

            // Only the first Member whose name text equals user exactly, case-sensitively, is
            // removed, and the file is saved at once.
            XmlNode node = doc.GetElementsByTagName("Members")[0];
            XmlNodeList Lst = doc.GetElementsByTagName("Member");
            XmlElement delElem = null;

            foreach (XmlElement element in Lst)
            {
                if (element.FirstChild.InnerText == user)
                {
                    delElem = element;
                    break;
                }
            }

            if (delElem != null)
                node.RemoveChild(delElem);

            doc.Save(filename);
        }

        public void DeleteFromList(string[] namelist)
        {
            foreach (var item in namelist)
            {
                // Blank entries, such as the one after a trailing ';', are skipped.
                if (!string.IsNullOrWhiteSpace(item))
                {
                    List<DataRow> delRows = new List<DataRow>();
                    foreach (DataRow row in data.Rows)
                    {
                        // Case-insensitive match of the whole trimmed name or of the login after its
                        // domain: "ivanov" matches "DOMAIN\IVANOV" but not "DOMAIN\PETROVIVANOV".
                        if (("\\" + row["UserName"].ToString().ToUpper().Trim()).EndsWith("\\" + item.ToUpper()))
                            delRows.Add(row);
                    }

                    // For each matched row, the first Member with the same exact text is removed
                    // from the XML.
                    foreach (var delrow in delRows)
                    {
                        
                        XmlNode node = doc.GetElementsByTagName("Members")[0];
                        XmlNodeList Lst = doc.GetElementsByTagName("Member");
                        XmlElement delElem = null;

                        foreach (XmlElement element in Lst)
                        {
                            if (element.FirstChild.InnerText == delrow["UserName"].ToString())
                            {
                                delElem = element;
                                break;
                            }
                        }

                        if (delElem != null)
                            node.RemoveChild(delElem);
                    }
                    // The file is saved once per name. Rows leave the table only after enumeration
                    // of data.Rows has ended, since removing them inside that loop would change
                    // the collection being enumerated.
                    doc.Save(filename);
                    
                    foreach (var delrow in delRows)
                    {
                        data.Rows.Remove(delrow);
                       
                    }

                }
            }

        }

        /// <summary>
        /// Метод - находит отстутсвующих пользователей в Active Directory
        /// </summary>
        /// <param name="empty"></param>
        public void FindEmptyUsers(ref List<DataRow> empty)
        {
            // One domain context serves all rows. Each name is looked up upper-cased and trimmed.
            // An unknown name yields a detached row, not added to data, with this role's name in
            // ShortFileName, and that row is appended to the caller's list.
            using (PrincipalContext context = new PrincipalContext(ContextType.Domain))
            foreach (DataRow item in data.Rows)
            {
                string name = item["UserName"].ToString().ToUpper().Trim();

                using (UserPrincipal up = UserPrincipal.FindByIdentity(context, name))
                if (up == null)
                {
                    DataRow newRow = data.NewRow();
                    newRow["UserName"] = name;
                    newRow["ShortFileName"] = rolename;
                    empty.Add(newRow);
                }
            }
        }

        /// <summary>
        /// это для проверки переменной класса, методы могут и Exception генерить
        /// </summary>
        /// <returns></returns>
        public string GetError()
        {
            return errBuilder.ToString().Trim();
        }

        #region | Save |
        /// <summary>
        /// Сохранеие нового пользователя, в роль и обновляем данные на экране
        /// </summary>
        /// <param name="namelist"></param>
        public string Save(string[] namelist)
        {
            string domain = ConfigurationManager.AppSettings["Domain"];

            // A file without a Members element gets one under the first Role element, in Role's
            // namespace, so new Member elements share that namespace.
            XmlNode node = doc.GetElementsByTagName("Members").Item(0);
            if (node == null)
            {
                node = doc.GetElementsByTagName("Role").Item(0);
                XmlElement membersElement = doc.CreateElement("Members", node.NamespaceURI);
                node.AppendChild(membersElement);
                node = doc.GetElementsByTagName("Members").Item(0);
            }

            foreach (string name in namelist)
            {
                if (name.Length > 0)
                {
                    bool existed = false;

                    // Names lacking the domain prefix get it. With Domain = 'DOMAIN', 'ivanov'
                    // becomes 'DOMAIN\ivanov', and 'DOMAIN\ivanov' stays as it is. The prefix test
                    // is case-sensitive.
                    string user = name.StartsWith(domain + "\\") ? name : domain + "\\" + name;

                    foreach (DataRow row in Data.Table.Rows)
                    {
                        // Duplicates are found case-insensitively among the table rows. The table
                        // is only rebuilt after the loop.
                        if (row["UserName"].ToString().ToUpper() == user.ToUpper())
                        {
                            existed = true;
                            break;
                        }
                    }

                    if (!existed)
                    {
                        // Once errBuilder holds text, no further names are added, but the document
                        // is still saved below.
                        if (GetError().Length > 0)
                            break;
                        XmlElement newElement = doc.CreateElement("Member", node.NamespaceURI);
                        XmlElement newSubElement = doc.CreateElement("Name", node.NamespaceURI);
                        newSubElement.InnerText = user; // здесь домен
                        newElement.AppendChild(newSubElement);
                        node.AppendChild(newElement);
                    }
                }
            }

            doc.Save(filename); //сохранили xml-field в файл
            // The table is replaced and refilled from the saved XML. PropertyChanged for Data then
            // lets bindings read a new view. If an error is stored, an exception is thrown instead
            // of notifying; otherwise the result is always an empty string.
            data = CreateTableStruct();
            FillTable();
            if (GetError().Length > 0)
                throw new Exception(GetError());
            NotifyPropertyChanged("Data");
            return string.Empty;
        }
        #endregion
    }
}
