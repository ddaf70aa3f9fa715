/*
 * Dialog for adding or removing role members, either in one role file or, when no Rules is passed,
 * in every role file of a CubeRoleList. Names are typed ';'-separated in txtNewUsers. The check
 * button resolves them against the domain and fills tbGood with the SAM account names it finds,
 * and only that checked list is saved. Deletion instead uses the raw txtNewUsers text. Both save
 * and delete write through Rules, which edits the role XML and its member table, and then close
 * the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.DirectoryServices.AccountManagement;
using CubesRolesConfigurator.Data;

namespace CubesRolesConfigurator
{
    /// <summary>
    /// Interaction logic for AddingUsers.xaml
    /// </summary>
    public partial class AddingUsers : Window
    {
        /// <summary>
        /// The role file to edit. When it is null, the dialog applies its changes to every role
        /// file listed in ruleList instead.
        /// </summary>
        Rules rule;
        CubeRoleList ruleList;

        public AddingUsers(Rules inrule,CubeRoleList inruleList=null)
        {
            try
            {
                rule = inrule;
                ruleList = inruleList;
                InitializeComponent();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string err = String.Empty;
            try
            {
                // Only names that passed the check are saved: tbGood holds the SAM account names
                // found by btnCheck_Click, each followed by ';'.
                if(tbGood.Text.Length>0)
                {
                    if (rule != null)
                    {
                        // Rules.Save prefixes the configured domain to each name. It skips empty
                        // parts, such as the one after the trailing ';' that btnCheck_Click
                        // leaves.
                        err = rule.Save(tbGood.Text.Split(new char[] { ';' }));
                        if (rule.GetError().Length > 0)
                        {
                            System.Windows.MessageBox.Show(rule.GetError());
                        }
                        
                    }
                    else
                    { 
                        // Batch mode: each row of the file list names a role file, and a fresh
                        // Rules is loaded for each file. The loop stops at the first file whose
                        // save reports an error, so later files stay unchanged.
                        foreach (DataRow ruleRow in ruleList.MainTable.Table.Rows)
                                {
                                    string filename = ruleRow["FileName"].ToString();
                                    string rolename = ruleRow["ShortFileName"].ToString();
                                    string cubename = ruleRow["CubeName"].ToString();
                                    Rules rl = new Rules();
                                    
                                    rl.rolename = rolename;
                                    rl.cubename = cubename;
                                    rl.Init(filename);

                                   
                                    err = rl.Save(tbGood.Text.Split(new char[] { ';' }));
                                    if (rl.GetError().Length > 0)
                                    {
                                        System.Windows.MessageBox.Show(rl.GetError());
                                        break;
                                    }
                                }
                    }
                    
                    // The window closes after a save attempt even when an error message was shown.
                    this.Close();
                }
                else
                {
                    System.Windows.MessageBox.Show("Перед сохранением надо нажать 'Проверить'. Сохраняются только проверенные пользователи!");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            // Shows any text returned by the last Save call, after the exception handler has run.
            if (err != System.String.Empty)
            {
                System.Windows.MessageBox.Show(err);
            }
        }


        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each ';'-separated entry is looked up in the current domain. Unknown names are
                // appended to tbBad and found ones to tbGood as their SAM account name, each
                // followed by ';'. Both boxes only grow, so a repeated check appends the same
                // names again.
                string usernames = txtNewUsers.Text;
                if (String.IsNullOrEmpty(usernames)) return;
                string[] members = usernames.Split(new char[] { ';' });
                if (members.Length <= 0) return;

                UserPrincipal up;

                // One domain context serves every name in the loop.
                using (PrincipalContext pc = new PrincipalContext(ContextType.Domain))
                foreach (var name in members)
                {
                    using (up = UserPrincipal.FindByIdentity(pc, name))
                    if (up == null)
                        tbBad.Text += name + ";";
                    else
                        tbGood.Text += up.SamAccountName + ";";
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes the names typed in txtNewUsers, unchecked, from the single role or from every
        /// listed role file. In batch mode each file is reloaded and rewritten by DeleteFromList.
        /// </summary>
        private void btDelUsr_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rule != null)
                {
                    // DeleteFromList matches the login after the domain, so a bare login also
                    // removes the DOMAIN\login entry.
                    rule.DeleteFromList(txtNewUsers.Text.Split(new char[] { ';' }));
                }
                else
                {
                    foreach (DataRow ruleRow in ruleList.MainTable.Table.Rows)
                    {
                        string filename = ruleRow["FileName"].ToString();
                        Rules rl = new Rules();
                        rl.Init(filename);
                        rl.cubename = ruleRow["CubeName"].ToString();
                        rl.rolename = ruleRow["ShortFileName"].ToString();
                        rl.DeleteFromList(txtNewUsers.Text.Split(new char[] { ';' }));
                    }
                }

                this.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            // Only the single-role Rules is inspected for collected errors; the per-file instances
            // of batch mode are discarded.
            if(rule!=null)
            if(rule.errBuilder.ToString().Trim()!="")
                System.Windows.MessageBox.Show(rule.errBuilder.ToString().Trim());
            
        }
    }
}
