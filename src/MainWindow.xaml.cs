/*
 * The main window drives every action on the CubeRoleList taken from gridControl1's DataContext.
 * It adds role XML files to that list, saves it to an XML file and loads it back, opens the
 * per-row rules editor, the user-adding dialog and the empty-users report, and starts deploy or
 * sync runs in a ThreadWindow. Two fields carry state between clicks: the current list file, used
 * by save and load, and the folder the add dialog opens in. Each handler catches its own
 * exceptions and shows only the message.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Microsoft.Win32;
using CubesRolesConfigurator.Data;
using DevExpress.Xpf.Grid;
using System.IO;
using System.Windows.Threading;
using System.Configuration;
using System.Data;


namespace CubesRolesConfigurator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Path of the list file last loaded or saved; it prefills the save dialog and is shown in
        /// lblCurFile.
        /// </summary>
        string currFile;
        /// <summary>
        /// Starting folder of the add-files dialog; it starts from the RolesDir setting and then
        /// follows the folder of the last file picked.
        /// </summary>
        string workDir;
        public MainWindow()
        {
            try
            {
                // This runs before InitializeComponent, so if the WorkDir setting cannot be
                // applied the catch below shows the message and the components are not
                // initialized.
                Directory.SetCurrentDirectory(System.Configuration.ConfigurationManager.AppSettings["WorkDir"]);
                workDir = System.Configuration.ConfigurationManager.AppSettings["RolesDir"];

                InitializeComponent();
                
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Adds the picked role files to the list; AddRow takes the cube name from each file's
        /// folder and skips a file whose full path is already in the table.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.InitialDirectory = workDir;
                openFileDialog.Multiselect = true;
                openFileDialog.ShowDialog();
                // With no prefilled name, a cancelled dialog leaves FileName empty, which ends the
                // handler here.
                if (String.IsNullOrEmpty(openFileDialog.FileName))
                {
                    return;
                }
                // With several files picked, FileName is the first of them, so the next dialog
                // opens in that file's folder.
                workDir = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
                CubeRoleList dat = gridControl1.DataContext as CubeRoleList;
                foreach (String fileName in openFileDialog.FileNames)
                {
                    dat.AddRow(fileName);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Writes the whole table to the chosen file and makes that file the current one.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = System.Configuration.ConfigurationManager.AppSettings["WorkDir"];
                saveFileDialog.FileName = currFile;
                // A cancel returns false and leaves the prefilled name, so it is checked here.
                if (saveFileDialog.ShowDialog() != true || String.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    return;
                }
                // The name is stored only after a confirmed dialog, so a cancel keeps the previous
                // current file.
                currFile = saveFileDialog.FileName;
                CubeRoleList dat = gridControl1.DataContext as CubeRoleList;
                dat.Save(currFile);
                lblCurFile.Content = currFile;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Replaces the list with the rows of the chosen XML file; Load clears the table first and
        /// fills any missing ShortFileName from FileName.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.InitialDirectory = System.Configuration.ConfigurationManager.AppSettings["WorkDir"];
                openFileDialog.ShowDialog();

                if (String.IsNullOrEmpty(openFileDialog.FileName))
                {
                    return;
                }
                CubeRoleList dat = gridControl1.DataContext as CubeRoleList;
                currFile = openFileDialog.FileName;
                dat.Load(currFile);
                lblCurFile.Content = currFile;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Per-row edit button: the button's DataContext is the grid cell data, whose row is the
        /// DataRowView of the clicked line, and its file, role and cube names open the rules editor
        /// modally.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditGridCellData editData = ((Button)sender).DataContext as EditGridCellData;
                if (editData != null)
                {
                    DataRowView rowData = editData.RowData.Row as DataRowView;

                    // здесь можно получить любые поля выделенной строки таблицы 
                    RulesList rl = new RulesList(rowData["FileName"].ToString(), rowData["ShortFileName"].ToString(), rowData["CubeName"].ToString());
                    rl.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    rl.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Opens the user-adding dialog over the whole list, passing null for its first argument.
        /// </summary>
        private void btnAddAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dat = gridControl1.DataContext as CubeRoleList;
                AddingUsers addUsr = new AddingUsers(null, dat);
                addUsr.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                addUsr.ShowDialog();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Starts a deploy run (second argument false); the window is shown modelessly and starts
        /// its work from its constructor, so the main window stays usable meanwhile.
        /// </summary>
        private void btnDeploy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CubeRoleList clst = gridControl1.DataContext as CubeRoleList;
                ThreadWindow threadWindow = new ThreadWindow(clst, false);
                threadWindow.Show();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Deletes the clicked row from the underlying table, which the grid shows through its
        /// bound view.
        /// </summary>
        private void btndel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CubeRoleList clst = gridControl1.DataContext as CubeRoleList;
                EditGridCellData editData = ((Button)sender).DataContext as EditGridCellData;
                if (editData != null)
                {
                    DataRowView rowData = editData.RowData.Row as DataRowView;
                    String id = rowData["Id"].ToString();

                    // здесь можно получить любые поля выделенной строки таблицы 
                    DataRow searchRow = null;
                    // Id is the table's auto-increment primary key, so at most one row matches and
                    // the loop stops at it.
                    foreach (DataRow el in clst.MainTable.Table.Rows)
                    {
                        if (el["Id"].ToString() == id)
                        {
                            searchRow = el;
                            break;
                        }
                    }
                    if (searchRow != null)
                    {
                        clst.MainTable.Table.Rows.Remove(searchRow);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Reads each row's rules file and gathers, into one shared list, the rows that
        /// FindEmptyUsers reports, then shows them all in the EmptyUsers dialog together with the
        /// list.
        /// </summary>
        private void btnFindDel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CubeRoleList clst = gridControl1.DataContext as CubeRoleList;
                List<DataRow> foundRows = new List<DataRow>();
                String filename;
                String rolename;
                foreach (DataRow el in clst.MainTable.Table.Rows)
                {
                    filename = el["FileName"].ToString();
                    // A DBNull ShortFileName becomes an empty role name instead of the text of
                    // DBNull.
                    rolename = el["ShortFileName"] != DBNull.Value ? el["ShortFileName"].ToString() : String.Empty;
                    CubesRolesConfigurator.Data.Rules rules = new CubesRolesConfigurator.Data.Rules();
                    rules.Init(filename);
                    rules.rolename = rolename;
                    rules.cubename = el["CubeName"].ToString();
                    // foundRows is passed by reference to every Rules object, so it accumulates
                    // results across all rows.
                    rules.FindEmptyUsers(ref foundRows);
                }
                EmptyUsers emptyUsers = new EmptyUsers(foundRows, clst);
                emptyUsers.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                emptyUsers.ShowDialog();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }
        /// <summary>
        /// Starts a sync run (second argument true), which pushes each role's users to the analysis
        /// server instead of rebuilding.
        /// </summary>
        private void btnSynchFiles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CubeRoleList clst = gridControl1.DataContext as CubeRoleList;
                ThreadWindow threadWindow = new ThreadWindow(clst, true);
                threadWindow.Show();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }
    }
}
