/*
 * Shows the members of one role file in a DevExpress grid bound to a Rules instance from the XAML.
 * It deletes a clicked member from the file and opens AddingUsers to add members to it.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using DevExpress.Xpf.Grid;
using System.Data;
using CubesRolesConfigurator.Data;
using System.Security.Principal;

namespace CubesRolesConfigurator
{
    public partial class RulesList : Window
    {

        public RulesList(string FileName, string shortfilename, string cubename)
        {
            try
            {
                InitializeComponent();
                // rolename and cubename are set before Init, which loads the role file into the
                // Rules that the XAML bound to MainGrid.
                Rules rule = MainGrid.DataContext as Rules;
                rule.rolename = shortfilename;
                rule.cubename = cubename;
                rule.Init(FileName);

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
                StringBuilder err = new StringBuilder();
                // The delete button's DataContext is the grid cell data, and its RowData.Row is
                // the DataRowView of the clicked row.
                EditGridCellData newItem = (sender as FrameworkElement).DataContext as EditGridCellData;
                if (newItem != null)
                {
                    DataRowView d = newItem.RowData.Row as DataRowView;

                    Rules rule = MainGrid.DataContext as Rules;


                    rule.Delete(d["UserName"].ToString(), d);
                }


                if (err.ToString().Trim().Length > 0)                    
                    System.Windows.MessageBox.Show(err.ToString().Trim());
                
            }

            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Rules rule = MainGrid.DataContext as Rules;
                // The dialog gets this same Rules, so a save there updates the instance shown here
                // and raises PropertyChanged for Data.
                AddingUsers au = new AddingUsers(rule);
                au.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                au.ShowDialog();
            }

            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        
    }
}
