/*
 * Runs one background task per row of the shared list and shows progress in its Status column:
 * deploy mode rebuilds and deploys each cube through CubeRoleList.Deploy, and sync mode writes
 * each role's members straight to the analysis server. Tasks work on detached copies of the rows
 * and report back through ChangeStatus, which finds the bound row by Id. Deploy tasks record their
 * running process by cube name so the row button can kill it, and every access to that map, to the
 * killed list and to status changes goes through one lock. The same button reruns a row that is
 * not running.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using CubesRolesConfigurator.Data;
using System.Diagnostics;
using System.Data;
using System.Security.Principal;

namespace CubesRolesConfigurator
{
    /// <summary>
    /// Логика взаимодействия для ThreadWindow.xaml
    /// </summary>
    public partial class ThreadWindow : DXWindow
    {
        /// <summary>
        /// The same CubeRoleList object as the main window, so status changes show in both grids.
        /// </summary>
        CubeRoleList data;
        /// <summary>
        /// Guards procDict, killed and every ChangeStatus call, which come from both worker tasks
        /// and the UI thread.
        /// </summary>
        Object locker = new Object();
        List<System.Threading.Tasks.Task> tasks;
        /// <summary>
        /// Running deploy process per cube name; when two rows share a cube name, only the first
        /// one registered is kept.
        /// </summary>
        Dictionary<String, Process> procDict;
        /// <summary>
        /// Processes killed from the button, so the waiting task can tell a kill from a normal
        /// exit.
        /// </summary>
        List<Process> killed;
        bool isSync;

        /// <summary>
        /// Deploy mode when issync is false (one rebuild/deploy process per row); sync mode when
        /// true (members pushed straight to the analysis server). Work starts from the constructor,
        /// so showing the window begins it.
        /// </summary>
        public ThreadWindow(CubeRoleList inlist, bool issync)
        {
            killed = new List<Process>();
            isSync = issync;
            // Worker tasks change the bound table off the UI thread through ChangeStatus, so the
            // grid's threading checks are turned off.
            DevExpress.Xpf.Core.DXGridDataController.DisableThreadingProblemsDetection = true;
            procDict = new Dictionary<string, Process>();
            data = inlist;
            InitializeComponent();

            gridControl1.DataContext = data;
            StartProcess();
        }

        void StartProcess()
        {
            tasks = new List<System.Threading.Tasks.Task>();
            foreach (DataRow el in data.MainTable.Table.Rows)
            {
                // A detached row with the table's schema that is never added to it, so the task
                // reads its own values; the copied Id lets ChangeStatus find the bound row, for
                // example copy Id "3" matches the bound row whose Id prints as "3".
                DataRow shortEl = data.MainTable.Table.NewRow();
                shortEl["Id"] = el["Id"].ToString();
                shortEl["CubeName"] = el["CubeName"].ToString();
                shortEl["FileName"] = el["FileName"].ToString();
                shortEl["ShortFileName"] = el["ShortFileName"].ToString();
                shortEl["Status"] = el["Status"].ToString();
                lock (locker)
                {
                    // The row is marked Started before its task exists, so the kill button already
                    // sees it as running.
                    data.ChangeStatus(el, "Started");
                }
                if (!isSync)
                {
                    // shortEl is declared inside the loop, so each lambda captures its own copy.
                    tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => startProcTh(shortEl)));
                }
                else
                {
                    tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => startTh(shortEl)));
                }
            }
        }

        /// <summary>
        /// Sync path: loads the role's rules file, connects to the cube's server, adds every listed
        /// user to the role named by ShortFileName with the current Windows account name, then
        /// removes members not in that list; the status is Finished unless anything throws.
        /// </summary>
        void startTh(DataRow el)
        {
            string status = "Finished";
            try
            {

                Rules rules = new Rules();
                
                rules.Init(el["FileName"].ToString());

                AddMembersToServer adder = new AddMembersToServer();

                adder.ConnectToOLAP(el["CubeName"].ToString());

                // Collects all user names so DeleteNotFound can compare the server's members
                // against the full list.
                List<string> usersList = new List<string>();
                foreach (DataRow userrow in rules.Data.Table.Rows)
                {
                    usersList.Add(userrow["UserName"].ToString());
                    adder.Add(userrow["UserName"].ToString(), el["ShortFileName"].ToString(), WindowsIdentity.GetCurrent().Name);
                }
                adder.DeleteNotFound(usersList, el["ShortFileName"].ToString(), el["CubeName"].ToString());

                adder.DisconnectFromOLAP();
                
            }
            catch (Exception exc)
            {
                // A failure shows a box from the worker thread and marks the row "Error".
                MessageBox.Show(el["CubeName"].ToString() + " : " + exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                status = "Error";
            }
            lock (locker)
            {
                data.ChangeStatus(el, status);
            }
        }

        /// <summary>
        /// Deploy path: Deploy blocks through the rebuild and returns the running deploy process,
        /// which is registered, waited on, reported as Killed or Finished, closed, and then
        /// unregistered.
        /// </summary>
        void startProcTh(DataRow el)
        {
            
            Process deployProcess;
            try
            {
                deployProcess = CubeRoleList.Deploy(el);
            }
            catch (Exception exc)
            {
                MessageBox.Show(el["CubeName"].ToString() + " : " + exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                lock (locker)
                {
                    data.ChangeStatus(el, "Error");
                }
                return;
            }
            lock (locker)
            {
                // A second row with the same cube name keeps the first row's process in the map,
                // so a kill from either row reaches that first process.
                if (!procDict.ContainsKey(el["CubeName"].ToString()))
                {
                    procDict.Add(el["CubeName"].ToString(), deployProcess);
                }
            }
            // Blocks this worker task until the deploy ends on its own or is killed from the
            // button.
            deployProcess.WaitForExit();

            lock (locker)
            {
                // Only the process that was killed marks its own row "Killed".
                if (killed.Remove(deployProcess))
                {
                    data.ChangeStatus(el, "Killed");
                }
                else
                {
                    data.ChangeStatus(el, "Finished");
                }
            }
            deployProcess.Close();

            lock (locker)
            {
                // A row whose process was not tracked leaves the other row's entry in place.
                Process tracked;
                if (procDict.TryGetValue(el["CubeName"].ToString(), out tracked) && tracked == deployProcess)
                {
                    procDict.Remove(el["CubeName"].ToString());
                }
            }
        }


        /// <summary>
        /// One button does both jobs: a row in "Started" is killed, any other row is rerun in the
        /// window's mode.
        /// </summary>
        private void btnKill_Click(object sender, RoutedEventArgs e)
        {
            // The loop below looks up the bound row by Id, since the grid hands over a
            // DataRowView.
            EditGridCellData editData = ((Button)sender).DataContext as EditGridCellData;
            if (editData != null)
            {
                DataRowView rowData = editData.RowData.Row as DataRowView;
                // здесь можно получить любые поля выделенной строки таблицы  

                DataRow searchRow = null;
                foreach (DataRow el in data.MainTable.Table.Rows)
                {
                    if (el["Id"].ToString() == rowData["Id"].ToString())
                    {
                        searchRow = el;
                        break;
                    }
                }
                if (searchRow != null)
                {
                    if (searchRow["Status"].ToString() == "Started")
                    {
                        Process process;
                        lock (locker)
                        {
                            // While Deploy is still rebuilding no process is registered yet, so
                            // the lookup finds nothing and the click does nothing; in sync mode
                            // nothing is killed at all.
                            procDict.TryGetValue(searchRow["CubeName"].ToString(), out process);
                        }
                        if (!isSync && process != null)
                        {
                            lock (locker)
                            {
                                // The process is added to killed before Kill under the lock, and
                                // the waiting task takes the same lock after WaitForExit, so it
                                // finds the entry and reports Killed.
                                killed.Add(process);
                                process.Kill();
                            }
                        }
                    }
                    else
                    {
                        // Marking the row Started before the rerun makes a second click try a kill
                        // instead of starting another run.
                        lock (locker)
                        {
                            data.ChangeStatus(searchRow, "Started");
                        }
                        // A rerun passes the bound row itself, not a copy, through the path of the
                        // mode the window was opened in.
                        if (isSync)
                            tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => startTh(searchRow)));
                        else
                            tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => startProcTh(searchRow)));
                    }
                    
                }
            }
        }
    }
}
