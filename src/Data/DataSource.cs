/*
 * Fills empty credentials in connection strings stored in an XML file, using the userid and
 * password from app settings, and writes the file back.
 */
using System;
using System.Xml;
using System.Configuration;

namespace CubesRolesConfigurator.Data
{
    public class DataSource
    {
        private static string userid = ConfigurationManager.AppSettings["userid"];
        private static string password = ConfigurationManager.AppSettings["password"];

        public static void SavePassword(string FileName)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            doc.XmlResolver = null;

            doc.Load(FileName);

            XmlNodeList Lst = doc.GetElementsByTagName("ConnectionString");

            foreach (XmlElement node in Lst)
            {
                if (node.InnerText.Contains("Data Source=csodb"))
                {
                    // Only an exactly empty 'User ID=;Password=;' segment is replaced, so filled
                    // credentials stay as they are.
                    node.InnerText = node.InnerText.Replace("User ID=;Password=;", String.Format("User ID={0};Password={1};",userid, password));
                }
            }
            doc.Save(FileName);
            }
    }
}
