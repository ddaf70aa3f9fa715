/*
 * Wraps an AnalysisService connection for changing cube role members and logs each change to an
 * Oracle table. The cube name is looked up from a project name through the GetCubeName query and
 * kept in a field shared by the member methods. So CheckState or ConnectToOLAP must run first and
 * DisconnectFromOLAP last. Add and Delete strip the '.role' suffix from role names, pass their
 * error text into errBuilder and write audit rows through saveToLog. Errors mostly accumulate in
 * errBuilder rather than being thrown, and GetError returns them trimmed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration;
using System.Data.OracleClient;
using dll_AnalysisService;
using dll_DataLayer;

namespace CubesRolesConfigurator.Data
{
    
    class AddMembersToServer
    {
        /// <summary>
        /// Collects messages from all calls. Blank lines from AppendLine of empty texts vanish
        /// through the Trim in GetError, so they never count as errors.
        /// </summary>
        public StringBuilder errBuilder;
        private AnalysisService analysisService;
        private string serverName;
        private string cubename;

        #region | Constructor |

        /// <summary>
        /// Constructor
        /// </summary>
        public AddMembersToServer()
        {
            errBuilder = new StringBuilder();
            analysisService = new AnalysisService();
            // OLAP server name from app settings, passed to every connect call.
            serverName = ConfigurationManager.AppSettings["OLAPServer"];
        }

        #endregion

        /// <summary>
        /// Resolves the cube name and stores it in cubename. It must therefore run before Add,
        /// Delete or DeleteNotFound when ConnectToOLAP is not used.
        /// </summary>
        public bool CheckState(string cubeName)
        {
            string cubenameERR;
            cubename = getCubeName(cubeName,out cubenameERR);
            errBuilder.AppendLine(cubenameERR);
            return analysisService.CheckState(cubename);

        }

        #region | GetError |

        /// <summary>
        /// это для проверки переменной класса, методы могут и Exception генерить
        /// </summary>
        /// <returns></returns>
        public string GetError()
        {
            return errBuilder.ToString().Trim();
        }

        #endregion


        #region | saveToLog |
        /// <summary>
        /// метод saveToLog
        /// </summary>
        void saveToLog(string action, string createdby, string username, string cubegroup, string cubename)
        {
            // Writes one audit row through the named query saveToLog of the query set at
            // SQLQueries. tabnum and username are fixed to '', both ids to -1, and sitegroup2 to
            // 'Cubes'.
            string path = ConfigurationManager.AppSettings["SQLQueries"];
            BaseTable logTable = new BaseTable();
            OracleConnection logCon = new OracleConnection(ConfigurationManager.AppSettings["oracon"]);
            //строка подключения в базу
            logCon.Open();

            // Exceptions from the insert are caught and dropped, so a log failure does not abort
            // the membership change. The finally block closes the connection in either case.
            try
            {
                logTable.setConAndPath(path, logCon);

                List<OracleParameter> parameters = new List<OracleParameter>();
                parameters.Add(Queries.addParam(OracleType.VarChar, action, "action"));
                parameters.Add(Queries.addParam(OracleType.DateTime, DateTime.Now, "createddate"));
                parameters.Add(Queries.addParam(OracleType.VarChar, createdby, "createdby"));
                parameters.Add(Queries.addParam(OracleType.VarChar, username, "account"));
                parameters.Add(Queries.addParam(OracleType.VarChar, "", "tabnum"));
                parameters.Add(Queries.addParam(OracleType.Int32, -1, "id_org_struct"));
                parameters.Add(Queries.addParam(OracleType.VarChar, cubegroup, "sitegroup"));
                parameters.Add(Queries.addParam(OracleType.VarChar, cubename, "sitename"));
                parameters.Add(Queries.addParam(OracleType.Int32, -1, "id_group"));
                parameters.Add(Queries.addParam(OracleType.VarChar, "", "username"));
                parameters.Add(Queries.addParam(OracleType.VarChar, "Cubes", "sitegroup2"));

                logTable.ExecQuery("saveToLog", parameters);

                logCon.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                logCon.Close();
            }
        }

        #endregion

        #region | getCubeName |
        private string getCubeName(string ProjectNameForCube,out string err)
        {
            err = string.Empty;
            string CubeName = string.Empty; // куб
            BaseTable table = new BaseTable();
            string path = ConfigurationManager.AppSettings["SQLQueries"];
            OracleConnection mainCon = null;

            try
            {
                mainCon = new OracleConnection(ConfigurationManager.AppSettings["oracon"]);
                mainCon.Open();
                
                table.setConAndPath(path, mainCon);

                List<OracleParameter> parameters = new List<OracleParameter>();
                parameters.Add(Queries.addParam(OracleType.VarChar, ProjectNameForCube, "ProjectNameForCube"));

                // Runs the named query GetCubeName with the project name. The cube name is read
                // from column index 1 of the first row, and a DBNull there gives an empty string.
                string retn = table.Load("GetCubeName", parameters, typeof(Enums.UNKNOWN), false);
                if (retn.Length > 0)
                    err = "getCubeName: " + retn;
                // With no row, the project name itself is returned as the cube name, and err
                // carries the fixed not-found text, replacing any loader message. ConnectToOLAP
                // compares against this exact text.
                if (table.Rows.Count == 0)
                {
                    err = "getCubeName: КУб не найден, пожалуйста, добавте его в таблицу utl_cubes_etl_dates!";
                    CubeName = ProjectNameForCube;
                }
                else
                    CubeName = table.Rows[0][1] != System.DBNull.Value ? table.Rows[0][1].ToString() : string.Empty;

                mainCon.Close();
            }
            catch (Exception ex)
            {
                // On an exception the connection is closed. The message is appended to any earlier
                // err, or prefixed with 'getCubeName: ' when there was none.
                if (mainCon != null)
                    mainCon.Close();
                if (err.Length == 0)
                    err = "getCubeName: " + ex.Message;
                else
                    err = err + ex.Message;
            }

            return CubeName;
        }
    #endregion

        #region | ConnectToOLAP |

        /// <summary>
        /// метод ConnectToOLAP
        /// </summary>
        public void ConnectToOLAP(string ProjectNameForCube)
        {
           string err ;
                cubename = getCubeName(ProjectNameForCube,out err);
            string analysisServiceError;
                analysisService.ConnectAnalysisServices(serverName, cubename, out analysisServiceError);
            // The not-found text alone is not reported: a not-found err with an empty service
            // error appends nothing. Any other err, or any service error, appends both texts; an
            // empty one adds nothing.
            if(err!= "getCubeName: КУб не найден, пожалуйста, добавте его в таблицу utl_cubes_etl_dates!" || analysisServiceError!=string.Empty)
                {
                     errBuilder.Append(err);
                     errBuilder.Append(analysisServiceError);
                }
       
        }

        #endregion

        #region | DisconnectFromOLAP |
        /// <summary>
        /// метод DisconnectFromOLAP
        /// </summary>
        public void DisconnectFromOLAP()
        {
                // Must follow ConnectToOLAP. UpdateDB is called before Disconnect on the same
                // AnalysisService instance.
                analysisService.UpdateDB();
                analysisService.Disconnect();
        }

        #endregion

        public void DeleteNotFound(List<string> fileMembers, string roleName, string cubeName)
        {
                // The role name loses its '.role' suffix, so 'Analysts.role' becomes 'Analysts'.
                // The cube is the one stored in cubename by the last CheckState or ConnectToOLAP.
                analysisService.DeleteNotFound(fileMembers, roleName.Replace(".role", ""), cubename);
        }

        public void Add(string realuser, string rolename, string createdby)
        {
            string errString;
            // A log row is written only when AddNewMembers returns false. Its error text is
            // appended in either case.
            bool unchanged = analysisService.AddNewMembers(realuser, rolename.Replace(".role", ""), cubename, out errString);
            if (!unchanged)
                saveToLog("CREATE", createdby, realuser, rolename, cubename);
            errBuilder.AppendLine(errString);

        }

        public void Delete(string realuser, string rolename, string createdby)
        {
            string errString;
            analysisService.DeleteMembers(realuser, rolename.Replace(".role", ""), cubename, out errString);

            // Unlike Add, Delete writes a log row every time.
            saveToLog("DELETE", createdby, realuser, rolename, cubename);
            errBuilder.AppendLine(errString);
        }
    }
}
