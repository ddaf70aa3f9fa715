/*
 * Lists members not found in the domain. On request it removes each of them from every role file
 * of the given CubeRoleList, then clears the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using CubesRolesConfigurator.Data;

namespace CubesRolesConfigurator
{
    public partial class EmptyUsers : Window
    {

        CubeRoleList ruleList;
        public EmptyUsers(List<DataRow> emptyList, CubeRoleList fileList)
        {
            try
            {
                InitializeComponent();
                // The Rules instance comes from the window's XAML as the grid's DataContext, and
                // it receives the missing users as rows.
                Rules rule = MainGrid.DataContext as Rules;
                rule.InitEmptyUsers(emptyList);
                ruleList = fileList;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ruleList == null)
                    return;
                if (ruleList.MainTable.Table.Rows.Count == 0)
                    return;

                Rules rule = MainGrid.DataContext as Rules;
                StringBuilder err = new StringBuilder();
                // Every listed user is removed from every role file in ruleList. Each file is
                // reloaded for each user, so each removal starts from the file as last saved.
                foreach (DataRow row in rule.Data.Table.Rows)
                {
                    foreach (DataRow ruleRow in ruleList.MainTable.Table.Rows)
                    {
                        string filename = ruleRow["FileName"].ToString();
                        Rules rl = new Rules();
                        rl.Init(filename);
                        // The name is upper-cased, but the match in DeleteFromList is
                        // case-insensitive, so it still matches.
                        rl.DeleteFromList(new string[] { row["UserName"].ToString() });
                    }
                }
                // The displayed list is cleared only after all files have been processed.
                rule.ClearTable();


                if (err.ToString().Trim().Length > 0)
                    System.Windows.MessageBox.Show(err.ToString().Trim());
                else
                    System.Windows.MessageBox.Show("Удаление пользователя завершено!");
            }

            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

       


    }
}
